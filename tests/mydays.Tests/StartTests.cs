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
    }
}
