/*
 * Holds four boolean settings, all true unless a caller turns them off after construction.
 */
namespace ValmeLia.UIApp.Models.Configurations
{
    public class SelectionDataConfiguration
    {
        public bool GetLevel { get; set; } = true;
        public bool GetLevelZOffset { get; set; } = true;
        public bool GetDefinition { get; set; } = true;
        public bool GetCableTrayType { get; set; } = true;
    }
}
