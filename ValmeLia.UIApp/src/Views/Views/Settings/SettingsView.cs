/*
 * Exposes one user preference as a bindable boolean that reads from and writes to the injected
 * user service, so the window keeps no copy of the value. It is its own DataContext, so the markup
 * binds directly to ConvertElementsExceedingMinMax.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using ValmeLia.Core.Models.Enums;
using Wpf.Ui.Controls;

namespace ValmeLia.UIApp.Views.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : INotifyPropertyChanged
    {
        /// <summary>
        /// The only store of the setting; every get and set goes through it.
        /// </summary>
        readonly IUserService _userService;

        public bool ConvertElementsExceedingMinMax
        {
            // Reads the stored preference on every access, so the markup always shows what the
            // service currently holds.
            get => _userService.GetPreference<bool>(UserSetting.ConvertElementsExceedingMinMax);
            set
            {
                // Compares against the stored value by calling the getter, so writing the same
                // value neither writes the preference nor raises a notification.
                if (ConvertElementsExceedingMinMax == value)
                {
                    return;
                }
                _userService.SetPreference(UserSetting.ConvertElementsExceedingMinMax,value);
                OnPropertyChanged(nameof(ConvertElementsExceedingMinMax));
            }
        }

        public string ViewTitle => "ValmeLia - Settings";

        public SettingsView(IUserService userService)
        {
            _userService = userService;
            // DataContext is set before InitializeComponent so the first binding pass reads the
            // preference through this instance.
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
