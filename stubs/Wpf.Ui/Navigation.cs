// Replacement for WPF-UI (Wpf.Ui), built on the real WPF types and written from the add-in's callers: page and navigation services.
using System.Windows;
using Wpf.Ui.Controls;

namespace Wpf.Ui
{
    public interface IPageService
    {
        FrameworkElement GetPage(Type pageType);
    }

    public interface INavigationService
    {
        void SetNavigationControl(INavigationView navigation);
    }

    public class NavigationService : INavigationService
    {
        private INavigationView _navigation;

        public void SetNavigationControl(INavigationView navigation)
        {
            _navigation = navigation;
        }
    }
}
