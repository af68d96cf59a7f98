using System.Collections.Generic;

namespace ValmeLia.Core.DataManager.Data.Models
{
    /// <summary>
    /// Stored as JSON on the project information element: the UniqueIds of the cable tray types
    /// that this add-in created.
    /// </summary>
    public class BrarorenProjectExtensions
    {
        public ICollection<string> ValidSystems { get; set; } = new List<string>();

        public void AddSystem(string cableTrayTypeUniqueId)
        {
            if (!ValidSystems.Contains(cableTrayTypeUniqueId))
                ValidSystems.Add(cableTrayTypeUniqueId);
        }
    }
}
