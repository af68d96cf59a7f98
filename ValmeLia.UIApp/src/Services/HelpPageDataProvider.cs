/*
 * Holds the help page address. It starts from the Germany language, and SetLanguage replaces it;
 * CompactView is a plain flag stored alongside.
 */
using ValmeLia.Core.Extensions;
using ValmeLia.UIApp.Models.Enums;

namespace ValmeLia.UIApp.Services;

public class HelpPageDataProvider
{
    public string Uri { get; private set; }
    public bool CompactView { get; set; }

    public HelpPageDataProvider()
    {
        Uri = HelpPageLanguage.Germany.GetHelpPageUri();
    }

    public void SetLanguage(HelpPageLanguage language)
    {
        Uri = language.GetHelpPageUri();
    }
}
