namespace mydaysScheduledTaskAgent.Resources
{
    using System;

    /// <summary>
    ///   The agent's localized strings, with the app's values for the same names.
    /// </summary>
    public class AppResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal AppResources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("mydaysScheduledTaskAgent.Resources.AppResources", typeof(AppResources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        ///   Looks up a localized string similar to day.
        /// </summary>
        public static string DayStr
        {
            get { return ResourceManager.GetString("DayStr", Culture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Month.
        /// </summary>
        public static string StyleMonthStr
        {
            get { return ResourceManager.GetString("StyleMonthStr", Culture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Year.
        /// </summary>
        public static string StyleYearStr
        {
            get { return ResourceManager.GetString("StyleYearStr", Culture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upcoming.
        /// </summary>
        public static string TileLaterStr
        {
            get { return ResourceManager.GetString("TileLaterStr", Culture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Past.
        /// </summary>
        public static string TilePastStr
        {
            get { return ResourceManager.GetString("TilePastStr", Culture); }
        }
    }
}
