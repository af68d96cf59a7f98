/*
 * Names known folders, numbered from Contacts = 0 in declaration order.
 */
namespace ValmeLia.Core.Models.Enums
{
    public enum KnownFolder
    {
        Contacts = 0,

        Downloads,

        Favorites,

        Links,

        SavedGames,

        SavedSearches,
    }
}
