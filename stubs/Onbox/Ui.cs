// Replacement for the Onbox library, written from the add-in's callers: embedded images, the WPF message box service and the MVC registration.
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Onbox.Abstractions.V9;

namespace Onbox.Revit.V9.UI
{
    public class ImageManager
    {
        // The first embedded resource whose manifest name ends with resourceName; null if none.
        public BitmapImage ConvertBitmapSource(string resourceName, Assembly assembly)
        {
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceName, StringComparison.Ordinal));
            if (name == null)
            {
                return null;
            }

            using (var stream = assembly.GetManifestResourceStream(name))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}

namespace Onbox.Mvc.Revit.V9
{
    public static class MvcContainerExtensions
    {
        public static IContainer AddRevitMvc(this IContainer container)
        {
            return container;
        }
    }
}

namespace Onbox.Mvc.V9.Messaging
{
    public class MessageBoxService : IMessageService
    {
        private string _title = string.Empty;

        public void SetTitle(string title)
        {
            _title = title;
        }

        public void Show(string message)
        {
            MessageBox.Show(message, _title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void Warning(string message)
        {
            MessageBox.Show(message, _title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void Error(string message)
        {
            MessageBox.Show(message, _title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public bool Question(string message)
        {
            return MessageBox.Show(message, _title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
