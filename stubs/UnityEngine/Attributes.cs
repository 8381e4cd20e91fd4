// Stand-in for UnityEngine's script attributes (inspector and editor hints; no effect here).
using System;

namespace UnityEngine
{
	public sealed class HideInInspector : Attribute { }
	public sealed class SerializeField : Attribute { }
	public sealed class ExecuteInEditMode : Attribute { }
}
