/*
 * Declares family file operations: filtering numbered .rfa copies from path lists, locating and
 * reading a family's type catalogue text file, and opening or loading families into Revit.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ValmeLia.DB.Abstractions
{
	public interface IFamilyLoaderService
	{
		List<string> FamilyPathsFilterExcludeBackups(List<string> filePaths);
		string GetFamilyTypeCataloguePath(string familyPath);

		IEnumerable<string> GetFamilyTypesFromCatalogue(string cataloguePath);
		bool LoadFamily(Document doc, string path, out Family family);
		List<Document> OpenRevitFamilies(string[] paths, Application application);
		Document OpenRevitFamily(Application application, string path, OpenOptions options = null);
	}
}
