using ValmeLia.Core.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValmeLia.Core.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Writes into the temp folder under the given name, overwriting any file already there,
        /// and disposes the caller's stream. GetTempFileName creates an empty placeholder file, so
        /// it is deleted after the copy.
        /// </summary>
        public static string GetFilePath(this Stream stream, string fileNameWithExtension)
        {
            // Create a temporary file under %TEMP%
            string tempFile = Path.GetTempFileName();

            // Build the target path in the same folder with the desired file name
            string validFile = Path.Combine(Path.GetDirectoryName(tempFile), fileNameWithExtension);

            // Create the target file and copy the Stream content to it
            using (var fileStream = File.Create(validFile))
            {
                // Copies from the stream's current position, so a stream that has already been
                // read must be rewound first.
                stream.CopyTo(fileStream);
            }

            // Final cleanup
            stream.Dispose();
            if (IOUtils.IsPathValid(tempFile)) File.Delete(tempFile);

            return validFile;
        }
    }
}
