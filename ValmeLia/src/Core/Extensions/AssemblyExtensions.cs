/*
 * Loads embedded resources from an assembly as streams, text or bitmap images, and finds the
 * assembly's folder. GetEmbeddedResourceStream matches a manifest resource name by
 * case-insensitive suffix and returns Stream.Null when nothing matches. The text and image readers
 * both call it, treat Stream.Null as not found, and rethrow any failure as an ArgumentException
 * that carries only the inner message.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace ValmeLia.Core.Extensions
{
    public static class AssemblyExtensions
    {
        public static Stream GetEmbeddedResourceStream(this Assembly assembly, string resourcePath)
        {
            /* Manifest stream's name always includes default namespace of the project in PascalCase. (e.g. ValmeLia.Core.) -> equals to Assembly.GetManifestResourceNames()
             * Path should start right after the default namespace.
             */

            string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(resourcePath, StringComparison.OrdinalIgnoreCase));

            // The first manifest name ending with the path wins, so a short path such as
            // "icon.png" can match either "Images.Large.icon.png" or "Images.Small.icon.png",
            // whichever is listed first.
            return resourceName is not null ? assembly.GetManifestResourceStream(resourceName) : Stream.Null;
        }
        public static string ReadEmbeddedResourceText(this Assembly assembly, string resourcePath)
        {
            string text = string.Empty;

            try
            {
                Stream stream = assembly.GetEmbeddedResourceStream(resourcePath);
                // Stream.Null is the not-found signal from GetEmbeddedResourceStream; the
                // exception thrown here is caught below and rewrapped as ArgumentException.
                if (stream == Stream.Null) throw new ArgumentNullException("Resource with given path not found.");

                using StreamReader reader = new StreamReader(stream);
                text = reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Error reading embedded resource: " + ex.Message);
            }

            return text;
        }
        public static string GetAssemblyDirectory(this Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }
        public static BitmapImage GetEmbeddedResourceImage(this Assembly assembly, string resourcePath)
        {
            BitmapImage image = null;

            try
            {
                using Stream stream = assembly.GetEmbeddedResourceStream(resourcePath);
                if (stream == Stream.Null) throw new ArgumentNullException("Resource with given path not found.");

                if (stream != Stream.Null)
                {
                    image = new BitmapImage();
                    // StreamSource and CacheOption must be set between BeginInit and EndInit;
                    // EndInit is where the stream is read.
                    image.BeginInit();
                    image.StreamSource = stream;
                    // OnLoad decodes the whole stream during EndInit, so the image stays usable
                    // after the stream is disposed.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Error reading embedded resource: " + ex.Message);
            }

            return image;
        }
    }
}
