using System;

namespace ClickScenarioEditor.Annotations
{
	/// <summary>Marks a value that is never null (code analysis marker).</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Delegate)]
	public sealed class NotNullAttribute : Attribute
	{
	}

	/// <summary>Marks a parameter that holds a path (code analysis marker).</summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class PathReferenceAttribute : Attribute
	{
	}

	/// <summary>Marks a method that raises PropertyChanged for its argument (code analysis marker).</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
	}
}
