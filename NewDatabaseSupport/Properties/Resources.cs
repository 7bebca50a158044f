using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace NewDatabaseSupport.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static CultureInfo resourceCulture;
        internal Resources() { }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("NewDatabaseSupport.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static Bitmap closedFolderIcon
        {
            get
            {
                object obj = ResourceManager.GetObject("closedFolderIcon", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap newFolderIcon
        {
            get
            {
                object obj = ResourceManager.GetObject("newFolderIcon", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap openFolderIcon
        {
            get
            {
                object obj = ResourceManager.GetObject("openFolderIcon", resourceCulture);
                return (Bitmap)obj;
            }
        }
    }
}
