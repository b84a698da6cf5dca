using System;

namespace mydaysScheduledTaskAgent
{
    /// <summary>
    /// Names the Japanese national holidays. Exact for 2000 to 2099 (the equinox formula holds
    /// from 1980 to 2099); earlier years follow the main rules only.
    /// </summary>
    public class ClassHoliday
    {
        /// <summary>
        /// Returns the Japanese name of the national holiday on the given date, or "" when the
        /// date is not a holiday.
        /// </summary>
        public string strAnyHoliday(int year, int month, int day)
        {
            DateTime date = new DateTime(year, month, day);
            string name = BaseHoliday(date);
            if (name != "")
            {
                return name;
            }

            // 振替休日: from 1973-04-12 the day after a Sunday holiday; from 2007 the first
            // non-holiday day after it, so walk back over the run of holidays before this date.
            if (date >= new DateTime(1973, 4, 12))
            {
                DateTime prev = date.AddDays(-1);
                while (BaseHoliday(prev) != "")
                {
                    if (prev.DayOfWeek == DayOfWeek.Sunday)
                    {
                        return "振替休日";
                    }
                    if (year < 2007)
                    {
                        break;
                    }
                    prev = prev.AddDays(-1);
                }
            }

            // 国民の休日: a day other than Sunday squeezed between two holidays (from 1986).
            if (year >= 1986 && date.DayOfWeek != DayOfWeek.Sunday
                && BaseHoliday(date.AddDays(-1)) != "" && BaseHoliday(date.AddDays(1)) != "")
            {
                return "国民の休日";
            }

            return "";
        }

        /// <summary>
        /// Holidays fixed by date, weekday or equinox, without the substitute and citizens' days.
        /// </summary>
        private static string BaseHoliday(DateTime date)
        {
            int y = date.Year;
            int d = date.Day;
            // Which Monday of the month this is (1 for the first), or 0 on other weekdays.
            int monday = date.DayOfWeek == DayOfWeek.Monday ? (d + 6) / 7 : 0;

            if (y < 1949)
            {
                return "";
            }

            switch (date.Month)
            {
                case 1:
                    if (d == 1)
                    {
                        return "元日";
                    }
                    if (y >= 2000 ? monday == 2 : d == 15)
                    {
                        return "成人の日";
                    }
                    break;
                case 2:
                    if (d == 11 && y >= 1967)
                    {
                        return "建国記念の日";
                    }
                    if (d == 23 && y >= 2020)
                    {
                        return "天皇誕生日";
                    }
                    break;
                case 3:
                    if (d == EquinoxDay(y, 20.8431))
                    {
                        return "春分の日";
                    }
                    break;
                case 4:
                    if (d == 29)
                    {
                        return y >= 2007 ? "昭和の日" : y >= 1989 ? "みどりの日" : "天皇誕生日";
                    }
                    break;
                case 5:
                    if (y == 2019 && d == 1)
                    {
                        return "即位の日";
                    }
                    if (d == 3)
                    {
                        return "憲法記念日";
                    }
                    if (d == 4 && y >= 2007)
                    {
                        return "みどりの日";
                    }
                    if (d == 5)
                    {
                        return "こどもの日";
                    }
                    break;
                case 7:
                    // The 2020 and 2021 dates were moved around the Tokyo Olympics.
                    if (y == 2020 || y == 2021)
                    {
                        if (d == (y == 2020 ? 23 : 22))
                        {
                            return "海の日";
                        }
                        if (d == (y == 2020 ? 24 : 23))
                        {
                            return "スポーツの日";
                        }
                    }
                    else if (y >= 2003 ? monday == 3 : y >= 1996 && d == 20)
                    {
                        return "海の日";
                    }
                    break;
                case 8:
                    if (d == (y == 2020 ? 10 : y == 2021 ? 8 : 11) && y >= 2016)
                    {
                        return "山の日";
                    }
                    break;
                case 9:
                    if (y >= 2003 ? monday == 3 : y >= 1966 && d == 15)
                    {
                        return "敬老の日";
                    }
                    if (d == EquinoxDay(y, 23.2488))
                    {
                        return "秋分の日";
                    }
                    break;
                case 10:
                    if (y == 2019 && d == 22)
                    {
                        return "即位礼正殿の儀";
                    }
                    if (y >= 2000 ? monday == 2 && y != 2020 && y != 2021 : y >= 1966 && d == 10)
                    {
                        return y >= 2020 ? "スポーツの日" : "体育の日";
                    }
                    break;
                case 11:
                    if (d == 3)
                    {
                        return "文化の日";
                    }
                    if (d == 23)
                    {
                        return "勤労感謝の日";
                    }
                    break;
                case 12:
                    if (d == 23 && y >= 1989 && y <= 2018)
                    {
                        return "天皇誕生日";
                    }
                    break;
            }
            return "";
        }

        /// <summary>
        /// Day of the vernal (base 20.8431) or autumnal (base 23.2488) equinox; the formula is
        /// exact for 1980 to 2099.
        /// </summary>
        private static int EquinoxDay(int year, double baseDay)
        {
            int n = year - 1980;
            return (int)(baseDay + 0.242194 * n) - (int)Math.Floor(n / 4.0);
        }
    }
}
