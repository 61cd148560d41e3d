/*
 * Gives typed access to the embedded resources: the ResourceManager is created on first use and
 * then kept, and NotifyIconError fetches its icon through it by name.
 */
namespace SWRS_BGM.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// The strongly typed resources of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                return resourceManager ?? (resourceManager = new ResourceManager("SWRS_BGM.Properties.Resources", typeof(Resources).Assembly));
            }
        }

        internal static Icon NotifyIconError
        {
            get { return (Icon)ResourceManager.GetObject("NotifyIconError"); }
        }
    }
}
