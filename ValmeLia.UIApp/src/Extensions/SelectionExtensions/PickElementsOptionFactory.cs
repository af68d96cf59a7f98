/*
 * Creates the three pick strategies (host-only, linked-only, host-plus-linked), each a new
 * instance whose PickElement the caller runs.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ValmeLia.UIApp.Extensions.SelectionExtensions;

public static class PickElementsOptionFactory
{
    public static CurrentDocumentOption CreateCurrentDocumentOption()
    {
        return new CurrentDocumentOption();
    }

    public static LinkDocumentOption CreateLinkDocumentOption()
    {
        return new LinkDocumentOption();
    }

    public static BothDocumentOption CreateBothDocumentOption()
    {
        return new BothDocumentOption();
    }
}
