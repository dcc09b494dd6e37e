/*
 * Exposes AxHost's protected static conversions between System.Drawing images and COM IPictureDisp
 * objects by subclassing AxHost, and its private constructor keeps the class from being
 * instantiated.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Quarono {
    internal sealed class IPictureDispHost : AxHost {
        private IPictureDispHost() : base(string.Empty) {
        }

        public static object GetIPictureDispFromPicture(Image image) {
            return AxHost.GetIPictureDispFromPicture(image);
        }

        public static Image GetPictureFromIPicture(object picture) {
            return AxHost.GetPictureFromIPicture(picture);
        }
    }
}
