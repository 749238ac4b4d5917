// Stand-in for the Unity engine (UnityEngine): the attributes the scripts carry, and HideFlags.
using System;

namespace UnityEngine {
	[Flags]
	public enum HideFlags { HideAndDontSave = 61 }

	// AddComponent adds the required components first when they are missing.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ContextMenu : Attribute {
		public ContextMenu(string itemName) { }
	}
}
