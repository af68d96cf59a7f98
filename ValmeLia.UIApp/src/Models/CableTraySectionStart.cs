using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// One end of a merged section. Connector.Origin is where the new tray ends; IsExternal means
    /// the connector belongs to a neighbour that is kept, so the new tray must be joined to it.
    /// </summary>
    internal class CableTraySectionStart
    {
        public Connector Connector { get; set; }
        public bool IsExternal { get; set; }
    }
}
