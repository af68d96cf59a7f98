using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

using ValmeLia.Core.Abstractions;

namespace ValmeLia.Core.Services
{
    public class TypeCatalogueService : ITypeCatalogueService
    {
        /// <summary>
        /// Reads a Revit type catalogue file and converts its content into a collection of objects of type T.
        /// The method expects the first line of the file to be a header with column names and subsequent lines
        /// to contain values separated by semicolons. It matches the header names to the properties of type T and creates
        /// instances of T populated with the corresponding values. Empty lines are ignored.
        /// </summary>
        /// <typeparam name="T">
        /// The type of object to create using the data from the "Type Catalogue" file. Objects in the catalogue must have
        /// a parameterless constructor.
        /// </typeparam>
        /// <param name="typeCatalogueFilePath">
        /// The path to the Type Catalogue file. The file must be formatted with headers in the first
        /// line and data rows following, with values separated by semicolons. It must conform to the standard format
        /// for the Revit "Type Catalogue" files.
        /// </param>
        /// <returns>
        /// A collection of objects of type T, each populated with data from a line in the "Type Catalogue" file.
        /// If the file is empty or does not contain data, an empty collection is returned.
        /// </returns>
        public IEnumerable<T> ReadRevitTypeCatalogueToObjects<T>(string typeCatalogueFilePath) where T : new()
        {
            // The file is read only when enumeration starts, so a missing file throws at the first
            // MoveNext, not at the call.
            var lines = File.ReadAllLines(typeCatalogueFilePath);
            if (lines.Length < 2)
            {
                Console.WriteLine("Type catalogue is empty or does not contain data.");
                yield break;
            }

            var headers = lines[0].Split(';');

            for (int i = 1; i < lines.Length; i++)
            {
                // Empty and whitespace-only lines are skipped.
                if (string.IsNullOrWhiteSpace(lines[i]))
                {
                    continue;
                }

                var values = lines[i].Split(';');
                T obj = new T();

                for (int j = 0; j < headers.Length; j++)
                {
                    // For example, "Short Code##OTHER##" becomes "shortcode##other##", which
                    // contains "shortcode".
                    string header = headers[j].ToLower().Replace(" ", "").Replace("-", "");

                    PropertyInfo prop = null;
                    // Column 0 always fills TypeName whatever its header, and it is set before the
                    // other columns, so they can override anything TypeName derives.
                    if (j == 0)
                    {
                        prop = typeof(T).GetProperty("TypeName");
                    }
                    else
                    {
                        // The first property in reflection order whose lowercase name appears in
                        // the header wins.
                        prop = typeof(T).GetProperties()
                            .FirstOrDefault(p => header.Contains(p.Name.ToLower()));
                    }

                    if (prop is not null)
                    {
                        // Each row needs at least as many fields as the header; a shorter row
                        // throws IndexOutOfRangeException.
                        object convertedValue = Convert.ChangeType(values[j], prop.PropertyType);
                        prop.SetValue(obj, convertedValue);
                    }
                }
                yield return obj;
            }
        }
    }
}
