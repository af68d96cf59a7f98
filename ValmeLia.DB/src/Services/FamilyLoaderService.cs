/*
 * Works with Revit family files on disk: it filters numbered copies out of path lists, derives and
 * parses the semicolon-separated type catalogue beside a family, and opens or loads families
 * through the Revit API. OpenRevitFamilies opens each path through OpenRevitFamily. Paths that
 * IOUtils.IsPathValid refuses make the openers throw, while LoadFamily returns false and
 * GetFamilyTypeCataloguePath returns null for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using ValmeLia.Core.Utils;
using ValmeLia.DB.Abstractions;

namespace ValmeLia.DB.Services
{
    public class FamilyLoaderService : IFamilyLoaderService
    {
        public bool LoadFamily(Document doc, string path, out Family family)
        {
            // Assigned before the validity check so callers see null when the path is refused.
            family = null;

            if (!IOUtils.IsPathValid(path)) return false;
            return doc.LoadFamily(path, out family);
        }

        public string GetFamilyTypeCataloguePath(string familyPath)
        {
            if (String.IsNullOrEmpty(familyPath))
                return null;
            if (!IOUtils.IsPathValid(familyPath))
                return null;
            string familyDir = Path.GetDirectoryName(familyPath);
            string familyName = Path.GetFileNameWithoutExtension(familyPath);
            const string catalogueExtension = ".txt";
            // For C:\Lib\Door.rfa this gives C:\Lib\Door.txt; whether the catalogue file exists is
            // not checked.
            return Path.Combine(familyDir, familyName + catalogueExtension);
        }

        public IEnumerable<string> GetFamilyTypesFromCatalogue(string cataloguePath)
        {
            var types = new List<string>();
            // A missing or unreadable catalogue makes the StreamReader constructor throw rather
            // than return an empty list.
            using (var reader = new StreamReader(cataloguePath))
            {
                //skip headers
                reader.ReadLine();

                while (!reader.EndOfStream)
                {
                    var familyTypeLine = reader.ReadLine();
                    // Only the first semicolon-separated field is kept: "Door 900;..." yields
                    // "Door 900", and blank or whitespace-only first fields are skipped.
                    var values = familyTypeLine.Split(';');
                    var familyType = values[0];
                    if (!String.IsNullOrWhiteSpace(familyType))
                    {
                        types.Add(familyType);
                    }
                }

                return types;
            }
        }
        public Document OpenRevitFamily(Autodesk.Revit.ApplicationServices.Application application, string path, OpenOptions options = null)
        {
            if (!IOUtils.IsPathValid(path))
            {
                throw new ArgumentException("Provided family path is invalid.");
            }
            
            ModelPath newDocPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(path);
            // A path that converts but yields an invalid ModelPath returns null instead of
            // throwing, and OpenRevitFamilies skips that null.
            if (newDocPath.IsValidObject)
            {
                options = options ?? new OpenOptions();
                return application.OpenDocumentFile(newDocPath, options);
            }
            return null;
        }

        /// <summary>
        /// The returned documents stay open; the caller owns them and must close them.
        /// </summary>
        public List<Document> OpenRevitFamilies(string[] paths, Application application)
        {
            List<Document> documents = new List<Document>();

            foreach (var path in paths)
            {
                // An invalid path throws here and stops the whole batch, closing the families
                // already opened; only null results are skipped.
                Document doc;
                try
                {
                    doc = OpenRevitFamily(application, path);
                }
                catch
                {
                    documents.ForEach(d => d.Close(false));
                    throw;
                }
                if (doc != null)
                    documents.Add(doc);
            }

            return documents;
        }
        
        
        public List<string> FamilyPathsFilterExcludeBackups(List<string> filePaths)
        {
            List<string> result = new List<string>();
            foreach (var filePath in filePaths)
            {
                // Only the file name is tested: Door.0001.rfa is dropped, while Door.rfa and
                // My.Door.0001.rfa are kept, since the base part may not contain a dot.
                string fileName = Path.GetFileName(filePath);

                // Use a regular expression to check for the pattern: anyString.three-or-four-digits.rfa
                bool isMatch = Regex.IsMatch(fileName, @"^[^.]+\.\d{3,4}\.rfa$" );
                if(!isMatch)
                    result.Add(filePath);
            }

            return result;
        }
        
    }

}
