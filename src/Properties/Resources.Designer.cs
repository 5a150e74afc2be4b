namespace PeldaRix.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The program's own resources (Properties/Resources.resx): the status pictures of the
    /// popup notice and of the no-access dialog.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("PeldaRix.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap back_success1 { get { return (Bitmap)ResourceManager.GetObject("back_success1", Culture); } }

        internal static Bitmap back_warning1 { get { return (Bitmap)ResourceManager.GetObject("back_warning1", Culture); } }

        internal static Bitmap back_error1 { get { return (Bitmap)ResourceManager.GetObject("back_error1", Culture); } }
    }
}
