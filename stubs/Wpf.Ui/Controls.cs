// Replacement for WPF-UI (Wpf.Ui), built on the real WPF types and written from the add-in's callers: the window, navigation and auto-suggest controls.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Wpf.Ui.Controls
{
    public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args);

    public interface INavigationView
    {
        bool Navigate(Type pageType);
        void SetPageService(IPageService pageService);
    }

    public interface INavigationWindow
    {
        INavigationView GetNavigation();
        bool Navigate(Type pageType);
        void SetPageService(IPageService pageService);
        void ShowWindow();
        void CloseWindow();
    }

    /// <summary>
    /// An empty subclass of Window in this stub, while the WPF-UI FluentWindow brings its own title
    /// bar and backdrop styling.
    /// </summary>
    public class FluentWindow : Window
    {
    }

    // A menu of NavigationViewItems on the left and a frame on the right showing the page the page
    // service gives for the requested (or clicked item's) page type.
    public class NavigationView : ContentControl, INavigationView
    {
        public static readonly DependencyProperty MenuItemsSourceProperty = DependencyProperty.Register(
            nameof(MenuItemsSource), typeof(IEnumerable), typeof(NavigationView), new PropertyMetadata(null, (d, _) => ((NavigationView)d).BuildMenu()));

        private readonly StackPanel _menu = new StackPanel { Width = 200 };
        private readonly Frame _frame = new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden };
        private IPageService _pageService;

        public NavigationView()
        {
            var layout = new DockPanel();
            DockPanel.SetDock(_menu, Dock.Left);
            layout.Children.Add(_menu);
            layout.Children.Add(_frame);
            Content = layout;
        }

        public IEnumerable MenuItemsSource
        {
            get => (IEnumerable)GetValue(MenuItemsSourceProperty);
            set => SetValue(MenuItemsSourceProperty, value);
        }

        public bool Navigate(Type pageType)
        {
            var page = _pageService?.GetPage(pageType);
            if (page == null)
            {
                return false;
            }

            _frame.Content = page;
            return true;
        }

        public void SetPageService(IPageService pageService)
        {
            _pageService = pageService;
        }

        private void BuildMenu()
        {
            _menu.Children.Clear();
            foreach (var item in MenuItemsSource?.OfType<NavigationViewItem>() ?? Enumerable.Empty<NavigationViewItem>())
            {
                item.Owner = this;
                _menu.Children.Add(item);
            }
        }
    }

    // A click runs the item's Command, then navigates its view to TargetPageType.
    public class NavigationViewItem : Button
    {
        public Type TargetPageType { get; set; }
        internal NavigationView Owner { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            if (TargetPageType != null)
            {
                Owner?.Navigate(TargetPageType);
            }
        }
    }

    public class AutoSuggestBoxSuggestionChosenEventArgs : RoutedEventArgs
    {
        public AutoSuggestBoxSuggestionChosenEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; }
    }

    // Enter chooses the first item of OriginalItemsSource whose text starts with the typed text,
    // or the typed text itself.
    public class AutoSuggestBox : TextBox
    {
        public static readonly DependencyProperty OriginalItemsSourceProperty = DependencyProperty.Register(
            nameof(OriginalItemsSource), typeof(IEnumerable), typeof(AutoSuggestBox), new PropertyMetadata(null));

        /// <summary>
        /// Only stored in this stub and never drawn, unlike WPF-UI, where the box shows this text
        /// while it is empty.
        /// </summary>
        public string PlaceholderText { get; set; }

        public IEnumerable OriginalItemsSource
        {
            get => (IEnumerable)GetValue(OriginalItemsSourceProperty);
            set => SetValue(OriginalItemsSourceProperty, value);
        }

        public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxSuggestionChosenEventArgs> SuggestionChosen;

        /// <summary>
        /// No suggestion list opens while typing in this stub, unlike WPF-UI, whose box shows the
        /// matching items in a drop-down to pick from.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key != Key.Enter || string.IsNullOrWhiteSpace(Text))
            {
                return;
            }

            var chosen = OriginalItemsSource?.Cast<object>()
                .FirstOrDefault(i => i?.ToString().StartsWith(Text.Trim(), StringComparison.OrdinalIgnoreCase) == true) ?? Text;
            SuggestionChosen?.Invoke(this, new AutoSuggestBoxSuggestionChosenEventArgs(chosen));
        }
    }
}
