using System.Windows;
using ValmeLia.UIApp.Services;

namespace ValmeLia.UIApp.Views.Views.Help.Pages
{
    /// <summary>
    /// Interaction logic for HelpPage.xaml: shows the web page at HelpPageDataProvider.Uri.
    /// </summary>
    public partial class HelpPage
    {
        private readonly HelpPageDataProvider _helpPagesData;

        public HelpPage(HelpPageDataProvider data)
        {
            _helpPagesData = data;
            InitializeComponent();
        }

        /// <summary>
        /// The address is read on every load, so a page shown after a language change opens
        /// the page of the newly chosen country.
        /// </summary>
        private void HelpPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_helpPagesData.Uri))
            {
                Browser.Navigate(_helpPagesData.Uri);
            }
        }
    }
}
