/*
 * Declares marker attributes and two flag enums; the attribute classes hold no fields or logic, so
 * applying one only tags the targets its AttributeUsage allows. Two of them derive from
 * PathReferenceAttribute instead of Attribute directly.
 */
namespace ModuleComponents.Annotations
{
    using System;

    /// <summary>
    /// AllowMultiple lets one assembly carry several of these, one per format.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// The format argument is discarded, so it cannot be read back from the attribute.
        /// </summary>
        public AspMvcViewLocationFormatAttribute(string format)
        {
        }
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        Access = 1,
        Assign = 2,
        /// <summary>
        /// Default is 7, the union Access|Assign|InstantiatedWithFixedConstructorSignature (1|2|4),
        /// and leaves out the 8 flag.
        /// </summary>
        Default = 7,
        InstantiatedNoFixedConstructorSignature = 8,
        InstantiatedWithFixedConstructorSignature = 4
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute
    {
    }
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
    public sealed class AspMvcActionSelectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited=true)]
    public sealed class RazorSectionAttribute : Attribute
    {
    }
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = 1,
        /// <summary>
        /// Itself shares value 1 with Default, so the two compare equal.
        /// </summary>
        Itself = 1,
        Members = 2,
        /// <summary>
        /// WithMembers is 3, Itself|Members (1|2).
        /// </summary>
        WithMembers = 3
    }
}
