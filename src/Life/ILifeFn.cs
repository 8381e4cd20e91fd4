using UnityEngine;

namespace Life
{
	/// <summary>
	/// Start sets up an effect on t; Update is then called until it returns false.
	/// </summary>
	public interface ILifeFn
	{
		void Start(Transform t, float duration, float amplitude, float oscillations);
		bool Update(float elapsed); // Returns false to indicate it completed
	}
}
