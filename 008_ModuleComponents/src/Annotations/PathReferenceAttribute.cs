namespace ModuleComponents.Annotations
{
    using System;

    /// <summary>
    /// Indicates that a parameter is a path to a file or a folder; the ASP.NET MVC view markers
    /// derive from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class PathReferenceAttribute : Attribute
    {
    }
}
