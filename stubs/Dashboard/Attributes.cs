// Stand-in for the dashboard host: the attributes the host reads off a component class before it
// creates the component.
using System;
namespace QuaviLor.Dashboard.Components.Attributes
{
    /// <summary>
    /// The height, in pixels, that the host gives the component when it creates it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InitialHeightAttribute : Attribute
    {
        /// <summary>The initial height.</summary>
        public readonly int Height;

        /// <summary>Keeps the initial height for the host to read.</summary>
        public InitialHeightAttribute(int height)
        {
            this.Height = height;
        }
    }

    /// <summary>
    /// The name of the component's icon, a resource of the component's assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentIconAttribute : Attribute
    {
        /// <summary>The icon's resource name.</summary>
        public readonly string ResourceName;

        /// <summary>Keeps the icon's resource name for the host to read.</summary>
        public ComponentIconAttribute(string resourceName)
        {
            this.ResourceName = resourceName;
        }
    }

    /// <summary>
    /// The title that the host shows for the component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentTitleAttribute : Attribute
    {
        /// <summary>The title.</summary>
        public readonly string Title;

        /// <summary>Keeps the title for the host to read.</summary>
        public ComponentTitleAttribute(string title)
        {
            this.Title = title;
        }
    }
}
