/*
 * Flag enums naming which targets and which kinds of implicit use apply; values combine with
 * bitwise OR.
 */
using System;

namespace ClickScenarioEditor.Annotations
{
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		Default = Itself,
		Itself = 1,
		Members = 2,
		/// <summary>
		/// Equals Itself | Members (1 | 2).
		/// </summary>
		WithMembers = 3
	}

	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Combines to 7, leaving out InstantiatedNoFixedConstructorSignature (8).
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		Access = 1,
		Assign = 2,
		InstantiatedWithFixedConstructorSignature = 4,
		         InstantiatedNoFixedConstructorSignature = 8
	}
}
