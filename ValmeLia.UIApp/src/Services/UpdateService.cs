/*
 * Checks a remote XML manifest for a newer release of the add-in and detects the first start after
 * an upgrade. CheckForUpdate downloads the manifest into the temp folder and deserializes it,
 * replacing its multi-language message fields with the text in the user's language. It compares
 * the manifest's version with AppConfig.Version segment by segment, shows the update dialog unless
 * the user postponed that version, and finally deletes the downloaded file.
 * CheckIsFirstRunAfterUpdate stores the running version in user preferences and shows the
 * localized what's-new message when the stored version is older.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.UIApp.Views.Views.Update;
using Nice3point.Revit.Extensions;
using ValmeLia.Core.Models;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models.Enums;
using ValmeLia.Core.Services;
using ValmeLia.Core.Utils;
using ValmeLia.UIApp.Abstractions;

namespace ValmeLia.UIApp.Services
{
    public class UpdateService : IUpdateService
    {
        #region Class Members

        private readonly IMessageService _msgService;
        private readonly IUserService _userService;
        private readonly UIControlledApplication _uiApp;
        private readonly UpdateDialog _updateDialog;
        /// <summary>
        /// Captured once from AppConfig in the constructor, so a later language change does not
        /// affect which messages are picked here.
        /// </summary>
        private Language _selectedLanguage;

        /// <summary>
        /// A fixed temp path shared by the download, the deserialization and RemoveUpdateFile; each
        /// check overwrites the same file.
        /// </summary>
        private static string UpdateFile => Path.Combine(AppConfig.TempDirPath, "UpdateValmeLia.xml");

        #endregion


        public UpdateService(IMessageService msgService, IUserService userService, UIControlledApplication uiApp, UpdateDialog updateDialog)
        {
            _msgService = msgService;
            _userService = userService;
            _uiApp = uiApp;
            _updateDialog = updateDialog;
            _selectedLanguage = AppConfig.UserLanguage;
        }

        #region Check for Software Updates

        /// <summary>
        /// The downloaded file is removed whether or not an update was found, and the manifest is
        /// returned even when a postponement suppressed the dialog.
        /// </summary>
        public UpdateFileSerializable CheckForUpdate()
        {
            var updateFile = SoftwareUpdateProcess();
            if (updateFile != null)
                ShowUpdateDialog(updateFile);
            RemoveUpdateFile();
            return updateFile;
        }
        /// <summary>
        /// Returns the server manifest only if its version is newer than AppConfig.Version;
        /// otherwise it returns null, including when the read yields nothing.
        /// </summary>
        public UpdateFileSerializable SoftwareUpdateProcess()
        {
            UpdateFileSerializable updateFile = null;

            const string sourceVersion = AppConfig.Version;
            if (ReadXmlServerFileForPossibleUpdate(out var updateFileServer))
            {
                var sourceVersionValues = sourceVersion.Split('.');
                var updateVersionValues = updateFileServer.Version.Split('.');
                var index = 0;
                var possibleDowngrade = false;
                // Segments are compared left to right as numbers, and the first lower server
                // segment blocks later ones. With local 1.2.3, server 1.3.0 sets the result at the
                // second segment (3 > 2), and the later 0 < 3 does not clear it. Server 1.1.9 sets
                // possibleDowngrade at the second segment (1 < 2), so 9 > 3 is ignored and null
                // results. Server segments beyond the local count are skipped, and non-numeric
                // segments are ignored.
                foreach (var itemVersion in updateVersionValues)
                {
                    if (sourceVersionValues.Count() <= index)
                        continue;

                    var isUpdateVersionItemDoubleType = double.TryParse(itemVersion, NumberStyles.Any,
                        CultureInfo.InvariantCulture, out var updateVersionItemDouble);
                    var isSourceVersionItemDoubleType = double.TryParse(sourceVersionValues[index], NumberStyles.Any,
                        CultureInfo.InvariantCulture, out var sourceVersionItemDouble);
                    if (isUpdateVersionItemDoubleType && isSourceVersionItemDoubleType &&
                        updateVersionItemDouble > sourceVersionItemDouble &&
                        !possibleDowngrade)
                        updateFile = updateFileServer;
                    else if (isUpdateVersionItemDoubleType && isSourceVersionItemDoubleType &&
                             updateVersionItemDouble < sourceVersionItemDouble)
                        possibleDowngrade =
                            true; // If software current version is bigger to the update file, update does not shows.

                    index++;
                }
            }

            return updateFile;
        }
        /// <summary>
        /// Downloads the manifest, deserializes it with XmlSerializer, then reloads the same file
        /// as an XmlDocument to pick the localized messages. Only InvalidOperationException, which
        /// XmlSerializer raises on malformed content, is caught and turned into false; download and
        /// file errors propagate to the caller.
        /// </summary>
        private bool ReadXmlServerFileForPossibleUpdate(out UpdateFileSerializable updateFile)
        {
            var readSuccess = false;
            updateFile = null;
            try
            {
                using (var client = new WebClient())
                {
                    if (!Uri.TryCreate("https://updates.example/cm/UpdateValmeLia.xml", UriKind.RelativeOrAbsolute,
                            out var uri))
                        return readSuccess;
                    // The temp folder must exist before DownloadFile writes into it.
                    if (!Directory.Exists(AppConfig.TempDirPath))
                        Directory.CreateDirectory(AppConfig.TempDirPath);
                    client.DownloadFile(uri, UpdateFile);
                    if (File.Exists(UpdateFile))
                    {
                        using (var fileReader = new FileStream(UpdateFile, FileMode.Open, FileAccess.Read,
                                   FileShare.Read))
                        {
                            var serializer = new XmlSerializer(typeof(UpdateFileSerializable));
                            updateFile = serializer.Deserialize(fileReader) as UpdateFileSerializable;

                            #region Get messages nodes

                            var document = new XmlDocument();
                            // With no resolver, external entities and DTD references in the
                            // downloaded file are not fetched during loading.
                            document.XmlResolver = null;
                            document.Load(UpdateFile);
                            var root = document.DocumentElement;
                            // Each query takes the message container of one kind; the deserialized
                            // values are then replaced by the single text for the user's language,
                            // which may be null.
                            var xmlNode_MessagesUpdateInit = root.SelectNodes("//UpdateFileContent/MessagesUpdateInitMutliLanguage");
                            var xmlNode_MessagesUpdateDownload = root.SelectNodes("//UpdateFileContent/MessagesUpdateDownloadMultiLanguage");
                            var xmlNode_MessagesUpdateTitle = root.SelectNodes("//UpdateFileContent/UpdateTitlesMutliLanguage");

                            #endregion

                            #region Get messages text

                            var messageInit = GetMessageFromXmlNodeByLanguage(xmlNode_MessagesUpdateInit);
                            var messageDownload = GetMessageFromXmlNodeByLanguage(xmlNode_MessagesUpdateDownload);
                            var messageTitle = GetMessageFromXmlNodeByLanguage(xmlNode_MessagesUpdateTitle);

                            #endregion

                            updateFile.MessagesUpdateInitMutliLanguage = messageInit;
                            updateFile.MessagesUpdateDownloadMultiLanguage = messageDownload;
                            updateFile.UpdateTitlesMutliLanguage = messageTitle;
                        }

                        if (updateFile != null)
                            readSuccess = true;
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }

            return readSuccess;
        }
        /// <summary>
        /// Looks only at the first matched node and returns the inner text of the first child whose
        /// element name equals the language's key. A null list gives an empty string, and a missing
        /// node or no matching child gives null.
        /// </summary>
        private string GetMessageFromXmlNodeByLanguage(XmlNodeList messagesNode)
        {
            if (messagesNode == null) return string.Empty;
            string message = null;
            var itemMessages = messagesNode.Item(0);
            if (itemMessages == null) return message;
            foreach (XmlNode item in itemMessages.ChildNodes)
            {
                var languageKey = _selectedLanguage.GetLanguageRvtKey();
                if (item.Name != languageKey) continue;
                message = item.InnerText;
                break;
            }

            return message;
        }
        /// <summary>
        /// The dialog is suppressed when the stored pending version is newer than the running one
        /// and its postpone date is still in the future. Otherwise the dialog receives the manifest
        /// and the user service and is shown owned by Revit's main window.
        /// </summary>
        private void ShowUpdateDialog(UpdateFileSerializable updateFile)
        {
            var versionPending = _userService.GetPreference<string>(UserSetting.UpdateVersionPending);
            if (!string.IsNullOrEmpty(versionPending) && CompareVersions(versionPending, AppConfig.Version))
            {
                var updateDelayed = _userService.GetPreference<DateTime>(UserSetting.UpdateDelayed);
                if (DateTime.Now < updateDelayed)
                    return;
            }

            if (updateFile == null)
                return;
            _updateDialog.UpdateFile = updateFile;
            _updateDialog.UserService = _userService;
            _updateDialog.Show(_uiApp.MainWindowHandle);
        }
        public void RemoveUpdateFile()
        {
            if (File.Exists(UpdateFile))
                File.Delete(UpdateFile);
        }

        #endregion

        #region Check if is first run after update
        /// <summary>
        /// On the very first run, the running version is stored and false is returned. Later, only
        /// a running version newer than the stored one updates the stored value, shows what's new
        /// and returns true; an older or equal running version leaves the preference unchanged.
        /// </summary>
        public bool CheckIsFirstRunAfterUpdate()
        {
            var versionUser = _userService.GetPreference<string>(UserSetting.Version);
            if (string.IsNullOrEmpty(versionUser))
            {
                _userService.SetPreference(UserSetting.Version, AppConfig.Version);
                return false;
            }

            if (!CompareVersions(AppConfig.Version, versionUser))
                return false;
            _userService.SetPreference(UserSetting.Version, AppConfig.Version);
            ShowWhatsNewDialog();
            return true;
        }

        /// <summary>
        /// Returns true when versionIncoming is newer than versionCurrent. Both must be non-empty
        /// and have the same number of dot-separated segments, or ArgumentException is thrown.
        /// Segments are compared as numbers from the left, and the first lower segment blocks later
        /// ones: 1.2.10 against 1.2.9 is true (10 &gt; 9), 1.1.9 against 1.2.0 is false, and equal
        /// versions are false.
        /// </summary>
        public bool CompareVersions(string versionIncoming, string versionCurrent)
        {
            var result = false;

            if (string.IsNullOrEmpty(versionIncoming) || string.IsNullOrEmpty(versionCurrent))
                throw new ArgumentException("Version cannot be null or empty");

            var versionIncomingSplitted = versionIncoming.Split('.');
            var versionCurrentSplitted = versionCurrent.Split('.');

            if (versionIncomingSplitted.Count() != versionCurrentSplitted.Count())
                throw new ArgumentException("Version format is not correct");

            var index = 0;
            var possibleDowngrade = false;
            foreach (var itemIncoming in versionIncomingSplitted)
            {
                if (versionCurrentSplitted.Count() <= index)
                    continue;

                var isInfoNewerItemNumber = double.TryParse(itemIncoming, NumberStyles.Any,
                    CultureInfo.InvariantCulture, out var newerVersionItemNumber);
                var isCurrentItemNumber = double.TryParse(versionCurrentSplitted[index], NumberStyles.Any,
                    CultureInfo.InvariantCulture, out var currentVersionItemNumber);
                if (isInfoNewerItemNumber && isCurrentItemNumber &&
                    newerVersionItemNumber > currentVersionItemNumber &&
                    !possibleDowngrade)
                    return true;
                if (isInfoNewerItemNumber && isCurrentItemNumber &&
                    newerVersionItemNumber < currentVersionItemNumber) possibleDowngrade = true;

                index++;
            }

            return result;
        }
        /// <summary>
        /// Uses the title and message for the selected language, falling back to EnglishGB when the
        /// title dictionary lacks that language. The message dictionary must hold the same key, or
        /// its indexer throws. Nothing is shown if either text is blank.
        /// </summary>
        private void ShowWhatsNewDialog()
        {
            string whatsNewTitle;
            string whatsNewMessage;
            if (AppConfig.TitlesWhatsNewMultiLanguage.ContainsKey(_selectedLanguage))
            {
                whatsNewTitle = AppConfig.TitlesWhatsNewMultiLanguage[_selectedLanguage];
                whatsNewMessage = AppConfig.MessagesWhatsNewMultiLanguage[_selectedLanguage];
            }
            else
            {
                whatsNewTitle = AppConfig.TitlesWhatsNewMultiLanguage[Language.EnglishGB];
                whatsNewMessage = AppConfig.MessagesWhatsNewMultiLanguage[Language.EnglishGB];
            }

            if (string.IsNullOrWhiteSpace(whatsNewTitle) || string.IsNullOrWhiteSpace(whatsNewMessage)) return;
            _msgService.SetTitle(whatsNewTitle);
            _msgService.Show(whatsNewMessage);
        }

        #endregion
    }
}
