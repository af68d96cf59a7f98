/*
 * Contract for plain dialogs: error, warning, information, a yes/no question returning bool, and a
 * settable title.
 */
namespace ValmeLia.UIApp.Abstractions
{
    public interface IMessageService
    {
        void Error(string message);

        bool Question(string message);

        void SetTitle(string newTitle);

        void Show(string message);

        void Warning(string message);
    }
}
