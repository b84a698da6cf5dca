/*
 * Checks the settings page through PhoneTest commands: the version text, the values the sort and
 * tile-style pickers write, the calendar tile switch and the review button. Assertions read both
 * the printed screen and the __ApplicationSettings or store files the app writes.
 */
using System.IO;
using Xunit;

namespace mydays.Tests
{
    public class SettingsTests : PhoneTest
    {
        [Fact]
        public void TheVersionTextShowsMajorDotMinor()
        {
            string screen = Run("launch", "appbar Settings", "pivot 2", "screen");
            // The version appears on its own line with two-space indentation. Carriage returns are
            // removed so the match does not depend on line endings.
            Assert.Contains("\n  1.0\n", screen.Replace("\r", ""));
        }

        [Fact]
        public void TheSortPickerWritesSortBy()
        {
            // The picker writes sortBy on selection, before leaving the page: index 2 gives
            // DaysCount and index 1 gives UpdateDay.
            Run("launch", "appbar Settings", "pick SortByListPicker 2");
            Assert.Equal("DaysCount", Setting("sortBy"));
            Run("pick SortByListPicker 1");
            Assert.Equal("UpdateDay", Setting("sortBy"));
        }

        [Fact]
        public void TheTileStyleShowsOnEveryTileBackOnTheMainPage()
        {
            Store("Data.xml", SeedData);
            string screen = Run("launch", "appbar Settings", "pick TileStyleListPicker 1", "back", "screen");
            Assert.Equal("1", Setting("tileStyle"));
            // With style 1, past k1 (2001) shows years and months, while future k4 shows years.
            // Style 0 returns to a plain number followed by a bar.
            Assert.Matches(@"tile k1: +\d+Year, \d+Month", screen);
            Assert.Matches(@"tile k4: +\d+Year", screen);

            screen = Run("appbar Settings", "pick TileStyleListPicker 0", "back", "screen");
            Assert.Matches(@"tile k1: \d+ \|", screen);
        }

        [Fact]
        public void TheCalendarTileSwitchDrawsAndStoresThePictureAndRemovesIt()
        {
            Store("Data.xml", SeedData);
            string screen = Run("launch", "hold k2", "menu Pin to start", "appbar Settings", "pivot 2", "screen");
            // Before the switch is turned on, the page shows the default background picture.
            Assert.Contains("image /Background.png", screen);

            screen = Run("switch ConvertTileToggleSwitch", "screen", "tiles");
            // Turning the switch on stores InfoTile as "settings", draws this month's calendar
            // with today marked, and points the start tile at the saved picture with an empty
            // title.
            Assert.Equal("settings", Setting("InfoTile"));
            Assert.Contains(System.DateTime.Today.ToString("MMM yyyy"), screen);
            Assert.Contains("[" + System.DateTime.Today.Day + "]", screen);
            Assert.Contains("title \"\", background isostore:/Shared/ShellContent/Tile/TileBackground.png", screen);
            Assert.True(File.Exists(Path.Combine(DataFolder, "store", "Shared", "ShellContent", "Tile", "TileBackground.png")));

            // Turning the switch off clears InfoTile, restores the pinned k2 "Upcoming" title and
            // the default background, and deletes the picture.
            screen = Run("switch ConvertTileToggleSwitch", "screen", "tiles");
            Assert.Equal("", Setting("InfoTile"));
            Assert.Contains("image /Background.png", screen);
            Assert.Contains("title \"Upcoming", screen);
            Assert.Contains("background /Background.png", screen);
            Assert.False(File.Exists(Path.Combine(DataFolder, "store", "Shared", "ShellContent", "Tile", "TileBackground.png")));
        }

        [Fact]
        public void TheReviewButtonOpensTheStoresReviewPage()
        {
            Assert.Contains("review page opened", Run("launch", "appbar Settings", "pivot 2", "tap button4"));
        }
    }
}
