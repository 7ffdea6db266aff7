/*
 * Images are loaded by name through one ResourceManager, which is created on first use and kept.
 * Each property looks up its name in the Culture set here.
 */
namespace Welletra.Properties
{
    /// <summary>
    /// Strongly-typed access to the images in Resources.resx (embedded as
    /// Welletra.Properties.Resources.resources), written in the style of the designer's class.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null means lookups use the current thread's UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Only the first access creates the manager; later accesses reuse it.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Welletra.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap Error
        {
            // The lookup goes through the manager's GetObject, which returns null when no resource
            // has that name. Casting null to Bitmap gives null, so this property then returns null
            // instead of throwing.
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Error", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Information
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Information", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Question
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Question", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Warning
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Warning", resourceCulture))); }
        }
    }
}
