namespace ValmeLia.Core.DataManager.Data.Models
{
    /// <summary>
    /// Stored as JSON on each fitting symbol: the UniqueId of the cable tray type it belongs to.
    /// </summary>
    public class ValmeLiaFittingDataExtensions
    {
        public string SystemId { get; set; }
        public string Version { get; set; }
    }
}
