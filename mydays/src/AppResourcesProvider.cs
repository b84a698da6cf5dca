/*
 * Exposes one shared, statically created AppResources instance through an instance property, so
 * every provider object returns the same localized resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using mydays.Resources;

namespace mydays
{
    public class AppResourcesProvider
    {
        private static AppResources appResources = new AppResources();

        public AppResourcesProvider()
        {
        }

        public mydays.Resources.AppResources AppResources
        {
            get
            {
                return appResources;
            }
        }
    }
}
