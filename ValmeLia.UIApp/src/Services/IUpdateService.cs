/*
 * Checks for updates, removes the update file, and detects the first run after updating.
 */
namespace ValmeLia.UIApp.Services
{
    public interface IUpdateService
    {
        UpdateFileSerializable CheckForUpdate();
        void RemoveUpdateFile();
        bool CheckIsFirstRunAfterUpdate();
    }
}
