/*
 * Builds the localized option labels for sort order and tile style once, in the constructor;
 * callers can read them but cannot replace them.
 */
using mydays.Resources;
using System.Collections.Generic;

namespace mydays
{
    public class Content
    {
        public IEnumerable<string> SortBy { get; private set; }
        public IEnumerable<string> TileStyle { get; private set; }

        public Content()
        {
            SortBy = new[] { AppResources.SortByDoneStr, AppResources.SortByUpdateStr, AppResources.SortByDaysCountStr };
            TileStyle = new[] { AppResources.TileStyleDaysCountStr, AppResources.TileStyleYMWDStr };
        }
    }
}
