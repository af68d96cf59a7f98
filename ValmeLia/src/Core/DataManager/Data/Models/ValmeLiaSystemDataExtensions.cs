using System.Collections.Generic;

using ValmeLia.Core.Models;

namespace ValmeLia.Core.DataManager.Data.Models
{
    /// <summary>
    /// Stored as JSON on a cable tray type: its range, its type definition and its fitting
    /// families, keyed by the UniqueId of each fitting symbol with the fitting type's description
    /// as value.
    /// </summary>
    public class ValmeLiaSystemDataExtensions
    {
        public string RangeName { get; set; }
        public TypeDefinition TypeDefinition { get; set; }
        public string Version { get; set; }
        public Dictionary<string, string> Families { get; set; } = new Dictionary<string, string>();
    }
}
