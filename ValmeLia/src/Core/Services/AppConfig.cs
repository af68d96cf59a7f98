/*
 * Collects the add-in's static settings: naming, ribbon panel captions, straight-length limits,
 * update-file locations, fixed identifiers and per-language message tables. The const values are
 * copied into referencing assemblies at compile time, so changing one means rebuilding those
 * callers. The static readonly fields and TempDirPath are read at run time instead. UserLanguage
 * holds default(Language) until something assigns it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Instrumentation;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models;
using ValmeLia.Core.Utils;
using Onbox.Revit.V9.UI;

namespace ValmeLia.Core.Services
{
    public static class AppConfig
    {
        public static Language UserLanguage { get; set; }


        #region App Constants 
        public const string DebugVersion = "1.0.0";
        public const string DebugCulture = "sv-SE";

        public const string VendorId = "com.braroren";
        public const string Version = "1.0.0";
        public const string Vendor = "Braroren";
        public const string AppName = "ValmeLia";
        /// <summary>
        /// TempDirPath uses this value as a folder name, so it must stay a valid single path
        /// segment.
        /// </summary>
        public const string AppNameNoWhiteSpaces = "ValmeLia";
        public const string UITabName = "ValmeLia";

        public const string UIPanelRunSettingsName = "Run configuration";
        public const string UIPanelComponentsName = "Components";
        public const string UIPanelRegionName = "Region";

        public const string UIPanelNameDraw = "Drawing options";
        public const string UIPanelNameProjection = "Project on wall";
        public const string UIPanelNameSplit = "Split options";
        public const string UIPanelNameUnsplit = "Unsplit options";
        public const string UIPanelNameConvert = "Convert options";
        public const string UIPanelNameRevert = "Revert options";
        public const string UIPanelNameFlip = "Flip options";

        public const string UIPanelBOMName = "Generate BOM";
        public const string UIPanelHelpName = "Help";

        public const string DirectoryFamiliesName = "Families";

        public const string HelpEmail = "feedback@support.example";
        public const int MinStraightLength = 100;
        public const int MaxStraightLength = 2000;

        public const int UnionWidth = 0;

        public const string ServerUrl = "http://updates.example";

        /// <summary>
        /// Holds the same version text as Version but is written out separately, so the two must be
        /// changed together.
        /// </summary>
        public const string UpdateFileLink = "http://updates.example/BrarorenBIM/ValmeLia/ValmeLia-1.0.0.msi";
        /// <summary>
        /// The production and test manifest locations end in the same names as UpdateFileName and
        /// UpdateTestFileName, which are kept as separate constants and must change with them.
        /// </summary>
        public const string UpdateFileUrl = "http://updates.example/BrarorenBIM/ValmeLia/UpdateValmeLia.xml";
        public const string UpdateTestFileUrl = "http://updates.example/BrarorenBIM/ValmeLia/UpdateValmeLiaTest.xml";


        public const string UpdateFileName = "UpdateValmeLia.xml";
        public const string UpdateTestFileName = "UpdateValmeLiaTest.xml";

        #endregion

        #region TempDir Path
        /// <summary>
        /// Computed once when the class initialises, for example %TEMP%\ValmeLia. It is not
        /// readonly, so it can be reassigned.
        /// </summary>
        public static string TempDirPath = Path.Combine(Path.GetTempPath(), AppNameNoWhiteSpaces);
        #endregion

        #region Application Guids
        /// <summary>
        /// Declared static readonly rather than const because C# does not allow Guid constants.
        /// </summary>
        public static readonly Guid BrarorenProjectExtensionsGuid = new Guid("b41048ba-e17e-4bc0-9bc5-97b319ed6419");
        public static readonly Guid ValmeLiaSystemDataExtensionsGuid = new Guid("c37d67a5-3ae6-4453-a12e-2a05413922c5");
        public static readonly Guid ValmeLiaFittingDataExtensionsGuid = new Guid("7f6d8c4b-9b3a-4e7d-8c1b-6f3a2d1e9b0a");
        #endregion
        #region Release Notes
        /// <summary>
        /// These tables are keyed by Language, while the update tables below are keyed by the
        /// string from GetLanguageRvtKey(), so lookups into the two groups need different key
        /// types.
        /// </summary>
        public static readonly Dictionary<Language, string> TitlesWhatsNewMultiLanguage = new Dictionary<Language, string>
        {
            {Language.EnglishGB,"What's new in ValmeLia v1.0.0" }
        };

        public static readonly Dictionary<Language, string> MessagesWhatsNewMultiLanguage = new Dictionary<Language, string>()
        {
            {Language.EnglishGB,@"" }
        };
        #endregion

        /// <summary>
        /// Only the English key is present, so indexing with another language's key throws
        /// KeyNotFoundException. TryGetValue avoids that.
        /// </summary>
        public static readonly Dictionary<string, string> UpdateTitlesMutliLanguage = new Dictionary<string, string>()
        {
            {Language.EnglishGB.GetLanguageRvtKey(), $"ValmeLia - Update" }
        };

        /// <summary>
        /// The text is a format string: {0} takes the version that is available.
        /// </summary>
        public static readonly Dictionary<string, string> MessagesUpdateInitMutliLanguage = new Dictionary<string, string>
        {
            {Language.EnglishGB.GetLanguageRvtKey(), "A new version of the ValmeLia is available: v{0}\nDo you want to download it now?" }
        };

        public static readonly Dictionary<string, string> MessagesUpdateDownloadMultiLanguage = new Dictionary<string, string>()
        {
            {Language.EnglishGB.GetLanguageRvtKey(), "The installer has been downloaded. Please close Revit and update the application." }
        };

        /// <summary>
        /// Starts empty, so any indexer lookup throws KeyNotFoundException. readonly fixes only the
        /// reference, and entries can still be added at run time.
        /// </summary>
        public static readonly Dictionary<Language, string> HelpUrls = new Dictionary<Language, string>()
        {

        };

    }
}
