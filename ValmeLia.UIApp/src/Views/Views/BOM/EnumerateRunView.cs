using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Views.Utils;

namespace ValmeLia.UIApp.Views.Views.BOM
{
    /// <summary>
    /// Interaction logic for EnumerateRunView.xaml: collects run id, start value, step, prefix
    /// and suffix. Accepting closes the dialog; Enumerate then numbers the run the user picks.
    /// </summary>
    public partial class EnumerateRunView : INotifyPropertyChanged
    {
        private readonly IEnumerateService _enumerateService;

        public string ViewTitle => "ValmeLia - Enumerate run";
        /// <summary>
        /// Parameter names come from the service, so the labels show the names the service itself
        /// uses.
        /// </summary>
        public string RunIdParameterName => _enumerateService.RunIdParameterName;
        public string PositionIdParameterName => _enumerateService.PositionIdParameterName;

        private string _runId;
        public string RunId
        {
            get => _runId; set
            {
                // The ordinal comparison raises PropertyChanged only on a real change and avoids
                // redundant notifications.
                if (String.Equals(_runId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _runId = value;
                OnPropertyChanged(nameof(RunId));
            }
        }

        /// <summary>
        /// Start and step both default to 1 until the user changes them.
        /// </summary>
        private int _startValue = 1;
        public int StartValue
        {
            get => _startValue; set
            {
                if (_startValue == value)
                {
                    return;
                }
                _startValue = value;
                OnPropertyChanged(nameof(StartValue));
            }
        }

        private int _stepValue = 1;
        public int StepValue
        {
            get => _stepValue; set
            {
                if (_stepValue == value)
                {
                    return;
                }
                _stepValue = value;
                OnPropertyChanged(nameof(StepValue));
            }
        }

        private string _prefix;
        public string Prefix
        {
            get => _prefix; set
            {
                if (String.Equals(_prefix, value, StringComparison.Ordinal))
                {
                    return;
                }
                _prefix = value;
                OnPropertyChanged(nameof(Prefix));
            }
        }

        private string _suffix;
        public string Suffix
        {
            get => _suffix; set
            {
                if (String.Equals(_suffix, value, StringComparison.Ordinal))
                {
                    return;
                }
                _suffix = value;
                OnPropertyChanged(nameof(Suffix));
            }
        }

        /// <summary>
        /// A new command is built on every read. Setting DialogResult closes the window when it was
        /// opened with ShowDialog.
        /// </summary>
        public ICommand AcceptCommand => new RelayCommand((p) => { return true; }, (p) => DialogResult = true);

        public EnumerateRunView(IEnumerateService enumerateService)
        {
            _enumerateService = enumerateService;
            // DataContext is set before InitializeComponent, so the bindings resolve against this
            // view as soon as the XAML loads.
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Runs after the dialog has closed, because the run is picked in the Revit window.
        /// </summary>
        public void Enumerate(UIDocument uiDoc)
        {
            // A null prefix or suffix becomes an empty string, so the service never receives null
            // for either. RunId is passed as it is.
            _enumerateService.Enumerate(uiDoc, RunId, StartValue, StepValue, Prefix ?? string.Empty, Suffix ?? string.Empty);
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
