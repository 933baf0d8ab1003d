namespace ModuleComponents.Properties {
    using System.Drawing;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Globalization;
    using System.ComponentModel;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    public class Resources {
        
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    ResourceManager temp = new ResourceManager("ModuleComponents.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static Bitmap Abort_16
        {
            get
            {
                object obj = ResourceManager.GetObject("Abort_16", resourceCulture);
                return (Bitmap)obj;
            }
        }

        public static Bitmap AppStructure_16
        {
            get
            {
                object obj = ResourceManager.GetObject("AppStructure_16", resourceCulture);
                return (Bitmap)obj;
            }
        }

        public static byte[] closedhand
        {
            get
            {
                object obj = ResourceManager.GetObject("closedhand", resourceCulture);
                return (byte[])obj;
            }
        }

        public static Bitmap Editor_16
        {
            get
            {
                object obj = ResourceManager.GetObject("Editor_16", resourceCulture);
                return (Bitmap)obj;
            }
        }

        public static Bitmap Editor_32
        {
            get
            {
                object obj = ResourceManager.GetObject("Editor_32", resourceCulture);
                return (Bitmap)obj;
            }
        }

        public static Bitmap Executor_16
        {
            get
            {
                object obj = ResourceManager.GetObject("Executor_16", resourceCulture);
                return (Bitmap)obj;
            }
        }

        public static Bitmap Executor_32
        {
            get
            {
                object obj = ResourceManager.GetObject("Executor_32", resourceCulture);
                return (Bitmap)obj;
            }
        }

        public static Bitmap New_16
        {
            get
            {
                object obj = ResourceManager.GetObject("New_16", resourceCulture);
                return (Bitmap)obj;
            }
        }

        public static Bitmap Open_16
        {
            get
            {
                object obj = ResourceManager.GetObject("Open_16", resourceCulture);
                return (Bitmap)obj;
            }
        }

        public static byte[] openhand
        {
            get
            {
                object obj = ResourceManager.GetObject("openhand", resourceCulture);
                return (byte[])obj;
            }
        }

        public static Icon IxriZoIcon
        {
            get
            {
                object obj = ResourceManager.GetObject("IxriZoIcon", resourceCulture);
                return (Icon)obj;
            }
        }

        public static Bitmap Save_16
        {
            get
            {
                object obj = ResourceManager.GetObject("Save_16", resourceCulture);
                return (Bitmap)obj;
            }
        }

        public static Bitmap sense_16
        {
            get
            {
                object obj = ResourceManager.GetObject("sense_16", resourceCulture);
                return (Bitmap)obj;
            }
        }

        public static Icon Warning
        {
            get
            {
                object obj = ResourceManager.GetObject("Warning", resourceCulture);
                return (Icon)obj;
            }
        }

        public static Bitmap Warning_64
        {
            get
            {
                object obj = ResourceManager.GetObject("Warning_64", resourceCulture);
                return (Bitmap)obj;
            }
        }
    }
}
