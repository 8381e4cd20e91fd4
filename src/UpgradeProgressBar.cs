using UnityEngine;

// A part's upgrade progress: the first ClippedProgressBar under it shows the progress,
// the second (if any) how far the next upgrade can take it.
public class UpgradeProgressBar : MonoBehaviour
{
	private ClippedProgressBar[] _bars;

	private ClippedProgressBar[] Bars
	{
		get
		{
			if (_bars == null)
			{
				_bars = GetComponentsInChildren<ClippedProgressBar>();
				foreach (ClippedProgressBar bar in _bars)
				{
					bar.UpdateClipRange();
				}
			}
			return _bars;
		}
	}

	public void SetMetadata(CharacterDB.MetaData metaData)
	{
		SetValue(Profile.Instance.GetPartUpgradeProgress(metaData.hash) / 100f);
		SetNextUpgrade(0f);
	}

	public void SetValue(float value)
	{
		Bars[0].SetValueImmediate(value);
	}

	public void SetNextUpgrade(float value)
	{
		if (Bars.Length > 1)
		{
			Bars[1].SetValueImmediate(value);
		}
	}

	public void ShowUpgrade(float value, EB.Action onComplete)
	{
		SetNextUpgrade(0f);
		Bars[0].SetValueAnimated(value, onComplete);
	}
}
