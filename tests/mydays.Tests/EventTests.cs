/*
 * Drives the full app through PhoneTest commands to check the event lifecycle: adding, editing,
 * deleting, pinning to the start tile, dragging tiles into a new order and sorting the lists. Each
 * fact launches the phone, usually from SeedData, then checks the printed screen text and the
 * Data.xml or __ApplicationSettings files written to the store. One Run call can continue where
 * the previous one in the same fact stopped, so later steps depend on the state that the earlier
 * steps left behind.
 */
using Xunit;

namespace mydays.Tests
{
    public class EventTests : PhoneTest
    {
        [Fact]
        public void AddSavesANewTileAndTheItem()
        {
            string screen = Run("launch", "appbar Add", "screen");
            Assert.Contains("== AddItemPage ==", screen);
            // A new event cannot be saved until it has content.
            Assert.Contains("[Save (disabled)]", screen);

            // Tapping the star toggle is what stores StartFrom as 1 in the saved data below.
            screen = Run("type ContentTextBox Trip", "date DoneDatePicker 2099-01-20", "pick CategoryListPicker 2", "tap StarFromToggleButton", "appbar Save", "screen");
            // A new event gets a fourteen-digit key. Its done date lies in the future, so the tile
            // reads "To… items total".
            Assert.Matches(@"tile \d{14}: \d+ \| 1/20/2099 \| ToTrip items total \| #FF00ABA9", screen);
            string data = StoreFile("Data.xml");
            Assert.Contains("<Content>Trip</Content>", data);
            Assert.Contains("<StartFrom>1</StartFrom>", data);
            Assert.Contains("<DoneDate>2099/01/20</DoneDate>", data);
        }

        [Fact]
        public void AddingFromACategoryPagePreselectsThatCategory()
        {
            // Pivot indexes follow the header order, where 0 is Total, 1 Past, 2 Upcoming, 3
            // Default category, 4 Important and 5 Private. Pivot 5 therefore preselects Private.
            string screen = Run("launch", "pivot 5", "appbar Add", "screen");
            Assert.Contains("picker CategoryListPicker: Default category | Important | [Private]", screen);
        }

        [Fact]
        public void EditShowsTheFieldsAndASavedChangeShowsOnTheTileAndInTheLists()
        {
            Store("Data.xml", SeedData);
            // k2 is dated 2099, so it appears on the Upcoming pivot (index 2).
            string screen = Run("launch", "pivot 2", "tap k2", "screen");
            Assert.Contains("Edit", screen);
            Assert.Contains("box ContentTextBox: \"Bravo\"", screen);
            Assert.Contains("date DoneDatePicker: 2099-03-01", screen);

            // Moving the date from 2099 to 2020 turns k2 into a past event. Upcoming then keeps
            // only k4, k2 appears under Past, and its tile switches to the "From … only" wording.
            screen = Run("type ContentTextBox Bravo2", "date DoneDatePicker 2020-10-01", "appbar Save", "screen");
            Assert.Contains("list LaterDateListBox: 1 rows", screen);
            screen = Run("pivot 1", "screen");
            Assert.Contains("row k2: ", screen);
            screen = Run("pivot 0", "screen");
            Assert.Contains("tile k2: ", screen);
            Assert.Contains("From Bravo2 items only", screen);
        }

        [Fact]
        public void DeleteAsksAndOkRemovesTheItemAndMovesTheLaterTilesUp()
        {
            Store("Data.xml", SeedData);
            // The queued cancel answers the delete confirmation, so the tile must survive.
            string screen = Run("launch", "hold k2", "answer cancel", "menu Delete", "screen");
            Assert.Contains("tile k2: ", screen);

            // With no answer queued, the second delete is expected to go through.
            screen = Run("hold k2", "menu Delete", "screen");
            Assert.DoesNotContain("tile k2: ", screen);
            string data = StoreFile("Data.xml");
            Assert.DoesNotContain("<Key>k2</Key>", data);
            // k4 was TileOrder 3 behind k2's 1, so removing k2 moves it to 2. Carriage returns are
            // stripped so the expected layout does not depend on line endings.
            Assert.Contains("<Key>k4</Key>\n    <Content>Delta</Content>\n    <StartFrom>0</StartFrom>\n    <DoneDate>2090/01/05</DoneDate>\n    <MakeDate>2001/01/01</MakeDate>\n    <UpdateDate>2001/01/01 10:00:00</UpdateDate>\n    <TileOrder>2</TileOrder>", data.Replace("\r", ""));

            // Deleting from the edit page's app bar returns to the main page.
            screen = Run("tap k3", "appbar Delete", "screen");
            Assert.Contains("== MainPage ==", screen);
            Assert.DoesNotContain("tile k3: ", screen);
        }

        [Fact]
        public void PinMarksOneTileAndTheStartTileAndMovesWithTheNextPin()
        {
            Store("Data.xml", SeedData);
            string screen = Run("launch", "hold k2", "menu Pin to start", "screen", "tiles");
            // Pinning future-dated k2 marks its tile and gives the start tile an "Upcoming" title.
            // badgeKey records which event is pinned.
            Assert.Contains("ToBravo items total | pinned", screen);
            Assert.Contains("tile /: title \"Upcoming", screen);
            Assert.Equal("k2", Setting("badgeKey"));

            // Pinning k3 from the Past list moves the single pin there, so k2 loses its mark and
            // the start tile title switches to "Past".
            screen = Run("pivot 1", "hold k3", "menu Pin to start", "pivot 0", "screen", "tiles");
            Assert.Contains("From Charlie items only | pinned", screen);
            Assert.DoesNotContain("ToBravo items total | pinned", screen);
            Assert.Contains("tile /: title \"Past", screen);

            // The edit-page app bar button pins k1 as well, and saving moves badgeKey to k1.
            screen = Run("tap k1", "appbar Registered the background task", "appbar Save", "screen");
            Assert.Contains("From Alpha items only | pinned", screen);
            Assert.Equal("k1", Setting("badgeKey"));

            screen = Run("hold k1", "menu Delete", "tiles");
            // Deleting the pinned event resets the start tile title to "my days".
            Assert.Contains("tile /: title \"my days\"", screen);
        }

        [Fact]
        public void DraggingATileChangesTheOrderAndATapOnThePivotLeavesDragMode()
        {
            Store("Data.xml", SeedData);
            string screen = Run("launch", "hold k1", "menu Drag item.", "screen");
            // In drag mode the pivot header shows only Total and the app bar is hidden.
            Assert.Contains("pivot pivot \"my days\": [Total]\n", screen.Replace("\r", ""));
            Assert.Contains("app bar: hidden", screen);

            screen = Run("drag k1 173 400", "screen");
            // k1 ends up last, both on screen and as TileOrder 3 in the store, and the other tiles
            // move up one place.
            Assert.Matches(@"tile k2: [^\n]*\n\s*tile k3: [^\n]*\n\s*tile k4: [^\n]*\n\s*tile k1: ", screen.Replace("\r", ""));
            Assert.Matches(@"<Key>k1</Key>(.|\n)*<TileOrder>3</TileOrder>", StoreFile("Data.xml"));

            // Tapping the pivot leaves drag mode, which brings back the other headers and the app
            // bar.
            screen = Run("hold k2", "menu Drag item.", "tap pivot", "screen");
            Assert.Contains("Upcoming | Default category", screen);
            Assert.Contains("app bar: [Settings] [Add]", screen);
        }

        [Fact]
        public void ListsFollowTheSortSetting()
        {
            Store("Data.xml", SeedData);
            string screen = Run("launch", "pivot 1", "screen");
            // Past lists k3 before k1 by default. Sort option 1 writes UpdateDay, which puts k1
            // (updated 2001/05/01) before k3 (updated 2001/07/01).
            Assert.Matches(@"row k3: (.|\n)*row k1: ", screen);

            screen = Run("appbar Settings", "pick SortByListPicker 1", "back", "screen");
            Assert.Matches(@"row k1: (.|\n)*row k3: ", screen);

            screen = Run("pivot 3", "screen");
            // In Default category, k2 and k3 are both category 1. UpdateDay puts k2 (updated
            // 03/01) first. DaysCount (option 2) puts k3 first, since 2020/12/10 is fewer days
            // from today than 2099/03/01.
            Assert.Matches(@"row k2: (.|\n)*row k3: ", screen);
            // Loaded comes again on the return from another app; the change still reaches the list.
            screen = Run("appbar Settings", "pick SortByListPicker 2", "deactivate", "activate", "back", "screen");
            Assert.Matches(@"row k3: (.|\n)*row k2: ", screen);
        }
    }
}
