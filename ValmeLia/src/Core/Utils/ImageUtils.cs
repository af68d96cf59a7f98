/*
 * Loads Revit-sized icons from resources embedded in a given assembly. The resource name is the
 * base name followed by imageSize.GetDescription(), and the paired helper loads the Small and
 * Large variants in one call.
 */
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models.Enums;

using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Onbox.Revit.V9.UI;

namespace ValmeLia.Core.Utils
{
    public static class ImageUtils
    {
        public static BitmapImage GetRevitImageFromEmbeddedResources(string bitmapResourceName, RevitImageSize imageSize, Assembly assembly)
        {
            return new ImageManager().ConvertBitmapSource($"{bitmapResourceName}{imageSize.GetDescription()}",assembly);
        }

        public static void GetRevitImagesFromEmbeddedResources(string bitmapResourceName, Assembly assembly, out BitmapImage smallImage, out BitmapImage largeImage)
        {
            smallImage = GetRevitImageFromEmbeddedResources(bitmapResourceName, RevitImageSize.Small, assembly);
            largeImage = GetRevitImageFromEmbeddedResources(bitmapResourceName, RevitImageSize.Large, assembly);
        }
    }
}
