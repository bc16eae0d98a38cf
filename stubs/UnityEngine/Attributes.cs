// Stand-ins for UnityEngine's script attributes: HideInInspector, ExecuteInEditMode, RequireComponent.
using System;

namespace UnityEngine {
	public sealed class HideInInspector : Attribute {}

	// scripts with it get their messages when Application.isPlaying is false
	public sealed class ExecuteInEditMode : Attribute {}

	// AddComponent adds the named component first when it is missing
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		internal Type type;

		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}
}
