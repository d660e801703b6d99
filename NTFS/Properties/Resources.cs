/*
 * A single ResourceManager reads the embedded resource set "NTFS.Properties.Resources" from this
 * assembly. Each property looks up its image by name on every get and casts it to Bitmap.
 */
using System.Drawing;
using System.Resources;

namespace NTFS.Properties
{
    /// <summary>
    /// The toolbar images of the forms, read from Resources.resx.
    /// </summary>
    public static class Resources
    {
        static ResourceManager Manager = new ResourceManager("NTFS.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// GetObject returns null for a name not in the set, so a missing image gives a null Bitmap
        /// rather than an error.
        /// </summary>
        public static Bitmap tick { get { return (Bitmap)Manager.GetObject("tick"); } }
        public static Bitmap back_icon { get { return (Bitmap)Manager.GetObject("back_icon"); } }
        public static Bitmap refresh { get { return (Bitmap)Manager.GetObject("refresh"); } }
        public static Bitmap contract { get { return (Bitmap)Manager.GetObject("contract"); } }
        public static Bitmap delete { get { return (Bitmap)Manager.GetObject("delete"); } }
    }
}
