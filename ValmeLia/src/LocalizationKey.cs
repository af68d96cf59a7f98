/// <summary>
/// Lists keys for localized texts; being an enum, it fits as the TEnum of ILocalizationService.
/// Undefined is 0 and the rest take consecutive numbers in declaration order, so
/// InvalidSelectionMessage is 1 and EditCommandToolTip is 2. Comments group the keys into general,
/// ribbon, edit, split, combine, BOM and enumerate sections, mostly tool tips, with an extended
/// tool tip key for some commands. Inserting a member shifts the number of every member after it,
/// so any stored numeric values would then point at different keys.
/// </summary>
public enum LocalizationKey
{
    Undefined = 0,

    // GENERAL
    InvalidSelectionMessage,

    // RIBBON
    // Widget
    EditCommandToolTip,
    PickUpCommandToolTip,
    OverwriteCommandToolTip,
    OverwriteCommandExtendedToolTip,

    // Edit
    SaveCommandToolTip,
    CancelCommandToolTip,
    ResetCommandToolTip,

    // Split
    DrawRunCommandToolTip,

    // Combine
    AddTJointCommandToolTip,
    AddEndCapCommandToolTip,
    FlipTeeCommandToolTip,

    // Edit
    SplitRunCommandToolTip,
    SplitRunCommandExtendedToolTip,
    SplitSectionCommandToolTip,
    SplitSectionCommandExtendedToolTip,
    SplitElementCommandToolTip,
    SplitElementCommandExtendedToolTip,
    UnSplitRunCommandToolTip,
    UnSplitSectionCommandToolTip,
    ConvertRunCommandToolTip,
    ConvertRunCommandExtendedToolTip,
    ConvertSectionCommandToolTip,
    ConvertElementCommandToolTip,
    RevertRunCommandToolTip,
    RevertSectionCommandToolTip,
    RevertElementCommandToolTip,
    FlipRunCommandToolTip,
    FlipRunCommandExtendedToolTip,
    FlipSectionCommandToolTip,
    FlipSectionCommandExtendedToolTip,
    FlipElementCommandToolTip,

    // BOM
    BOMOrderCommandToolTip,
    BOMOrderCommandExtendedToolTip,
    BOMInstallationCommandToolTip,
    BOMInstallationCommandExtendedToolTip,

    // Enumerate
    EnumerateRunCommandToolTip,
}
