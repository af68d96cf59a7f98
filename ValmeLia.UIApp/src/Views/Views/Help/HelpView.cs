/*
 * Builds a help window whose navigation view lists eleven fixed entries, each named after a
 * HelpPageLanguage value. Choosing an entry, or picking a matching suggestion in the countries
 * filter, sets that language on the shared HelpPageDataProvider and shows the one HelpPage type.
 * The constructor fills HelpPages before it sets DataContext and calls InitializeComponent, so the
 * first binding pass already sees the full list. The page and navigation services are attached to
 * RootNavigation only after InitializeComponent, because that control is created by the markup.
 * The INavigationWindow members pass their calls on to RootNavigation or to the window's own Show
 * and Close.
 */
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.UIApp.Services;
using ValmeLia.UIApp.Views.Utils;
using ValmeLia.UIApp.Views.Views.Help.Pages;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace ValmeLia.UIApp.Views.Views.Help
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView: INavigationWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Provider passed in through the constructor and shared by every entry's command and by
        /// the suggestion handler; both change only its language and then rely on HelpPage as the
        /// target.
        /// </summary>
        private HelpPageDataProvider _helpPagesData;

        public string ViewTitle
        {
            get { return "ValmeLia - Help"; }
        }

        /// <summary>
        /// Backing list for the navigation entries; it is replaced only by InitializeHelpPages,
        /// through the private setter.
        /// </summary>
        private ObservableCollection<NavigationViewItem> _helpPages;
        public ObservableCollection<NavigationViewItem> HelpPages
        {
            get => _helpPages; private set
            {
                // Equals on two collections compares references, so assigning the same instance
                // again raises no notification, while any new instance does.
                if (Equals(_helpPages, value))
                {
                    return;
                }

                _helpPages = value;
                OnPropertyChanged(nameof(HelpPages));
            }
        }

        public HelpView(IPageService pageService, INavigationService navigationService, HelpPageDataProvider data)
        {
            _helpPagesData = data;
            // Runs before DataContext and InitializeComponent so bindings read a populated
            // HelpPages rather than null.
            InitializeHelpPages();

            DataContext = this;

            // RootNavigation is created here, so the two calls below must follow it.
            InitializeComponent();
            SetPageService(pageService);
            navigationService.SetNavigationControl(RootNavigation);
        }

        /// <summary>
        /// Every entry uses its enum name as its label and HelpPage as its target. Its command can
        /// always execute and sets the matching language on the provider.
        /// </summary>
        private void InitializeHelpPages()
        {
            HelpPages = new ObservableCollection<NavigationViewItem>
            {
                new NavigationViewItem()
                {
                    // The label is the enum's ToString text, which is the same form the filter
                    // handler compares against.
                    Content = HelpPageLanguage.Austria.ToString(),
                    TargetPageType = typeof(HelpPage),
                    Command = new RelayCommand((p) =>{return true;}, (p) => _helpPagesData.SetLanguage(HelpPageLanguage.Austria))
                },
                new NavigationViewItem()
                {
                    Content = HelpPageLanguage.Belgium.ToString(),
                    TargetPageType = typeof(HelpPage),
                    Command = new RelayCommand((p) =>{return true;}, (p) => _helpPagesData.SetLanguage(HelpPageLanguage.Belgium))
                },
                new NavigationViewItem()
                {
                    Content = HelpPageLanguage.France.ToString(),
                    TargetPageType = typeof(HelpPage),
                    Command = new RelayCommand((p) =>{return true;}, (p) => _helpPagesData.SetLanguage(HelpPageLanguage.France))
                },
                new NavigationViewItem()
                {
                    Content = HelpPageLanguage.Germany.ToString(),
                    TargetPageType = typeof(HelpPage),
                    Command = new RelayCommand((p) =>{return true;}, (p) => _helpPagesData.SetLanguage(HelpPageLanguage.Germany))
                },
                new NavigationViewItem()
                {
                    Content = HelpPageLanguage.Italy.ToString(),
                    TargetPageType = typeof(HelpPage),
                    Command = new RelayCommand((p) =>{return true;}, (p) => _helpPagesData.SetLanguage(HelpPageLanguage.Italy))
                },
                new NavigationViewItem()
                {
                    Content = HelpPageLanguage.Netherlands.ToString(),
                    TargetPageType = typeof(HelpPage),
                    Command = new RelayCommand((p) =>{return true;}, (p) => _helpPagesData.SetLanguage(HelpPageLanguage.Netherlands))
                },
                new NavigationViewItem()
                {
                    Content = HelpPageLanguage.Poland.ToString(),
                    TargetPageType = typeof(HelpPage),
                    Command = new RelayCommand((p) =>{return true;}, (p) => _helpPagesData.SetLanguage(HelpPageLanguage.Poland))
                },
                new NavigationViewItem()
                {
                    Content = HelpPageLanguage.Portugal.ToString(),
                    TargetPageType = typeof(HelpPage),
                    Command = new RelayCommand((p) =>{return true;}, (p) => _helpPagesData.SetLanguage(HelpPageLanguage.Portugal))
                },
                new NavigationViewItem()
                {
                    Content = HelpPageLanguage.Spain.ToString(),
                    TargetPageType = typeof(HelpPage),
                    Command = new RelayCommand((p) =>{return true;}, (p) => _helpPagesData.SetLanguage(HelpPageLanguage.Spain))
                },
                new NavigationViewItem()
                {
                    Content = HelpPageLanguage.Sweden.ToString(),
                    TargetPageType = typeof(HelpPage),
                    Command = new RelayCommand((p) =>{return true;}, (p) => _helpPagesData.SetLanguage(HelpPageLanguage.Sweden))
                },
                new NavigationViewItem()
                {
                    Content = HelpPageLanguage.Switzerland.ToString(),
                    TargetPageType = typeof(HelpPage),
                    Command = new RelayCommand((p) =>{return true;}, (p) => _helpPagesData.SetLanguage(HelpPageLanguage.Switzerland))
                },
            };
        }

        public INavigationView GetNavigation()
        {
            // Hands out the markup's navigation control so callers can drive it directly.
            return RootNavigation;
        }

        public bool Navigate(Type pageType)
        {
            // The result is whatever RootNavigation.Navigate reports for the requested page type.
            return RootNavigation.Navigate(pageType);
        }

        public void SetPageService(IPageService pageService)
        {
            RootNavigation.SetPageService(pageService);
        }

        public void ShowWindow()
        {
            Show();
        }

        public void CloseWindow()
        {
            Close();
        }

        /// <summary>
        /// Matches the chosen suggestion against every HelpPageLanguage name, ignoring case and
        /// surrounding spaces. For example, " germany " and "Germany" both become "germany", which
        /// selects Germany, sets that language and navigates to HelpPage. If nothing matches, the
        /// window stays as it is.
        /// </summary>
        private void CountriesFilter_SuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            var selectedItem = args.SelectedItem.ToString();

            // Blank or whitespace-only suggestions are ignored before any comparison.
            if (String.IsNullOrWhiteSpace(selectedItem))
            {
                return;
            }

            // Loops over all enum values, so a name can match even if it has no entry in
            // HelpPages.
            foreach (HelpPageLanguage language in Enum.GetValues(typeof(HelpPageLanguage)))
            {
                if (selectedItem.ToLower(CultureInfo.InvariantCulture).Trim() == language.ToString().ToLower(CultureInfo.InvariantCulture).Trim())
                {
                    _helpPagesData.SetLanguage(language);
                    Navigate(typeof(HelpPage));
                    // Stops at the first match, so the language is set and navigation happens only
                    // once.
                    return;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When the name is left out, CallerMemberName fills in the caller's name. HelpPages passes
        /// nameof explicitly, which gives the same text.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional call makes raising the event safe when nothing is subscribed
            // yet, such as during construction.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
