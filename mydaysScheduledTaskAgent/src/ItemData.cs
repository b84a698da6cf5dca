/*
 * Holds one tracked item: its text, category, tile order and dates, with DoneDate being the date
 * CreateCanvas reads to underline calendar days. Setters of displayed properties raise
 * PropertyChanged so a data-bound view refreshes, and the derived DaysCount and IsPinEnable are
 * announced whenever the fields they read change.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace mydaysScheduledTaskAgent
{
    public class ItemData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first so that a subscriber removed between the null
        /// check and the call cannot leave a null delegate to invoke.
        /// </summary>
        void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string key;
        /// <summary>
        /// "1" makes DaysCount include the start day itself; any other value, including this
        /// default "0", does not.
        /// </summary>
        private string startFrom = "0";
        private string content;
        private string doneDate;
        private string makeDate;
        private string updateDate;
        private int tileOrder;
        private string category;
        /// <summary>
        /// Collapsed by default, so a new item reports IsPinEnable as true.
        /// </summary>
        private System.Windows.Visibility pinVisibility = System.Windows.Visibility.Collapsed;

        public ItemData()
        {
        }

        public ItemData(string ikey)
        {
            key = ikey;
        }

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
        /// Only DaysCount is announced, since that is the value derived from StartFrom.
        /// </summary>
        public string StartFrom
        {
            get { return startFrom; }
            set
            {
                if (value != startFrom)
                {
                    startFrom = value;
                    NotifyPropertyChanged("DaysCount");
                }

            }
        }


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
        /// Whole days between DoneDate and today, ignoring direction; today is round-tripped
        /// through its short date string to drop the time of day. Example: a DoneDate three days
        /// ago gives 3, or 4 when StartFrom is "1". A null or unparsable DoneDate makes
        /// DateTime.Parse throw.
        /// </summary>
        public string DaysCount
        {
            get
            {
                String days = "";
                TimeSpan time = DateTime.Parse(DoneDate) - DateTime.Parse(DateTime.Now.ToShortDateString());
                if (StartFrom == "1")
                {
                    days = (Math.Abs(time.Days) + 1).ToString();
                }
                else
                {
                    days = Math.Abs(time.Days).ToString();
                }

                return days;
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

        /// <summary>
        /// IsPinEnable is derived from this field, so both names are announced on a change.
        /// </summary>
        public System.Windows.Visibility PinVisibility
        {
            get { return pinVisibility; }
            set
            {
                if (value != pinVisibility)
                {
                    pinVisibility = value;
                    NotifyPropertyChanged("IsPinEnable");
                    NotifyPropertyChanged("PinVisibility");
                }
            }
        }

        /// <summary>
        /// True unless the pin is Visible, so the default Collapsed gives true.
        /// </summary>
        public bool IsPinEnable
        {
            get
            {
                if (pinVisibility == System.Windows.Visibility.Visible)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public string Category
        {
            get { return category; }
            set
            {
                category = value;
            }
        }



    }
}
