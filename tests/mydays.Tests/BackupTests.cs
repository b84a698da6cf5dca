/*
 * Checks sign-in, back-up and restore on the settings page by running scripted steps through Run
 * and reading the screen text, the stored Data.xml and the files under DataFolder's drive folder.
 * The backup is the single file mydays data/Data.txt in that folder. Each test seeds the store
 * with SeedData, lays down a backup with Drive, then launches, opens Settings, moves to pivot page
 * 1 and signs in before tapping back up or restore. A later Run in the same test carries on from
 * where the previous one stopped, without a new launch.
 */
using System.IO;
using Xunit;

namespace mydays.Tests
{
    public class BackupTests : PhoneTest
    {
        /// <summary>
        /// The one file a back-up writes and a restore reads, as the tests below check.
        /// </summary>
        private string BackupFile
        {
            get { return Path.Combine(DataFolder, "drive", "mydays data", "Data.txt"); }
        }

        private void Drive(string content)
        {
            // File.WriteAllText does not create folders, so the path is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(BackupFile));
            File.WriteAllText(BackupFile, content);
        }

        [Fact]
        public void SignInEnablesBackupAndRestoreAndSignOutDisablesThem()
        {
            string screen = Run("launch", "appbar Settings", "pivot 1", "tap signInButton", "screen");
            // The first tap signs in and turns the button into Sign out; removing \r makes the
            // check hold whatever line endings the screen uses.
            Assert.Contains("Sign out\n", screen.Replace("\r", ""));
            Assert.DoesNotContain("(disabled)", screen);

            // A second tap signs out again, which disables both buttons.
            screen = Run("tap signInButton", "screen");
            Assert.Contains("button backUpButton: Back up (disabled)", screen);
            Assert.Contains("button restoreButton: Restore (disabled)", screen);
        }

        [Fact]
        public void BackupMakesTheFolderAnewAndUploadsTheData()
        {
            Store("Data.xml", SeedData);
            Drive("old");
            File.WriteAllText(Path.Combine(DataFolder, "drive", "mydays data", "other.txt"), "old");
            // With cancel given as the answer, this first back-up leaves the drive untouched, as
            // the next assertion shows.
            Run("launch", "appbar Settings", "pivot 1", "tap signInButton", "answer cancel", "tap backUpButton");
            Assert.Equal("old", File.ReadAllText(BackupFile));

            string screen = Run("tap backUpButton", "screen");
            Assert.Contains("backed up on OneDrive successfully", screen);
            // Only Data.txt is left: other.txt is gone, so the folder is made anew rather than
            // overwritten.
            Assert.Equal(new[] { BackupFile }, Directory.GetFiles(Path.GetDirectoryName(BackupFile)));
            Assert.Equal(StoreFile("Data.xml"), File.ReadAllText(BackupFile));
        }

        [Fact]
        public void RestoreReplacesTheEventsAndKeepsOnlyTheFirstPin()
        {
            Store("Data.xml", SeedData);
            // The backup renames the keys to r1 and r2 and pins both items, so restored data can
            // be told from seeded data and the second pin can be seen to drop.
            Drive(SeedData.Replace("<Key>k1", "<Key>r1").Replace("<Key>k2", "<Key>r2").Replace("<TileOrder>0</TileOrder>", "<TileOrder>0</TileOrder><PinVisibility>Visible</PinVisibility>").Replace("<TileOrder>1</TileOrder>", "<TileOrder>1</TileOrder><PinVisibility>Visible</PinVisibility>"));
            string screen = Run("launch", "appbar Settings", "pivot 1", "tap signInButton", "tap restoreButton", "screen", "tiles");
            Assert.Contains("Restored from backup", screen);
            Assert.Contains("tile /: title \"Past", screen);
            Assert.Equal("r1", Setting("badgeKey"));
            Assert.Contains("<Key>r2</Key>", StoreFile("Data.xml"));

            // After going back, the main screen has r1's tile, but no tile for the second pin and
            // none for the old k1.
            screen = Run("back", "screen");
            Assert.Contains("tile r1: ", screen);
            Assert.Contains("From Alpha items only | pinned", screen);
            Assert.DoesNotContain("ToBravo items total | pinned", screen);
            Assert.DoesNotContain("tile k1: ", screen);
            Assert.Contains("row r1: ", Run("pivot 1", "screen"));
            Assert.Contains("row r2: ", Run("pivot 2", "screen"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("<ArrayOfItemData><ItemData>")]
        [InlineData("<Key>k1</Key>|<Key></Key>")]
        [InlineData("<Content>Alpha</Content>|<Content></Content>")]
        [InlineData("<StartFrom>0</StartFrom>|<StartFrom>2</StartFrom>")]
        [InlineData("<DoneDate>2001/01/01</DoneDate>|<DoneDate>someday</DoneDate>")]
        [InlineData("<MakeDate>2001/01/01</MakeDate>|<MakeDate></MakeDate>")]
        [InlineData("<UpdateDate>2001/05/01 10:00:00</UpdateDate>|<UpdateDate>2001/13/01</UpdateDate>")]
        [InlineData("<TileOrder>0</TileOrder>|<TileOrder>-1</TileOrder>")]
        [InlineData("<Category>2</Category>|<Category>7</Category>")]
        [InlineData("<Category>2</Category>|<Category>a</Category>")]
        [InlineData("<Key>k2</Key>|<Key>k1</Key>")]
        public void ABackupThatIsMissingOrBrokenLeavesTheEventsAsTheyWere(string backup)
        {
            Store("Data.xml", SeedData);
            if (backup == "")
            {
                Directory.CreateDirectory(Path.GetDirectoryName(BackupFile));
            }
            else if (backup != null)
            {
                Drive(backup.Contains("|") ? SeedData.Replace(backup.Split('|')[0], backup.Split('|')[1]) : backup);
            }
            string screen = Run("launch", "appbar Settings", "pivot 1", "tap signInButton", "tap restoreButton", "back", "screen");
            Assert.Contains("Cannot obtain events list", screen);
            // The store must come back byte for byte, not merely hold the same events.
            Assert.Equal(SeedData, StoreFile("Data.xml"));
            Assert.Contains("tile k1: ", screen);
        }

        [Fact]
        public void RestoreRenumbersTheTilesAndWritesTheDatesInOneFormat()
        {
            Store("Data.xml", SeedData);
            // Tile order 7, DoneDate 2001-1-2 and UpdateDate 2001-05-01T15:04:05 are expected to
            // become 0, 2001/01/02 and 2001/05/01 15:04:05.
            Drive(SeedData.Replace("<TileOrder>0</TileOrder>", "<TileOrder>7</TileOrder>").Replace("2001/01/01</DoneDate>", "2001-1-2</DoneDate>").Replace("2001/05/01 10:00:00", "2001-05-01T15:04:05"));
            Run("launch", "appbar Settings", "pivot 1", "tap signInButton", "tap restoreButton");
            string data = StoreFile("Data.xml");
            Assert.Contains("<DoneDate>2001/01/02</DoneDate>", data);
            Assert.Contains("<UpdateDate>2001/05/01 15:04:05</UpdateDate>", data);
            Assert.Contains("<TileOrder>0</TileOrder>", data);
            Assert.DoesNotContain("<TileOrder>7</TileOrder>", data);
        }

        [Fact]
        public void ADriveThatCannotBeReadOrWrittenEndsTheBackupAndTheRestore()
        {
            Store("Data.xml", SeedData);
            // A plain file named drive stands where the folder should be, so every read and write
            // under it fails.
            File.WriteAllText(Path.Combine(DataFolder, "drive"), "not a folder");
            string screen = Run("launch", "appbar Settings", "pivot 1", "tap signInButton", "tap backUpButton", "screen");
            Assert.Contains("Pause by user or internet connection lost. / Please sign in again.", screen);
            // After the failure the buttons stay enabled, so the user can try again.
            Assert.DoesNotContain("(disabled)", screen);

            screen = Run("tap restoreButton", "screen");
            Assert.Contains("Pause by user or internet connection lost. / Please sign in again", screen);
            Assert.DoesNotContain("(disabled)", screen);
        }
    }
}
