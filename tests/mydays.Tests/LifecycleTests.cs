/*
 * Checks how the app behaves across deactivate, activate, tombstone and close, and how the
 * background agent behaves. The facts look at what gets saved to Data.xml, which scheduled actions
 * exist, and what the agent redraws on the start tile. Several facts change or remove store files
 * between Run calls, to show whether state comes from memory or from disk.
 */
using System;
using System.IO;
using Xunit;

namespace mydays.Tests
{
    public class LifecycleTests : PhoneTest
    {
        [Fact]
        public void DeactivateSavesAndSchedulesByTheBackgroundTaskSetting()
        {
            Store("Data.xml", SeedData);
            // Turning the reminder switch on makes deactivation register both the periodic agent
            // and a weekly reminder that starts seven days from now.
            string screen = Run("launch", "appbar Settings", "switch RemiderToggleSwitch", "back", "deactivate", "scheduled");
            Assert.Contains("PeriodicTask PeriodicAgent: This background task syncs", screen);
            Assert.Contains("Reminder mydaysRemider: \"MyDays Reminder\" from " + DateTime.Now.AddDays(7).ToString("yyyy-MM-dd") + ", Weekly, opens /MainPage.xaml", screen);
            // SeedData has no PinVisibility element, so finding one shows that the app rewrote the
            // file when it was deactivated.
            Assert.Contains("<PinVisibility>", StoreFile("Data.xml"));

            // Activating removes the scheduled actions. After the switch is turned off, a new
            // deactivation schedules nothing.
            screen = Run("activate", "scheduled");
            Assert.Contains("0 scheduled", screen);
            screen = Run("appbar Settings", "switch RemiderToggleSwitch", "back", "deactivate", "scheduled");
            Assert.Contains("0 scheduled", screen);
        }

        [Fact]
        public void ActivateWithTheInstanceKeptReloadsNothing()
        {
            Store("Data.xml", SeedData);
            Run("launch", "deactivate");
            // Deleting the file before activation shows that the kept instance reuses the events
            // in memory and does not read the store again.
            File.Delete(Path.Combine(DataFolder, "store", "Data.xml"));
            string screen = Run("activate", "screen");
            Assert.Contains("tile k1: ", screen);
            Assert.DoesNotContain("Cannot obtain", screen);
        }

        [Fact]
        public void AFailedSaveKeepsTheEventsForTheNextSave()
        {
            Store("Data.xml", SeedData);
            Run("launch");
            string data = Path.Combine(DataFolder, "store", "Data.xml");
            File.Delete(data);
            // A directory with the file's name makes the save fail. The events must still be in
            // memory after tombstoning, and the next save must succeed once the directory is gone.
            Directory.CreateDirectory(data);
            string screen = Run("tombstone", "screen");
            Assert.Contains("tile k4: ", screen);

            Directory.Delete(data);
            Run("close");
            Assert.Contains("<Key>k4</Key>", StoreFile("Data.xml"));
        }

        [Fact]
        public void AfterTombstoningTheSettingsTheEventsAndAnOpenEditPageComeBack()
        {
            Store("Data.xml", SeedData);
            Run("launch", "appbar Settings", "pick SortByListPicker 2", "back", "tap k3");
            // Deleting the settings file before tombstoning shows that the open edit page is
            // restored from the tombstone state, not from that file.
            File.Delete(Path.Combine(DataFolder, "store", "__ApplicationSettings"));
            string screen = Run("tombstone", "screen");
            Assert.Contains("box ContentTextBox: \"Charlie\"", screen);

            screen = Run("type ContentTextBox Charlie2", "appbar Save", "pivot 1", "screen");
            Assert.Matches(@"row k3: [^\n]*Charlie2(.|\n)*row k1: ", screen);
        }

        [Fact]
        public void CloseSchedulesAndSavesAndLaunchRemovesTheTaskAndReadsItBack()
        {
            Store("Data.xml", SeedData);
            string screen = Run("launch", "appbar Settings", "switch RemiderToggleSwitch", "back", "close", "scheduled");
            // Closing with the switch on leaves two scheduled actions. The next launch removes
            // them and reads the switch setting back as On.
            Assert.Contains("2 scheduled", screen);
            Assert.Contains("<PinVisibility>", StoreFile("Data.xml"));

            screen = Run("launch", "scheduled", "appbar Settings", "screen");
            Assert.Contains("0 scheduled", screen);
            Assert.Contains("switch RemiderToggleSwitch: On", screen);
        }

        [Fact]
        public void TheAgentRefreshesThePinnedItemsStartTile()
        {
            Store("Data.xml", SeedData);
            Run("launch", "hold k2", "menu Pin to start", "appbar Settings", "switch RemiderToggleSwitch", "back", "close");
            // Moving k2's date to 2001 makes the agent turn the pinned start tile's title to
            // "Past" followed by the day count, which here is today minus 2001-03-01.
            Store("Data.xml", SeedData.Replace("2099/03/01", "2001/03/01"));
            string screen = Run("agent", "tiles");
            Assert.Contains("ran and called NotifyComplete", screen);
            Assert.Matches("tile /: title \"Past" + (DateTime.Today - new DateTime(2001, 3, 1)).Days + "day\"", screen);
        }

        [Fact]
        public void TheAgentRedrawsTheCalendarTileWhenTheInfoTileIsOn()
        {
            Store("Data.xml", SeedData);
            Run("launch", "appbar Settings", "switch RemiderToggleSwitch", "pivot 2", "switch ConvertTileToggleSwitch", "back", "close");
            // The picture is deleted first, so finding it again proves the agent drew it again.
            string picture = Path.Combine(DataFolder, "store", "Shared", "ShellContent", "Tile", "TileBackground.png");
            File.Delete(picture);
            string screen = Run("agent", "tiles");
            Assert.True(File.Exists(picture));
            Assert.Contains("background isostore:/Shared/ShellContent/Tile/TileBackground.png", screen);
        }
    }
}
