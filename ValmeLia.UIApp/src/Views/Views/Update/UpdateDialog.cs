/*
 * A window that offers an update described by an UpdateFileSerializable. Assigning UpdateFile
 * fills the title and message. Postpone stores a reminder date two days ahead and the pending
 * version, then closes. Download saves the installer into the Downloads folder while showing
 * progress. After a successful download the download and postpone buttons are hidden and the start
 * button appears. After an error the message shows the error and both buttons are enabled again.
 * The caller must assign UserService and UpdateFile before those commands run, because the
 * commands read them directly.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Services;
using ValmeLia.UIApp.Views.Utils;
using Wpf.Ui.Controls;

namespace ValmeLia.UIApp.Views.Views.Update
{
    /// <summary>
    /// Interaction logic for UpdateDialog.xaml
    /// </summary>
    public partial class UpdateDialog : FluentWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Written only by the UpdateFile setter, which refuses null, so once set it stays
        /// non-null.
        /// </summary>
        private UpdateFileSerializable _updateFile;
        /// <summary>
        /// Set by DownloadUpdate to the unique file path chosen in Downloads. StartInstallation and
        /// OpenDirectoryCommand read it afterwards.
        /// </summary>
        private string _installerPath;

        private IUserService _userService;
        public IUserService UserService
        {
            get => _userService; set
            {
                if (Equals(_userService, value))
                {
                    return;
                }

                _userService = value;
                // Notifies PostponeCommand as well, so bindings fetch a new command object once
                // the service it needs is in place.
                OnPropertyChanged(nameof(PostponeCommand));
                OnPropertyChanged(nameof(UserService));
            }
        }

        /// <summary>
        /// Null assignments are ignored, which keeps any earlier file. Raising change for both
        /// commands makes bindings fetch fresh commands, so DownloadCommand's CanExecute is checked
        /// again against the new file.
        /// </summary>
        public UpdateFileSerializable UpdateFile
        {
            get => _updateFile; set
            {
                if (Equals(_updateFile, value))
                {
                    return;
                }

                if (value == null)
                {
                    return;
                }
                _updateFile = value;
                OnPropertyChanged(nameof(DownloadCommand));
                OnPropertyChanged(nameof(PostponeCommand));
                OnPropertyChanged(nameof(UpdateFile));
                // The multi-language title wins when it is not empty. For example, an empty
                // UpdateTitlesMutliLanguage with Title "X" gives ViewTitle "X". The initial
                // message follows the same rule.
                ViewTitle = String.IsNullOrEmpty(_updateFile.UpdateTitlesMutliLanguage) ? _updateFile.Title : _updateFile.UpdateTitlesMutliLanguage;
                DynamicMessage = String.IsNullOrEmpty(_updateFile.MessagesUpdateInitMutliLanguage) ?
                    _updateFile.MessageInit : _updateFile.MessagesUpdateInitMutliLanguage;
            }
        }

        private string _viewTitle;
        public string ViewTitle
        {
            get => _viewTitle; set
            {
                // The ordinal comparison means only an exact text change raises a notification.
                if (String.Equals(_viewTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _viewTitle = value;
                OnPropertyChanged(nameof(ViewTitle));
            }
        }

        private string _dynamicMessage;
        public string DynamicMessage
        {
            get => _dynamicMessage; set
            {
                if (String.Equals(_dynamicMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dynamicMessage = value;
                OnPropertyChanged(nameof(DynamicMessage));
            }
        }

        public string PostponeMessage
        {
            // Fixed label text. This one matches the two days added in PostponeUpdate.
            get { return "Remind me in 2 days"; }
        }

        public string DownloadMessage
        {
            get { return "Download Update"; }
        }

        public string StartInstallationMessage
        {
            get { return "Start Update"; }
        }

        public string OpenDirectoryMessage
        {
            get { return "Open Directory"; }
        }

        private double _downloadProgress;
        /// <summary>
        /// Holds WebClient's ProgressPercentage, a value from 0 to 100, and is updated by
        /// DownloadUpdate's progress handler.
        /// </summary>
        public double DownloadProgress
        {
            get => _downloadProgress;
            private set
            {
                if (_downloadProgress == value)
                {
                    return;
                }
                _downloadProgress = value;
                OnPropertyChanged(nameof(DownloadProgress));
            }
        }

        private bool _progressBarVisibility;
        /// <summary>
        /// This flag and the ones below have private setters, so only this class's methods change
        /// them, and each raises a notification only when the value differs.
        /// </summary>
        public bool ProgressBarVisibility
        {
            get => _progressBarVisibility; private set
            {
                if (_progressBarVisibility == value)
                {
                    return;
                }
                _progressBarVisibility = value;
                OnPropertyChanged(nameof(ProgressBarVisibility));
            }
        }

        private bool _startInstallationBtnVisibility;
        public bool StartInstallationBtnVisibility
        {
            get => _startInstallationBtnVisibility; private set
            {
                if (_startInstallationBtnVisibility == value)
                {
                    return;
                }
                _startInstallationBtnVisibility = value;
                OnPropertyChanged(nameof(StartInstallationBtnVisibility));
            }
        }

        private bool _postponeBtnVisibility;
        public bool PostponeBtnVisibility
        {
            get => _postponeBtnVisibility; private set
            {
                if (_postponeBtnVisibility == value)
                {
                    return;
                }
                _postponeBtnVisibility = value;
                OnPropertyChanged(nameof(PostponeBtnVisibility));
            }
        }

        private bool _downloadBtnVisibility;
        public bool DownloadBtnVisibility
        {
            get => _downloadBtnVisibility; private set
            {
                if (_downloadBtnVisibility == value)
                {
                    return;
                }
                _downloadBtnVisibility = value;
                OnPropertyChanged(nameof(DownloadBtnVisibility));
            }
        }

        private bool _postponeBtnEnabled;
        public bool PostponeBtnEnabled
        {
            get => _postponeBtnEnabled; private set
            {
                if (_postponeBtnEnabled == value)
                {
                    return;
                }
                _postponeBtnEnabled = value;
                OnPropertyChanged(nameof(PostponeBtnEnabled));
            }
        }

        private bool _downloadBtnEnabled;
        public bool DownloadBtnEnabled
        {
            get => _downloadBtnEnabled; private set
            {
                if (_downloadBtnEnabled == value)
                {
                    return;
                }
                _downloadBtnEnabled = value;
                OnPropertyChanged(nameof(DownloadBtnEnabled));
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand. Download can execute only when CanDownloadUpdate
        /// holds, while the other three can always execute.
        /// </summary>
        public ICommand DownloadCommand => new RelayCommand((p) => { return CanDownloadUpdate(); }, (p) => DownloadUpdate());
        public ICommand PostponeCommand => new RelayCommand((p) => { return true; }, (p) => PostponeUpdate());
        public ICommand StartInstallationCommand => new RelayCommand((p) => { return true; }, (p) => StartInstallation());
        /// <summary>
        /// Starts the folder that holds the downloaded installer, using the path recorded by
        /// DownloadUpdate.
        /// </summary>
        public ICommand OpenDirectoryCommand => new RelayCommand((p) => { return true; }, (p) => Process.Start(System.IO.Path.GetDirectoryName(_installerPath)));

        public UpdateDialog()
        {
            // Starting state: progress bar and start button hidden, postpone and download shown
            // and enabled. This is set before DataContext, so the first binding pass reads these
            // values.
            ProgressBarVisibility = false;
            StartInstallationBtnVisibility = false;
            PostponeBtnVisibility = true;
            DownloadBtnVisibility = true;
            PostponeBtnEnabled = true;
            DownloadBtnEnabled = true;
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Disables the buttons, wires the progress and completion handlers, picks an unused file
        /// name in Downloads, then starts an asynchronous download to that path.
        /// </summary>
        public void DownloadUpdate()
        {
            ProgressBarVisibility = true;
            // Both buttons are disabled for the whole download, so neither a second download nor a
            // postpone can start until it ends.
            PostponeBtnEnabled = false;
            DownloadBtnEnabled = false;

            WebClient webClient = new WebClient();

            webClient.DownloadProgressChanged += (sender, e) =>
            {
                DownloadProgress = e.ProgressPercentage;
            };

            // The completion handler releases the client first, then takes either the error branch
            // or the success branch.
            webClient.DownloadFileCompleted += (sender, e) =>
            {
                webClient.Dispose();
                // On failure the state goes back to the pre-download layout, so the user can retry
                // or postpone.
                if (e.Error != null)
                {
                    DynamicMessage = "Error occurred during download:\n" + e.Error.Message;
                    ProgressBarVisibility = false;
                    PostponeBtnEnabled = true;
                    DownloadBtnEnabled = true;
                    return;
                }
                // The multi-language downloaded message wins when it is not empty; otherwise
                // MessageDownloaded is used.
                DynamicMessage = String.IsNullOrEmpty(UpdateFile.MessagesUpdateDownloadMultiLanguage) ?
                    UpdateFile.MessageDownloaded : UpdateFile.MessagesUpdateDownloadMultiLanguage;
                DownloadBtnVisibility = false;
                PostponeBtnVisibility = false;
                StartInstallationBtnVisibility = true;
            };

            // The file name is the last path segment of Link; for example, a link ending in
            // setup.exe gives "setup.exe".
            string installerName = System.IO.Path.GetFileName(UpdateFile.Link);
            string downloadsFolder = KnownFolders.GetPath(KnownFolder.Downloads);
            _installerPath = System.IO.Path.Combine(downloadsFolder, installerName);

            int count = 1;

            // If setup.exe exists, the loop tries setup_1.exe, then setup_2.exe, and so on. Each
            // candidate is built from the original name, so suffixes never stack (never
            // setup_1_2.exe).
            while (System.IO.File.Exists(_installerPath))
            {
                //File exists, append a count number to the filename
                string tempFileName = System.IO.Path.GetFileNameWithoutExtension(installerName) + $"_{count}";
                string extension = System.IO.Path.GetExtension(installerName);
                _installerPath = System.IO.Path.Combine(downloadsFolder, tempFileName + extension);
                count++;
            }
            
            // Returns right away. The handlers were attached before this call, so progress and
            // completion events are not missed.
            webClient.DownloadFileAsync(new Uri(UpdateFile.Link), _installerPath);
        }

        private bool CanDownloadUpdate()
        {
            // A download needs a file with a non-empty Link and a non-empty Version.
            return _updateFile != null && !string.IsNullOrEmpty(_updateFile.Link) && !string.IsNullOrEmpty(_updateFile.Version);
        }

        public void PostponeUpdate()
        {
            // Stores the current time plus two days together with the offered version, then closes
            // the dialog.
            UserService.SetPreference(UserSetting.UpdateDelayed, DateTime.Now.AddDays(2));
            UserService.SetPreference(UserSetting.UpdateVersionPending, _updateFile.Version);

            Close();
        }

        private void StartInstallation()
        {
            // Existence is checked when the button is clicked, so an installer that was moved or
            // deleted after download shows the message instead, and the dialog stays open.
            if (File.Exists(_installerPath))
            {
                Process.Start(_installerPath);
                Close();
            }
            else
            {
                DynamicMessage = "The installer file is missing. Please check if the file was downloaded" +
                    " successfully or try downloading the installer again.";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Same notification pattern as the other views; when the name is left out,
        /// CallerMemberName supplies the caller's name.
        /// </summary>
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
