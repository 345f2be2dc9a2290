/*
 * Loads the wmclient.Properties.Resources set from this assembly through one shared
 * ResourceManager and exposes the stream and menu images as Bitmaps, fetched again on each read.
 */
using System.Drawing;
using System.Resources;

namespace wmclient.Properties
{
    /// <summary>
    /// The images in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager _rm = new ResourceManager("wmclient.Properties.Resources", typeof(Resources).Assembly);
        internal static ResourceManager ResourceManager { get { return _rm; } }
        internal static Bitmap stream { get { return (Bitmap)_rm.GetObject("stream"); } }
        internal static Bitmap menu { get { return (Bitmap)_rm.GetObject("menu"); } }
    }
}
