/*
 * Checks what launch shows: the pivot headers and app bar, stored events as tiles and in the Past
 * or Upcoming list that matches their date, the older one-file-per-event format, and data that
 * fails to parse. The launch path reads the store once, so each fact seeds files before its first
 * Run call.
 */
using Xunit;

namespace mydays.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void LaunchShowsTheMainPage()
        {
            string screen = Run("launch", "screen");
            Assert.Contains("[Total] | Past | Upcoming | Default category | Important | Private | Job | Anniversary | Holiday", screen);
            Assert.Contains("app bar: [Settings] [Add]", screen);
        }

        [Fact]
        public void StoredEventsShowAsTilesAndInTheListOfTheirDate()
        {
            Store("Data.xml", SeedData);
            string screen = Run("launch", "screen");
            Assert.Contains("tile k1: ", screen);
            Assert.Contains("tile k4: ", screen);
            screen = Run("pivot 1", "screen");
            // k1 is dated 2001, so it appears only under Past; k2 is dated 2099, so it appears
            // only under Upcoming.
            Assert.Contains("row k1: ", screen);
            Assert.DoesNotContain("row k2: ", screen);
            screen = Run("pivot 2", "screen");
            Assert.Contains("row k2: ", screen);
            Assert.DoesNotContain("row k1: ", screen);
        }

        [Fact]
        public void OldOneFilePerEventDataLoadsAndMovesIntoDataXmlOnTheNextSave()
        {
            // Old files are named by the event key and hold one item element with attributes. The
            // first omits tileOrder and category, but it must still load.
            Store("20200101100000.xml", "<item content=\"Old one\" startFrom=\"0\" doneDate=\"2020/12/01\" makeDate=\"2020/01/01\" updateDate=\"2020/01/01 10:00:00\" />");
            Store("20200102100000.xml", "<item content=\"Old two\" startFrom=\"1\" doneDate=\"2099/02/01\" makeDate=\"2020/01/02\" updateDate=\"2020/01/02 10:00:00\" tileOrder=\"1\" category=\"3\" />");
            string screen = Run("launch", "screen");
            Assert.Contains("tile 20200101100000: ", screen);
            Assert.Contains("Old two items total | #FF00ABA9", screen);

            // Deactivation writes the events into Data.xml and removes the old per-event files.
            Run("deactivate");
            Assert.Contains("<Content>Old two</Content>", StoreFile("Data.xml"));
            Assert.Null(StoreFile("20200101100000.xml"));
        }

        [Fact]
        public void DataThatDoesNotParseShowsTheErrorAndAnEmptyOverview()
        {
            // The XML is cut off, so loading fails. The app must show the error and display no
            // tiles.
            Store("Data.xml", "<ArrayOfItemData><ItemData>");
            string screen = Run("launch", "screen");
            Assert.Contains("Cannot obtain events list", screen);
            Assert.DoesNotContain("tile ", screen);
        }
    }
}
