/*
 * Models one dated entry for data binding: stored values are strings plus a few flags, while
 * DaysCount, YMWDCount, ItemDateColor and ItemCategoryColor are computed on every read from
 * DoneDate, StartFrom, Category and today's date. Only Content, StartFrom, DoneDate and
 * PinVisibility raise PropertyChanged, and StartFrom, DoneDate and PinVisibility also announce the
 * computed properties that depend on them, so bound views refresh those. GetDateSpan turns the
 * distance between DoneDate and today into localized years, months, weeks and days text, and
 * ItemCategoryColor looks the category code up in CategoryList.
 */
using mydays.Resources;
using System;
using System.ComponentModel;
using System.Windows;

namespace mydays
{
    public class ItemData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is attached; with
        /// none attached it does nothing.
        /// </summary>
        void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private string key;
        private string content;
        /// <summary>
        /// StartFrom "1" counts the done date itself as a day, adding one to DaysCount and to the
        /// span behind YMWDCount; any other value, including this default "0", does not.
        /// </summary>
        private string startFrom = "0";
        private string doneDate;
        private string makeDate;
        private string updateDate;
        private int tileOrder;
        /// <summary>
        /// Starts Collapsed, so IsPinEnable is true for a new item.
        /// </summary>
        private Visibility pinVisibility = Visibility.Collapsed;
        private string category;

        public ItemData()
        {
        }

        public ItemData(string ikey)
        {
            key = ikey;
        }

        /// <summary>
        /// Key, MakeDate, UpdateDate, TileOrder and Category set their fields without raising
        /// PropertyChanged, so bindings to them, or to ItemCategoryColor, do not refresh when they
        /// change.
        /// </summary>
        public string Key
        {
            get { return key; }
            set
            {
                key = value;
            }
        }
        public string Content
        {
            get { return content; }
            set
            {
                if (value != content)
                {
                    content = value;
                    NotifyPropertyChanged("Content");
                }
            }
        }
        /// <summary>
        /// StartFrom itself is not announced; only the two counts derived from it are, because they
        /// read it on every get.
        /// </summary>
        public string StartFrom
        {
            get
            {
                return startFrom;
            }
            set
            {
                if (value != startFrom)
                {
                    startFrom = value;
                    NotifyPropertyChanged("DaysCount");
                    NotifyPropertyChanged("YMWDCount");
                }
            }
        }
        /// <summary>
        /// DoneDate must parse with DateTime.Parse in the current culture before DaysCount,
        /// YMWDCount or ItemDateColor is read, or those getters throw.
        /// </summary>
        public string DoneDate
        {
            get { return doneDate; }
            set
            {
                if (value != doneDate)
                {
                    doneDate = value;
                    NotifyPropertyChanged("DoneDate");
                    NotifyPropertyChanged("DaysCount");
                    NotifyPropertyChanged("YMWDCount");
                }
            }
        }
        public string MakeDate
        {
            get { return makeDate; }
            set
            {
                makeDate = value;
            }
        }
        public string UpdateDate
        {
            get { return updateDate; }
            set
            {
                updateDate = value;
            }
        }
        /// <summary>
        /// Today is the short date string parsed back, which drops the time of day so both sides
        /// are at midnight. The sign is dropped: DoneDate ten days ahead or ten days past both give
        /// "10", and "11" when StartFrom is "1"; ItemDateColor tells the two apart.
        /// </summary>
        public string DaysCount
        {
            get
            {
                string daysCount = "";
                TimeSpan ts = DateTime.Parse(DoneDate) - DateTime.Parse(DateTime.Now.ToShortDateString());
                if (StartFrom == "1")
                {
                    daysCount = (Math.Abs(ts.Days) + 1).ToString();
                }
                else
                {
                    daysCount = Math.Abs(ts.Days).ToString();
                }

                return daysCount;
            }
        }
        public string YMWDCount
        {
            get
            {
                return GetDateSpan();
            }
        }
        public int TileOrder
        {
            get { return tileOrder; }
            set
            {
                tileOrder = value;
            }
        }
        public Visibility PinVisibility
        {
            get
            {
                return pinVisibility;
            }
            set
            {
                if (value != pinVisibility)
                {
                    pinVisibility = value;
                    // IsPinEnable is derived from this field, so it is announced as well.
                    NotifyPropertyChanged("IsPinEnable");
                    NotifyPropertyChanged("PinVisibility");
                }
            }
        }
        public bool IsPinEnable
        {
            get
            {
                if (pinVisibility == Visibility.Visible)
                {
                    return false;
                }
                return true;
            }
        }
        public string Category
        {
            get
            {
                return category;
            }
            set
            {
                category = value;
            }
        }
        /// <summary>
        /// Walks the categories for the one whose Code equals Category, calling GetCategoryList
        /// again for the count and for each access, which builds a new list each time. A Category
        /// that matches no code, or is null, falls back to the theme's PhoneAccentBrush.
        /// </summary>
        public System.Windows.Media.Brush ItemCategoryColor
        {
            get
            {
                for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
                {
                    if (CategoryList.GetCategoryList()[i].Code == this.Category)
                    {
                        return CategoryList.GetCategoryList()[i].Color;
                    }
                }

                return Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.Brush;
            }
        }

        /// <summary>
        /// Returns a color name: "Orange" when DoneDate is today or in the past, "Green" when it
        /// lies ahead.
        /// </summary>
        public string ItemDateColor
        {
            get
            {
                if (DateTime.Parse(this.DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
                {
                    return "Orange";
                }
                else
                {
                    return "Green";
                }
            }
        }
        /// <summary>
        /// Puts the earlier of DoneDate and today into d1 and the later into d2, so d1 never falls
        /// after d2, then with StartFrom "1" moves d2 one day later. The year, month and day
        /// differences are then corrected by borrowing a year or a month where needed, using
        /// monthOfDay for the length of the month before M2, plus one day when that month is a
        /// leap-year February.
        /// </summary>
        private string GetDateSpan()
        {
            DateTime d1, d2;

            if (DateTime.Parse(DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
            {
                d1 = DateTime.Parse(DoneDate);
                d2 = DateTime.Parse(DateTime.Now.ToShortDateString());
            }
            else
            {
                d1 = DateTime.Parse(DateTime.Now.ToShortDateString());
                d2 = DateTime.Parse(DoneDate);
            }

            if (StartFrom == "1")
            {
                d2 = d2.AddDays(1);
            }
            int Y1 = d1.Year;
            int M1 = d1.Month;
            int D1 = d1.Day;

            int Y2 = d2.Year;
            int M2 = d2.Month;
            int D2 = d2.Day;

            int Y1_Y2 = Y1 - Y2;
            int M1_M2 = M1 - M2;
            int D1_D2 = D1 - D2;

            // Month lengths for a common year, indexed by month minus one; the leap day is added
            // separately with the Gregorian rule applied to Y2.
            int[] monthOfDay = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

            if (Y1_Y2 > 0)
            {
                if (D1_D2 > 0 && M1_M2 >= 0)
                {
                    Y1_Y2 = Math.Abs(Y1_Y2);
                    M1_M2 = Math.Abs(M1_M2);
                    D1_D2 = Math.Abs(D1_D2);
                }
                else if (D1_D2 >= 0 && M1_M2 < 0)
                {
                    Y1_Y2 = Math.Abs(Y1_Y2 - 1);
                    D1_D2 = Math.Abs(D1_D2);
                    M1_M2 = Math.Abs(M1_M2 + 12);
                }
                else if (D1_D2 < 0 && M1_M2 <= 0)
                {
                    int tempDay = 0;

                    if (M1 - 2 < 0)
                    {
                        tempDay = monthOfDay[M1 - 2 + 12];
                    }
                    else
                    {
                        tempDay = monthOfDay[M1 - 2];
                    }

                    D1_D2 = tempDay + D1_D2;

                    M1_M2 = Math.Abs(M1_M2 + 12) - 1;
                    if (M2 - 1 == 2)
                    {
                        if ((Y2 % 400 == 0) || (Y2 % 100 != 0 && Y2 % 4 == 0)) D1_D2++;
                    }
                    Y1_Y2 = Math.Abs(Y1_Y2 - 1);
                }
                else if (D1_D2 < 0 && M1_M2 > 0)
                {
                    if (M2 == 1) M2++;
                    int tempDay = monthOfDay[M2 - 2];
                    D1_D2 = tempDay + D1_D2;
                    if (M2 - 1 == 2)
                    {
                        if ((Y2 % 400 == 0) || (Y2 % 100 != 0 && Y2 % 4 == 0)) D1_D2++;
                    }

                    M1_M2 = Math.Abs(M1_M2) - 1;
                    Y1_Y2 = Math.Abs(Y1_Y2);
                }
            }
            else if (Y1_Y2 < 0)
            {
                // Different years, with d1's month and day not after d2's: the plain differences
                // are already right, e.g. 5 March 2020 to 10 May 2023 gives 3 years, 2 months, 5
                // days.
                if (D1_D2 <= 0 && M1_M2 <= 0)
                {
                    Y1_Y2 = Math.Abs(Y1_Y2);
                    M1_M2 = Math.Abs(M1_M2);
                    D1_D2 = Math.Abs(D1_D2);
                }
                else if (D1_D2 <= 0 && M1_M2 > 0)
                {
                    // d1's month falls later in the year, so one year is borrowed as twelve
                    // months: 5 November 2020 to 10 February 2023 turns Y -3 into 2, M 9 into 3,
                    // and D stays 5.
                    Y1_Y2 = Math.Abs(Y1_Y2 + 1);
                    D1_D2 = Math.Abs(D1_D2);
                    M1_M2 = Math.Abs(M1_M2 + (-12));
                }
                else if (D1_D2 > 0 && M1_M2 >= 0)
                {

                    // Both day and month borrow: the day becomes the days left after D1 in the
                    // month before M2 (December for a January M2) plus D2. For example, 20
                    // December 2020 to 10 March 2023 gives 28 - 10 = 18 days, |9 - 12| - 1 = 2
                    // months and 2 years.
                    int tempDay = 0;

                    if (M2 - 2 < 0)
                    {
                        tempDay = monthOfDay[M2 - 2 + 12];
                    }
                    else
                    {
                        tempDay = monthOfDay[M2 - 2];
                    }

                    D1_D2 = tempDay + -D1_D2;

                    M1_M2 = Math.Abs(M1_M2 + (-12)) - 1;

                    if (M2 - 1 == 2)
                    {
                        if ((Y2 % 400 == 0) || (Y2 % 100 != 0 && Y2 % 4 == 0)) D1_D2++;
                    }
                    // A start day past the end of the month before M2 counts from that month's last
                    // day: 31 January to 1 March is one month and one day.
                    D1_D2 = Math.Max(D1_D2, D2);
                    Y1_Y2 = Math.Abs(Y1_Y2 + 1);
                }
                else if (D1_D2 > 0 && M1_M2 < 0)
                {
                    // Borrows a month only; M2 is at least 2 here because M1 is smaller, so the
                    // index stays in range.
                    int tempDay = monthOfDay[M2 - 2];
                    D1_D2 = tempDay + -D1_D2;
                    if (M2 - 1 == 2)
                    {
                        if ((Y2 % 400 == 0) || (Y2 % 100 != 0 && Y2 % 4 == 0)) D1_D2++;
                    }
                    D1_D2 = Math.Max(D1_D2, D2);

                    M1_M2 = Math.Abs(M1_M2) - 1;
                    Y1_Y2 = Math.Abs(Y1_Y2);
                }
            }
            else if (Y1 - Y2 == 0)
            {
                // Same year, with d1's month earlier and its day not later: the absolute
                // differences are the result, e.g. 5 March to 20 June gives 3 months, 15 days.
                if ((D1_D2 >= 0 && M1_M2 > 0) || (D1_D2 <= 0 && M1_M2 < 0))
                {
                    M1_M2 = Math.Abs(M1_M2);
                    D1_D2 = Math.Abs(D1_D2);
                }
                else if (D1_D2 < 0 && M1_M2 > 0)
                {
                    int tempDay = monthOfDay[M2 - 2];
                    D1_D2 = tempDay + D1_D2;
                    if (M2 - 1 == 2)
                    {
                        if ((Y2 % 400 == 0) || (Y2 % 100 != 0 && Y2 % 4 == 0)) D1_D2++;
                    }
                    M1_M2 = Math.Abs(M1_M2) - 1;
                    Y1_Y2 = Math.Abs(Y1_Y2);
                }
                else if (D1_D2 >= 0 && M1_M2 < 0)
                {
                    // Same year, earlier month but later day: one month is borrowed from the month
                    // before M2, which exists because M2 exceeds M1.
                    int tempDay = monthOfDay[M2 - 2];
                    D1_D2 = tempDay + -D1_D2;
                    if (M2 - 1 == 2)
                    {
                        if ((Y2 % 400 == 0) || (Y2 % 100 != 0 && Y2 % 4 == 0)) D1_D2++;
                    }
                    D1_D2 = Math.Max(D1_D2, D2);
                    M1_M2 = Math.Abs(M1_M2) - 1;
                    Y1_Y2 = Math.Abs(Y1_Y2);
                }
                else if (D1_D2 == 0 && M1_M2 == 0)
                {
                    // Both dates are equal, which happens only when DoneDate is today and
                    // StartFrom is not "1".
                    return AppResources.ZeroDayStr;
                }
                else if (M1_M2 == 0)
                {
                    // Same month and year: only the day distance remains.
                    D1_D2 = Math.Abs(D1_D2);
                }
            }

            int wDay = 0;
            // Days beyond six become whole weeks plus a remainder, e.g. 18 days gives 2 weeks and
            // 4 days.
            if (D1_D2 > 6)
            {
                wDay = D1_D2 / 7;
                D1_D2 = D1_D2 % 7;
            }
            string s1 = Y1_Y2.ToString();
            string s2 = M1_M2.ToString();
            string s3 = wDay.ToString();
            string s4 = D1_D2.ToString();

            // Each non-zero part gets its localized unit, every part after years is prefixed with
            // ", ", and zero parts are left out entirely.
            if (Y1_Y2 == 0)
                s1 = "";
            else
                s1 = Y1_Y2 + AppResources.StyleYearStr;

            if (M1_M2 == 0)
                s2 = "";
            else
                s2 = ", " + M1_M2 + AppResources.StyleMonthStr;

            if (wDay == 0)
                s3 = "";
            else
                s3 = ", " + wDay + AppResources.StyleWeekStr;

            if (D1_D2 == 0)
                s4 = "";
            else
                s4 = ", " + D1_D2 + AppResources.StyleDaystr;


            string s = s1 + s2 + s3 + s4;
            // When years are zero the text would start with the separator, so its first character,
            // the comma, is removed.
            if (s.Substring(0, 1) == ",")
            {
                s = s.Substring(1, s.Length - 1);
            }

            return s;
        }
    }
}
