/*
 * Declares marker attributes for ASP.NET MVC views, templates and action selectors, HTML element
 * attributes and Razor sections, each limited by AttributeUsage to the members it may decorate.
 * Most have no members at all, so their only meaning is their presence. Two of them also hold a
 * read-only Name string, and two derive from PathReferenceAttribute rather than directly from
 * Attribute.
 */
using System;

namespace ClickScenarioEditor.Annotations
{
    /// <summary>
    /// Marker with no members that may be placed only on parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute
    {
    }

    /// <summary>ASP.NET MVC attribute.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
    {
    }

    /// <summary>ASP.NET MVC attribute.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute
    {
    }

    /// <summary>ASP.NET MVC attribute.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute
    {
    }

    /// <summary>ASP.NET MVC attribute.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute
    {
    }

    /// <summary>ASP.NET MVC attribute.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute
    {
    }


    /// <summary>ASP.NET MVC attribute.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute
    {
    }

    /// <summary>ASP.NET MVC attribute.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute
    {
    }

    /// <summary>
    /// May decorate properties, fields or parameters, and carries an optional name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class HtmlElementAttributesAttribute : Attribute
    {
        /// <summary>
        /// This constructor sets no name, so Name keeps its default value.
        /// </summary>
        public HtmlElementAttributesAttribute() { }

        /// <summary>
        /// Name is get-only, so a constructor is the only place it can be set.
        /// </summary>
        public HtmlElementAttributesAttribute([NotNull] string name) => Name = name;

        [NotNull]
        public string Name { get; }
    }

    /// <summary>
    /// Its only constructor takes the name, so every use of this attribute must supply one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class HtmlAttributeValueAttribute : Attribute
    {
        public HtmlAttributeValueAttribute([NotNull] string name) => Name = name;

        [NotNull]
        public string Name { get; }
    }

    /// <summary>
    /// Marker with no members for methods or parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class RazorSectionAttribute : Attribute
    {
    }
}
