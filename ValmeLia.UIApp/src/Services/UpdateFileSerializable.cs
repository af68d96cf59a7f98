/*
 * Holds update notice data that XmlSerializer reads or writes under the root element
 * UpdateFileContent, as plain strings: a title, two messages, three multi-language strings, a
 * version and a link.
 */
using System;
using System.Xml.Serialization;

namespace ValmeLia.UIApp.Services
{
    [Serializable]
    [XmlRoot("UpdateFileContent")]
    public sealed class  UpdateFileSerializable
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public UpdateFileSerializable()
        {
            
        }

        public string Title { get; set; }
        public string MessageInit { get; set; }
        public string MessageDownloaded { get; set; }
        
        public string UpdateTitlesMutliLanguage { get; set; }
        public string MessagesUpdateInitMutliLanguage { get; set; }
        public string MessagesUpdateDownloadMultiLanguage { get; set; }
        public string Version { get; set; }
        public string Link { get; set; }
        
    }
}
