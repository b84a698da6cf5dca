using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using mydaysScheduledTaskAgent.Resources;

namespace mydaysScheduledTaskAgent
{
    /// <summary>
    /// Run by the phone for the app's PeriodicTask while the app is not running. It refreshes the
    /// start tile the way the app does in the foreground: the calendar picture when the info tile
    /// is on, otherwise the pinned item's past or later title with its day count.
    /// </summary>
    public class ScheduledAgent : ScheduledTaskAgent
    {
        protected override void OnInvoke(ScheduledTask task)
        {
            List<ItemData> list = GetItemList();

            string infoTile;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("InfoTile", out infoTile);
            if (infoTile == "settings")
            {
                Common.TileStore(list);
                Common.TileBackground();
            }
            else
            {
                string badgeKey;
                IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("badgeKey", out badgeKey);
                ItemData pinned = list.FirstOrDefault(item => item.Key == badgeKey);
                if (pinned != null)
                {
                    // Dated today or earlier counts as past, as in the app.
                    string title = DateTime.Parse(pinned.DoneDate) <= DateTime.Today ? AppResources.TilePastStr : AppResources.TileLaterStr;
                    ShellTile.ActiveTiles.First().Update(new StandardTileData { Title = title + pinned.DaysCount + AppResources.DayStr });
                }
            }

            NotifyComplete();
        }

        /// <summary>
        /// Reads the app's Data.xml, which has the same XML shape as this library's ItemData. No
        /// readable file gives no items.
        /// </summary>
        private static List<ItemData> GetItemList()
        {
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream fileStream = isoStore.OpenFile("Data.xml", FileMode.Open))
                {
                    return (List<ItemData>)new XmlSerializer(typeof(List<ItemData>)).Deserialize(fileStream);
                }
            }
            catch (Exception)
            {
                return new List<ItemData>();
            }
        }
    }
}
