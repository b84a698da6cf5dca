/*
 * Draws the current month as a 173-pixel square calendar, saves it as an image in isolated storage
 * and points the app's live tiles at it. CreateCanvas lays out a title, a weekday header and a
 * six-by-seven day grid. It greys out spill-over days from the neighbouring months, colours
 * weekends, underlines every day that matches an item's DoneDate and fills today's cell with the
 * accent colour. TileStore renders that canvas into a bitmap and writes it to the shared tile
 * folder. TileBackground then updates each active tile to use the written file, so TileStore has
 * to run first for a tile to show a fresh image. Culture, date format and brushes are static
 * fields read once at class initialisation and shared by all drawing.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using System.IO;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Collections.Generic;
using mydaysScheduledTaskAgent.Resources;
using System.Windows.Shapes;

namespace mydaysScheduledTaskAgent
{
    public static class Common
    {
        #region calImage size define
        /// <summary>
        /// Size of the square canvas; TileStore saves at CALIMAGE_SIZE, which holds the same
        /// number, so the whole canvas is captured.
        /// </summary>
        private const int canvasHeightAndWidth = 173;
        /// <summary>
        /// Grid cell size: seven columns of 24 use 168 of the 173 pixels, and six rows of 20 below
        /// the 45-pixel header end at 165.
        /// </summary>
        private const int blockWidth = 24;
        private const int blockHeight = 20;
        private const int blockFontSize = 18;

        #endregion

        #region CalImage define

        /// <summary>
        /// Captured once when the class initialises, so a culture change while the process lives is
        /// not picked up; FirstDayOfWeek, month names and shortest day names for drawing all come
        /// from here.
        /// </summary>
        public static DateTimeFormatInfo dateFormat = DateTimeFormatInfo.CurrentInfo;

        public static CultureInfo culture = CultureInfo.CurrentCulture;

        public static ClassHoliday Holiday = new ClassHoliday();

        /// <summary>
        /// Read from the application's resources; the `as` cast yields null if that resource is not
        /// a Brush.
        /// </summary>
        public static Brush brushAccentColor = Application.Current.Resources["PhoneAccentBrush"] as Brush;
        /// <summary>
        /// Brush used for Saturdays in both the weekday header and the day grid.
        /// </summary>
        public static Brush colorSa = GetColorFromHexa("#FF00ABA9");


        /// <summary>
        /// Shared\ShellContent is the isolated-storage folder live tiles can read images from;
        /// TileBackground's URI spells out this same path.
        /// </summary>
        public const string CALIMAGE_DIRECTORY = @"\Shared\ShellContent\Tile";

        public const string CALIMAGE_NAME = "TileBackground.png";

        public const int CALIMAGE_SIZE = 173;

        public const int CALIMAGE_ORIENTATION = 0; //portrait

        public const int CALIMAGE_QUALITY = 100;

        public const double LineWidth = 0.5;


        /// <summary>
        /// Builds the calendar for today's month, with the items' DoneDate strings deciding which
        /// days are underlined. The returned canvas is not in a visual tree, so callers render it
        /// themselves, as TileStore does.
        /// </summary>
        public static Canvas CreateCanvas(List<ItemData> agentTotleItemList)
        {
            Canvas canvas = new Canvas();
            canvas.Height = canvasHeightAndWidth;
            canvas.Width = canvasHeightAndWidth;


            #region VisiualElement define
            int nowMonth = DateTime.Today.Month;
            int nowYear = DateTime.Today.Year;
            int firstDayWeek = (int)Common.dateFormat.FirstDayOfWeek;
            int firstDayIndex = 0;

            TextBlock textBlockTitle = new TextBlock { Width = blockWidth, Height = blockHeight, TextAlignment = TextAlignment.Left, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Foreground = Application.Current.Resources["PhoneForegroundBrush"] as Brush, FontSize = blockFontSize };
            TextBlock textBlockWeek;
            // Month-first patterns get an abbreviated month name and the year; other cultures get
            // year and month numbers joined by the two resource suffixes. A month name shorter
            // than three characters would make Substring throw.
            if (Common.dateFormat.YearMonthPattern.StartsWith("M"))
            {
                string monthString = Common.dateFormat.MonthNames[DateTime.Today.Month - 1];
                string shortMonthString = monthString.Substring(0, 3);
                textBlockTitle.Text = shortMonthString + " " + nowYear;
            }
            else
            {
                textBlockTitle.Text = nowYear + AppResources.StyleYearStr + nowMonth + AppResources.StyleMonthStr;
            }
            Canvas.SetLeft(textBlockTitle, 45);
            Canvas.SetTop(textBlockTitle, 5);
            canvas.Children.Add(textBlockTitle);
            // Each pass draws one weekday heading and also adds the accent frame lines and the
            // gray divider.
            for (int i = 0; i < 7; i++)
            {
                Line line = new Line();
                Line lineLeft = new Line();
                Line lineBottom = new Line();
                Line lineTop = new Line();
                Line lineRight = new Line();
                line.X1 = 0;
                line.X2 = canvasHeightAndWidth;
                // Gray divider under the weekday header, at the top edge of the day grid.
                line.Y1 = 45;
                line.Y2 = 45;
                line.Stroke = new SolidColorBrush(Colors.Gray);
                line.StrokeThickness = 0.2;

                lineBottom.X1 = 0;
                lineBottom.X2 = canvasHeightAndWidth;
                lineBottom.Y1 = canvasHeightAndWidth;
                lineBottom.Y2 = canvasHeightAndWidth;
                lineBottom.Stroke = brushAccentColor;
                lineBottom.StrokeThickness = Common.LineWidth;

                lineLeft.X1 = 0;
                lineLeft.X2 = 0;
                lineLeft.Y1 = canvasHeightAndWidth;
                lineLeft.Y2 = 0;
                lineLeft.Stroke = brushAccentColor;
                lineLeft.StrokeThickness = Common.LineWidth;

                lineTop.X1 = 0;
                lineTop.X2 = canvasHeightAndWidth;
                lineTop.Y1 = 0;
                lineTop.Y2 = 0;
                lineTop.Stroke = brushAccentColor;
                lineTop.StrokeThickness = Common.LineWidth;

                lineRight.X1 = canvasHeightAndWidth;
                lineRight.X2 = canvasHeightAndWidth;
                lineRight.Y1 = canvasHeightAndWidth;
                lineRight.Y2 = 0;
                lineRight.Stroke = brushAccentColor;
                lineRight.StrokeThickness = Common.LineWidth;


                textBlockWeek = new TextBlock { Width = blockWidth, Height = blockHeight, TextAlignment = TextAlignment.Left, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Foreground = Application.Current.Resources["PhoneForegroundBrush"] as Brush, FontSize = blockFontSize };
                // Maps the column to a DayOfWeek number counted from the culture's first day: with
                // Monday first (1), column 6 gives (6 + 1) % 7 = 0, Sunday.
                firstDayIndex = (i + firstDayWeek) % 7;
                textBlockWeek.Text = Common.dateFormat.ShortestDayNames[firstDayIndex];
                // Today's weekday takes precedence over the Saturday and Sunday colours.
                if (firstDayIndex == (int)DateTime.Today.DayOfWeek)
                {
                    textBlockWeek.Foreground = Common.brushAccentColor;
                }
                else if (firstDayIndex == 6)
                {
                    textBlockWeek.Foreground = Common.colorSa;
                }
                else if (firstDayIndex == 0)
                {
                    textBlockWeek.Foreground = new SolidColorBrush(Colors.Orange);
                }
                Canvas.SetLeft(textBlockWeek, (i * Common.blockWidth) + 2);
                Canvas.SetTop(textBlockWeek, 25);

                canvas.Children.Add(textBlockWeek);

                canvas.Children.Add(lineLeft);
                canvas.Children.Add(lineRight);
                canvas.Children.Add(lineTop);
                canvas.Children.Add(lineBottom);
                canvas.Children.Add(line);
            }



            #endregion

            #region CalImage size define


            // From here on firstDayIndex holds the weekday of the first of the month rather than a
            // header index.
            DateTime nowDate = new DateTime(nowYear, nowMonth, 1);
            firstDayIndex = (int)nowDate.DayOfWeek;
            DateTime nextBeginTime = nowDate.AddMonths(1);
            // Days in the month, taken as the gap to the first of next month, e.g. 29 for February
            // 2024.
            double totalDays = Math.Floor(nextBeginTime.Subtract(nowDate).TotalDays);
            int dayIndex = 0;
            bool isNowMonth = true;
            int firstMonthIndex = 0;
            int nextMonthIndex = 0;
            int rowCount = 6, columnCount = 7, rowMax = 0, dayCount = 0;
            int calendarRow = 0;
            int calendarColumn = 0;
            int monthOffset;

            // Three arrays with one slot per item; a slot holds the item's day number only if its
            // DoneDate falls in this, the previous or the next month, and every other slot stays
            // null and never equals a cell's text.
            string[] arrayDayDone = new string[agentTotleItemList.Count], arrayDayDoneFrontMonth = new string[agentTotleItemList.Count], arrayDayDoneNextMonth = new string[agentTotleItemList.Count];

            #region Something check
            for (int task = 0; task < agentTotleItemList.Count; task++)
            {
                // DoneDate is read by position: year in characters 0-3, month in 5-6 and day in
                // 8-9, so a shorter or differently laid out string throws here or in int.Parse.
                string readDate = agentTotleItemList[task].DoneDate;
                // The month is compared together with its year, so a date from another year is not
                // marked.
                String getMonth = readDate.Substring(5, 2);
                // A leading zero is dropped so the day string equals the cell text, e.g. "07"
                // becomes "7".
                if (getMonth.StartsWith("0"))
                {
                    getMonth = readDate.Substring(6, 1);
                }
                String getDay = readDate.Substring(8, 2);
                if (getDay.StartsWith("0"))
                {
                    getDay = readDate.Substring(9, 1);
                }
                if (nowDate.Month.CompareTo(int.Parse(getMonth)) == 0 && nowDate.Year.ToString() == readDate.Substring(0, 4))
                {
                    arrayDayDone[task] = getDay;
                }
                else
                {
                    // January's previous month wraps to 12, and the year is taken from a month
                    // earlier so December of last year still matches.
                    int frontMonth = nowDate.Month - 1;
                    if (frontMonth == 0)
                    {
                        frontMonth = 12;
                    }
                    if (frontMonth.CompareTo(int.Parse(getMonth)) == 0 && nowDate.AddMonths(-1).Year.ToString() == readDate.Substring(0, 4))
                    {
                        arrayDayDoneFrontMonth[task] = getDay;
                    }
                    else
                    {
                        // December's next month wraps to 1, with the year of the following month,
                        // in the same way.
                        int nextMonth = nowDate.Month + 1;
                        if (nextMonth == 13)
                        {
                            nextMonth = 1;
                        }
                        if (nextMonth.CompareTo(int.Parse(getMonth)) == 0 && nowDate.AddMonths(1).Year.ToString() == readDate.Substring(0, 4))
                        {
                            arrayDayDoneNextMonth[task] = getDay;
                        }

                    }
                }
            }
            #endregion

            // Number of leading cells in row 0 that belong to the previous month. Example: the 1st
            // on Wednesday (3) with Sunday first (0) gives 3; the 1st on Sunday (0) with Monday
            // first (1) gives 7 + 0 - 1 = 6.
            if (firstDayIndex < firstDayWeek)
            {
                monthOffset = 7 + firstDayIndex - firstDayWeek;
            }
            else
            {
                monthOffset = firstDayIndex - firstDayWeek;
            }

            Line emptyLine = new Line();

            // Six rows of seven cells hold any month, since at most 6 leading cells plus 31 days
            // is 37. Each cell is a small canvas around one TextBlock so today's cell can get a
            // background.
            for (calendarRow = 0; calendarRow < rowCount; calendarRow++)
            {
                for (calendarColumn = 0; calendarColumn < columnCount; calendarColumn++)
                {
                    Canvas voidCanvas = new Canvas();
                    TextBlock tbx = new TextBlock { Width = blockWidth - 5, Height = blockHeight - 1, TextAlignment = TextAlignment.Left, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Foreground = Application.Current.Resources["PhoneForegroundBrush"] as Brush, FontSize = blockFontSize };
                    if (calendarRow == 0 && calendarColumn < monthOffset)
                    {
                        int lastMonth = DateTime.Today.Month - 1;
                        int lastYear = 0;
                        if (lastMonth == 0)
                        {
                            lastMonth = 12;
                            lastYear = DateTime.Today.Year - 1;
                        }
                        else
                        {
                            lastYear = DateTime.Today.Year;
                        }
                        DateTime lastDate = new DateTime(lastYear, lastMonth, 1);
                        DateTime lastNextDate = lastDate.AddMonths(1);
                        double lastMonthDays = Math.Floor(lastNextDate.Subtract(lastDate).TotalDays);
                        if (monthOffset != 0)
                        {
                            // Counts back from the end of the previous month: with 31 days and an
                            // offset of 3, columns 0, 1 and 2 show 29, 30 and 31.
                            firstMonthIndex = (int)lastMonthDays + calendarColumn - monthOffset + 1;
                            tbx.Text = firstMonthIndex.ToString();
                            tbx.Foreground = new SolidColorBrush(Colors.Gray);

                            for (int i = 0; i < arrayDayDoneFrontMonth.Length; i++)
                            {
                                if (tbx.Text.Equals(arrayDayDoneFrontMonth[i]))
                                {
                                    tbx.TextDecorations = TextDecorations.Underline;
                                    break;
                                }
                            }
                        }

                        isNowMonth = false;

                    }
                    else if (dayIndex < totalDays)
                    {
                        tbx.Visibility = Visibility.Visible;
                        isNowMonth = true;
                    }
                    else
                    {
                        // Days past the end of this month are numbered 1, 2, and so on via rowMax.
                        // A column-0 cell here means the whole row would be next month, so the
                        // inner loop stops and that row and every later row stay empty.
                        dayCount = dayCount + 1;
                        if (calendarColumn == 0)
                        {
                            break;
                        }
                        rowMax = rowMax + 1;
                        nextMonthIndex = rowMax;
                        tbx.Text = nextMonthIndex.ToString();
                        tbx.Foreground = new SolidColorBrush(Colors.Gray);

                        for (int i = 0; i < arrayDayDoneNextMonth.Length; i++)
                        {
                            if (tbx.Text.Equals(arrayDayDoneNextMonth[i]))
                            {
                                tbx.TextDecorations = TextDecorations.Underline;
                                break;
                            }
                        }

                        isNowMonth = false;
                    }
                    // TextBlocks are visible by default, so every cell not skipped above reaches
                    // this check, and isNowMonth, set in each branch above, picks the
                    // current-month styling.
                    if (tbx.Visibility == Visibility.Visible)
                    {
                        if (isNowMonth)
                        {
                            // dayIndex counts days already placed, so it is incremented before use
                            // and gives 1 for the first current-month cell.
                            dayIndex = dayIndex + 1;
                            tbx.Text = dayIndex.ToString();
                            tbx.VerticalAlignment = VerticalAlignment.Center;
                            tbx.HorizontalAlignment = HorizontalAlignment.Center;

                            firstDayIndex = (calendarColumn + firstDayWeek) % 7;
                            // In the ja-JP culture a non-empty result from strAnyHoliday colours
                            // the day orange, ahead of the Saturday and Sunday colours.
                            if (Common.culture.Name.Equals("ja-JP") && !Holiday.strAnyHoliday(nowYear, nowMonth, dayIndex).Equals(""))
                            {
                                tbx.Foreground = new SolidColorBrush(Colors.Orange);
                            }
                            else if (firstDayIndex == 6)
                            {
                                tbx.Foreground = colorSa;
                            }
                            else if (firstDayIndex == 0)
                            {
                                tbx.Foreground = new SolidColorBrush(Colors.Orange);
                            }

                            for (int i = 0; i < arrayDayDone.Length; i++)
                            {
                                if (tbx.Text.Equals(arrayDayDone[i]))
                                {
                                    tbx.TextDecorations = TextDecorations.Underline;
                                    break;
                                }
                            }
                            
                            // Only current-month cells reach here and the canvas always shows
                            // today's month, so a match with today's day number marks today.
                            string textString = tbx.Text;
                            if (textString.Equals(DateTime.Today.Day.ToString()))
                            {
                                voidCanvas.Height = blockHeight - 0.6;
                                voidCanvas.Width = blockWidth - 3;
                                voidCanvas.Background = Common.brushAccentColor;
                                tbx.Foreground = new SolidColorBrush(Colors.White);
                            }

                        }

                    }
                    voidCanvas.Children.Add(tbx);
                    // Cells start 4 pixels in and below the 45-pixel header, spaced 24 across and
                    // 20 down.
                    Canvas.SetLeft(voidCanvas, calendarColumn * Common.blockWidth + 4);

                    Canvas.SetTop(voidCanvas, calendarRow * Common.blockHeight + 45);
                    canvas.Children.Add(voidCanvas);

                    canvas.Background = Application.Current.Resources["PhoneBackgroundBrush"] as Brush;
                }

            }



            canvas.Children.Add(emptyLine);
           
            #endregion

            return canvas;
        }

        /// <summary>
        /// Renders the calendar for the given items and writes it to the tile image file; a null
        /// list returns before anything is drawn or written.
        /// </summary>
        public static void TileStore(List<ItemData> list)
        {
            if (list == null)
            {
                return;
            }
            Canvas canvas = CreateCanvas(list);

            // Rendering the element with a null transform captures the canvas at its own 173-pixel
            // size.
            WriteableBitmap wb = new WriteableBitmap(canvas, null);
            using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!appStorage.DirectoryExists(CALIMAGE_DIRECTORY))
                    appStorage.CreateDirectory(CALIMAGE_DIRECTORY);
                // FileMode.Create overwrites any earlier image, so each call replaces the tile
                // picture.
                using (IsolatedStorageFileStream stream = appStorage.OpenFile(CALIMAGE_DIRECTORY + @"\" + CALIMAGE_NAME, FileMode.Create))
                {
                    // The bitmap is encoded as JPEG at full quality into the file named by
                    // CALIMAGE_NAME.
                    wb.SaveJpeg(stream, CALIMAGE_SIZE, CALIMAGE_SIZE, CALIMAGE_ORIENTATION, CALIMAGE_QUALITY);
                }
            }
        }


        /// <summary>
        /// Points every active tile, including the app's primary tile, at the stored image and
        /// blanks its title so the text does not cover the calendar.
        /// </summary>
        public static void TileBackground()
        {

            StandardTileData data = new StandardTileData();


            // This path has to stay in step with CALIMAGE_DIRECTORY and CALIMAGE_NAME; the
            // isostore URI uses forward slashes.
            data.BackgroundImage = new Uri("isostore:/Shared/ShellContent/Tile/TileBackground.png", UriKind.Absolute);

            // The same data object is reused for each tile.
            foreach (ShellTile oldTile in ShellTile.ActiveTiles)
            {
                data.Title = "";
                oldTile.Update(data);
            }



        }



        /// <summary>
        /// Parses a "#AARRGGBB" string: characters 1-2, 3-4, 5-6 and 7-8 are hex bytes for alpha,
        /// red, green and blue, so "#80FF0000" gives half-transparent red. A shorter string makes
        /// Substring throw, and non-hex digits make Convert.ToByte throw.
        /// </summary>
        public static SolidColorBrush GetColorFromHexa(string hexaColor)
        {
            return new SolidColorBrush(Color.FromArgb(

                Convert.ToByte(hexaColor.Substring(1, 2), 16), 

                Convert.ToByte(hexaColor.Substring(3, 2), 16), 

                Convert.ToByte(hexaColor.Substring(5, 2), 16), 

                Convert.ToByte(hexaColor.Substring(7, 2), 16)));

        }
        #endregion
    }
}
