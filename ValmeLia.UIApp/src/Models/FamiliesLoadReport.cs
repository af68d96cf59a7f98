using System.Collections.Generic;
using Autodesk.Revit.DB;
using ValmeLia.Core.Models;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// The fitting symbols loaded or duplicated for a new system, each with the family definition
    /// it was made from, and the project families renamed (old name, new name) to avoid clashes.
    /// </summary>
    public class FamiliesLoadReport
    {
        public IDictionary<FamilySymbol, FamilyDefinition> FittingsDefinitions { get; } = new Dictionary<FamilySymbol, FamilyDefinition>();
        public ICollection<KeyValuePair<string, string>> RenamedFamilies { get; } = new List<KeyValuePair<string, string>>();
    }
}
