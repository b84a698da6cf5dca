/*
 * Checks the month grid that Common.CreateCanvas draws for the current month: where day 1 falls,
 * which cells belong to the months before and after, which days are underlined, which cell is
 * marked as today and which weekday colours are used under the Japanese culture. Tests change the
 * static Common.dateFormat and Common.culture and need an Application.Current. The constructor
 * saves both statics and sets up the application, and Dispose puts them back, so one test's
 * culture does not reach the next. Cells turns each day canvas's position back into a grid row and
 * column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using mydaysScheduledTaskAgent;
using Xunit;

namespace mydays.Tests
{
    /// <summary>Common.CreateCanvas's rules, on this month's calendar.</summary>
    public class CalendarTests : IDisposable
    {
        /// <summary>
        /// Tests assume CreateCanvas draws the month of DateTime.Today, starting here.
        /// </summary>
        private static readonly DateTime first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        private readonly DateTimeFormatInfo savedFormat;
        private readonly CultureInfo savedCulture;

        public CalendarTests()
        {
            Application.Current = new Application();
            savedFormat = Common.dateFormat;
            savedCulture = Common.culture;
        }

        public void Dispose()
        {
            Common.dateFormat = savedFormat;
            Common.culture = savedCulture;
            Application.Current = null;
        }

        /// <summary>Each day cell: its row, its column and its text.</summary>
        private static List<Tuple<int, int, TextBlock, Canvas>> Cells(params string[] doneDates)
        {
            var items = doneDates.Select(d => new mydaysScheduledTaskAgent.ItemData { DoneDate = d }).ToList();
            Canvas canvas = Common.CreateCanvas(items);
            // Cells sit at Top 45 + 20·row and Left 4 + 24·column, so Top 85 and Left 76 give row
            // 2 and column 3; Item3 is the cell's first child and Item4 the cell itself.
            return canvas.Children.OfType<Canvas>().Select(c => Tuple.Create((int)(Canvas.GetTop(c) - 45) / 20, (int)(Canvas.GetLeft(c) - 4) / 24, (TextBlock)c.Children[0], c)).ToList();
        }

        private static bool Grey(TextBlock text)
        {
            // Grey text is what the tests take for a day of the previous or next month.
            return ((SolidColorBrush)text.Foreground).Color.ToString() == Colors.Gray.ToString();
        }

        private static void WeekStartsOn(DayOfWeek day)
        {
            // InvariantCulture's format is read-only, so a clone is changed instead.
            var format = (DateTimeFormatInfo)CultureInfo.InvariantCulture.DateTimeFormat.Clone();
            format.FirstDayOfWeek = day;
            Common.dateFormat = format;
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("fr-FR")]
        public void DayOneStandsInTheColumnOfItsWeekday(string culture)
        {
            Common.dateFormat = new CultureInfo(culture).DateTimeFormat;
            // For example, with day 1 on a Wednesday (3) and weeks starting on Monday (1), the
            // column is (3 − 1 + 7) % 7 = 2; the added 7 keeps the result at 0 or above when the
            // week starts later in the numbering, as with a Sunday under a Monday start, which
            // gives 6.
            int column = ((int)first.DayOfWeek - (int)Common.dateFormat.FirstDayOfWeek + 7) % 7;
            var dayOne = Cells().First(c => c.Item3.Text == "1" && !Grey(c.Item3));
            Assert.Equal(0, dayOne.Item1);
            Assert.Equal(column, dayOne.Item2);
            // The previous month fills exactly the cells before day 1 in the top row.
            Assert.Equal(column, Cells().Count(c => c.Item1 == 0 && Grey(c.Item3)));
        }

        [Fact]
        public void AMonthStartingOnTheWeeksFirstDayShowsNoDayOfThePreviousMonth()
        {
            WeekStartsOn(first.DayOfWeek);
            var cells = Cells();
            Assert.Equal("1", cells.Single(c => c.Item1 == 0 && c.Item2 == 0).Item3.Text);
            Assert.DoesNotContain(cells, c => c.Item1 == 0 && Grey(c.Item3));
        }

        [Fact]
        public void EventsOfThisThePreviousAndTheNextMonthAreUnderlined()
        {
            // Day 1 in the last column: the previous month fills the first six cells.
            WeekStartsOn((DayOfWeek)(((int)first.DayOfWeek + 1) % 7));
            DateTime lastOfPrevious = first.AddDays(-1);
            DateTime firstOfNext = first.AddMonths(1);
            var cells = Cells(first.AddDays(14).ToString("yyyy/MM/dd"), lastOfPrevious.ToString("yyyy/MM/dd"), firstOfNext.ToString("yyyy/MM/dd"));

            var underlined = cells.Where(c => c.Item3.TextDecorations != null).ToList();
            Assert.Contains(underlined, c => c.Item3.Text == "15" && !Grey(c.Item3));
            Assert.Contains(underlined, c => c.Item3.Text == lastOfPrevious.Day.ToString() && c.Item1 == 0 && Grey(c.Item3));
            // With day 1 in the last column, the check is made only when the month runs past the
            // fifth row; a 30-day month gives 36 > 35.
            if (6 + DateTime.DaysInMonth(first.Year, first.Month) > 35)
            {
                Assert.Contains(underlined, c => c.Item3.Text == "1" && c.Item1 > 0 && Grey(c.Item3));
            }
            // Each event underlines a single cell; the three day numbers differ, so a doubled cell
            // would show as a repeated text.
            Assert.Equal(underlined.Count, underlined.Select(c => c.Item3.Text).Distinct().Count());
        }

        [Fact]
        public void OnlyTodaysCellIsMarked()
        {
            // Only today's cell is expected to carry a background.
            var marked = Cells().Where(c => c.Item4.Background != null).ToList();
            Assert.Single(marked);
            Assert.Equal(DateTime.Today.Day.ToString(), marked[0].Item3.Text);
            Assert.False(Grey(marked[0].Item3));
        }

        [Fact]
        public void UnderJapaneseHolidaysAndSundaysAreOrangeAndSaturdaysTeal()
        {
            Common.culture = new CultureInfo("ja-JP");
            Common.dateFormat = Common.culture.DateTimeFormat;
            var holiday = new ClassHoliday();
            // Only this month's days other than today's are checked.
            foreach (var cell in Cells().Where(c => !Grey(c.Item3) && c.Item4.Background == null))
            {
                // A cell's text is its day number, so day n lies n − 1 days after the first.
                DateTime day = first.AddDays(int.Parse(cell.Item3.Text) - 1);
                string colour = ((SolidColorBrush)cell.Item3.Foreground).Color.ToString();
                // A non-empty name from strAnyHoliday marks a holiday.
                if (holiday.strAnyHoliday(day.Year, day.Month, day.Day) != "" || day.DayOfWeek == DayOfWeek.Sunday)
                {
                    Assert.Equal(Colors.Orange.ToString(), colour);
                }
                else if (day.DayOfWeek == DayOfWeek.Saturday)
                {
                    Assert.Equal("#FF00ABA9", colour);
                }
                else
                {
                    Assert.Equal(Colors.White.ToString(), colour);
                }
            }
        }
    }
}
