using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ValmeLia.UIApp.Views.Views.Settings
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : INotifyPropertyChanged
    {
        public string ViewTitle => "ValmeLia - About";
        public string AppName => "ValmeLia";
        public string Version => "Version 1.0.0";

        private readonly string _copyrightSymbol = "©";
        /// <summary>
        /// Joins the symbol field with fixed text each time it is read; nothing changes it, so no
        /// notification is ever needed.
        /// </summary>
        public string CopyrightNotice => _copyrightSymbol + " 2023 Braroren Group";

        public AboutView()
        {           
            DataContext = this;
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
