/*
 * Which connectors to consider: open, connected, or all; Undefined is the default.
 */
namespace ValmeLia.UIApp.Models.Enums
{
    public enum ConnectorsType
    {
        Undefined,
        Open,
        Connected,
        All
    }
}
