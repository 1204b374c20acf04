using System;
using System.IO;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.Helper
{
    public static class ImageHelper
    {
        private static readonly string[] imageExtensions = { ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tif", ".tiff" };

        /// <summary>
        /// Tells by the file name's extension, in any letter case, whether the file is an image.
        /// </summary>
        public static bool IsImage(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return false;
            return imageExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
        }
    }
}
