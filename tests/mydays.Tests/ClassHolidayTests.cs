/*
 * Checks the Japanese holiday lookup by feeding ClassHoliday.strAnyHoliday single dates and
 * comparing the name it returns, with an empty string meaning no holiday. The facts cover fixed
 * dates, weekday-based Mondays, the equinox days, substitute days, days squeezed between holidays
 * and plain days, so each rule is pinned by at least one date where it applies and, in some cases,
 * one where it does not.
 */
using mydaysScheduledTaskAgent;
using Xunit;

namespace mydays.Tests
{
    /// <summary>
    /// Checks ClassHoliday.strAnyHoliday against known Japanese holiday calendars.
    /// </summary>
    public class ClassHolidayTests
    {
        /// <summary>
        /// One shared instance is enough because each call passes year, month and day explicitly.
        /// </summary>
        private readonly ClassHoliday holiday = new ClassHoliday();

        [Fact]
        public void FixedDateHolidaysAreNamed()
        {
            Assert.Equal("元日", holiday.strAnyHoliday(2024, 1, 1));
            Assert.Equal("天皇誕生日", holiday.strAnyHoliday(2020, 2, 23));
            // Same day a year apart gives different answers: 2018-12-23 still carries the birthday
            // name, while 2019-12-23 expects the empty string and 2020-02-23 carries it instead.
            Assert.Equal("天皇誕生日", holiday.strAnyHoliday(2018, 12, 23));
            Assert.Equal("", holiday.strAnyHoliday(2019, 12, 23));
            // April 29 changes name between 2006 and 2007, so the lookup must consider the year,
            // not only the month and day.
            Assert.Equal("昭和の日", holiday.strAnyHoliday(2007, 4, 29));
            Assert.Equal("みどりの日", holiday.strAnyHoliday(2006, 4, 29));
        }

        [Fact]
        public void MondayHolidaysFollowTheWeekday()
        {
            // 2024-01-01 is a Monday, so January 8 is the second Monday of that month.
            Assert.Equal("成人の日", holiday.strAnyHoliday(2024, 1, 8));
            Assert.Equal("海の日", holiday.strAnyHoliday(2024, 7, 15));
            Assert.Equal("敬老の日", holiday.strAnyHoliday(2024, 9, 16));
            Assert.Equal("スポーツの日", holiday.strAnyHoliday(2024, 10, 14));
            // 2019-10-14 is also a second Monday of October, yet it expects a different name than
            // 2024-10-14, so the name depends on the year.
            Assert.Equal("体育の日", holiday.strAnyHoliday(2019, 10, 14));
        }

        [Fact]
        public void EquinoxDaysFollowTheFormula()
        {
            Assert.Equal("春分の日", holiday.strAnyHoliday(2024, 3, 20));
            Assert.Equal("春分の日", holiday.strAnyHoliday(2025, 3, 20));
            Assert.Equal("秋分の日", holiday.strAnyHoliday(2024, 9, 22));
            Assert.Equal("秋分の日", holiday.strAnyHoliday(2012, 9, 22));
        }

        [Fact]
        public void SundayHolidayIsMovedToTheNextFreeDay()
        {
            // In 2024, February 11 falls on a Sunday, so Monday the 12th is the substitute day.
            Assert.Equal("振替休日", holiday.strAnyHoliday(2024, 2, 12));
            Assert.Equal("振替休日", holiday.strAnyHoliday(2024, 5, 6));
            Assert.Equal("振替休日", holiday.strAnyHoliday(2021, 8, 9));
            // Unlike 2024-05-06, 2003-05-06 expects no substitute day.
            Assert.Equal("", holiday.strAnyHoliday(2003, 5, 6));
        }

        [Fact]
        public void DaySqueezedBetweenHolidaysIsCitizensHoliday()
        {
            // September 22, 2015 lies between the Monday on the 21st and the equinox on the 23rd.
            Assert.Equal("国民の休日", holiday.strAnyHoliday(2015, 9, 22));
            Assert.Equal("国民の休日", holiday.strAnyHoliday(2026, 9, 22));
            Assert.Equal("国民の休日", holiday.strAnyHoliday(2019, 4, 30));
            Assert.Equal("国民の休日", holiday.strAnyHoliday(2005, 5, 4));
        }

        [Fact]
        public void OrdinaryDaysHaveNoName()
        {
            Assert.Equal("", holiday.strAnyHoliday(2024, 6, 12));
            Assert.Equal("", holiday.strAnyHoliday(2024, 5, 7));
            // December 23 is an ordinary day in 2024, in line with the 2019 case above.
            Assert.Equal("", holiday.strAnyHoliday(2024, 12, 23));
        }
    }
}
