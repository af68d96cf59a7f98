using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ValmeLia.UIApp.Views.Views.Error
{
    /// <summary>
    /// Interaction logic for ErrorView.xaml: a modal dialog showing the exception set in Exception.
    /// </summary>
    public partial class ErrorView : INotifyPropertyChanged
    {
        public string ViewTitle => "ValmeLia - Error";

        private Exception _exception;
        public Exception Exception
        {
            get => _exception; set
            {
                // Setting the same instance again raises no notifications.
                if (Equals(_exception, value))
                {
                    return;
                }

                _exception = value;
                // Message and Details are derived from the exception, so their notifications are
                // raised with it.
                OnPropertyChanged(nameof(Exception));
                OnPropertyChanged(nameof(Message));
                OnPropertyChanged(nameof(Details));
            }
        }

        /// <summary>
        /// Both derived texts fall back to empty while no exception is set.
        /// </summary>
        public string Message => _exception?.Message ?? string.Empty;

        /// <summary>
        /// Type, message and stack trace, inner exceptions included.
        /// </summary>
        public string Details => _exception?.ToString() ?? string.Empty;

        public ErrorView()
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
