/*
 * Adds or edits one countdown item taken from App.selectedItemData, loading its fields into the
 * controls on navigation and writing them back on save. Saving or deleting updates the shared item
 * list and the parallel hub tile list, which are kept aligned by index through each item's
 * TileOrder. It persists the order and sets "1" in App.totalListStatus for every list the change
 * touches. It records the pinned item's key under "badgeKey" in isolated storage and updates the
 * start tile. The four application bar buttons are addressed by position: 0 pin, 1 save, 2 cancel,
 * 3 delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using mydays.Resources;
using System.Windows.Media.Imaging;
using System.Runtime.Serialization.Json;

namespace mydays
{
    public partial class AddItemPage : PhoneApplicationPage
    {
        /// <summary>
        /// The item being edited. It is the same object as App.selectedItemData, so edits such as
        /// StartFrom change the shared instance before any save.
        /// </summary>
        private ItemData data;
        /// <summary>
        /// Set by the date picker and category picker handlers. Once true, OnNavigatedTo skips
        /// reloading the controls, so returning from the toolkit DatePicker's picker page keeps the
        /// user's choices.
        /// </summary>
        private bool dateChanged = false;
        /// <summary>
        /// Whether this item is to be pinned when saved. PinInit sets it from storage, and the pin
        /// button toggles it.
        /// </summary>
        private bool isBadge = false;
        /// <summary>
        /// "past" or "later" for an edited item's date when the page loaded. Save compares it with
        /// the new date so both lists are flagged when the item moves between them.
        /// </summary>
        private string originDate = "";
        private string originCategory = "";
        /// <summary>
        /// Key that was stored under "badgeKey" when the page loaded, used to unpin the previously
        /// pinned item if another item is pinned on save.
        /// </summary>
        private string originBadge = "";
        /// <summary>
        /// Set only when save finds the previously pinned item in the list; it stays null if that
        /// key is not found.
        /// </summary>
        private ItemData originBadgeData;

        public AddItemPage()
        {
            InitializeComponent();
            BuildApplicationBar();
            this.CategoryListPicker.SelectionChanged += new SelectionChangedEventHandler(CategoryListPicker_SelectionChanged);
            this.BackKeyPress += new EventHandler<System.ComponentModel.CancelEventArgs>(AddItemPage_BackKeyPress);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // After the app returns from tombstoning, the tiles and list status are rebuilt, so
            // selectedItemData is pointed at the rebuilt object with the same Key.
            if ((e.NavigationMode == System.Windows.Navigation.NavigationMode.Back) && App.IsTombstoning == "1")
            {
                App.CreateAllHubTiles(App.totleItemList);
                App.CreateTotalListStatus();
                for (int i = 0; i < App.totleItemList.Count; i++)
                {
                    if (App.selectedItemData.Key == App.totleItemList[i].Key)
                    {
                        App.selectedItemData = App.totleItemList[i];
                    }
                }
            }

            // Skips reinitialisation once the user has changed the date or category, which keeps
            // those edits across the picker's round trip.
            if (dateChanged)
            {
                return;
            }
            // The handlers are detached while the code sets ItemsSource, SelectedIndex and Value.
            // Without this, these programmatic changes would set dateChanged.
            this.DoneDatePicker.ValueChanged -= new EventHandler<DateTimeValueChangedEventArgs>(DoneDatePicker_ValueChanged);
            this.CategoryListPicker.SelectionChanged -= new SelectionChangedEventHandler(CategoryListPicker_SelectionChanged);
            this.CategoryListPicker.ItemsSource = CategoryList.GetCategoryList();
            data = App.selectedItemData;
            PinInit();

            // A new item has the Key "new". Save is disabled until text is typed, and delete stays
            // disabled.
            if (data.Key == "new")
            {
                (base.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = false;
                (base.ApplicationBar.Buttons[3] as ApplicationBarIconButton).IsEnabled = false;
                this.PageTitle.Text = mydays.Resources.AppResources.AddStr;
                data.StartFrom = "0";
                // Maps the "index" query parameter to a category. Values 0 to 3 select the first
                // category, and larger values are offset by 3, for example 5 selects entry 2.
                int index = Int32.Parse(NavigationContext.QueryString["index"]);
                if (index < 4)
                {
                    CategoryListPicker.SelectedIndex = 0;
                }
                else
                {
                    CategoryListPicker.SelectedIndex = index - 3;
                }
            }
            else
            {
                this.PageTitle.Text = mydays.Resources.AppResources.EditStr;
                this.ContentTextBox.Text = data.Content;
                this.StarFromToggleButton.Content = data.StartFrom == "0" ? mydays.Resources.AppResources.CountFrom0Str : mydays.Resources.AppResources.CountFrom1Str;
                this.DoneDatePicker.Value = DateTime.Parse(data.DoneDate);
                var catlist = CategoryList.GetCategoryList();
                // Category.Index is treated as one-based here: a matching category with Index 3
                // selects picker entry 2.
                for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
                {
                    if (CategoryList.GetCategoryList()[i].Code == data.Category)
                    {
                        CategoryListPicker.SelectedIndex = catlist[i].Index - 1;
                    }
                }
                // Comparing with today's date parsed from its short string drops the time of day,
                // so an item dated today counts as "past".
                if (DateTime.Parse(data.DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
                {
                    originDate = "past";
                }
                else
                {
                    originDate = "later";
                }
                originCategory = data.Category;
            }
            // Sets the pin button's label and icon to match the isBadge value that PinInit loaded.
            ChangePinButton(isBadge);

            // Reattached only after all programmatic changes, so from here on only user edits set
            // dateChanged.
            this.DoneDatePicker.ValueChanged += new EventHandler<DateTimeValueChangedEventArgs>(DoneDatePicker_ValueChanged);
            this.CategoryListPicker.SelectionChanged += new SelectionChangedEventHandler(CategoryListPicker_SelectionChanged);
        }

        private void BadgeApplicationBarIconButton_Click(object sender,
                                                         EventArgs e)
        {
            // Only the flag and the button appearance change here. Storage and the start tile are
            // updated on save.
            if (isBadge)
            {
                isBadge = false;
            }
            else
            {
                isBadge = true;
            }
            ChangePinButton(isBadge);
        }

        private void SaveApplicationBarIconButton_Click(object sender,
                                                        EventArgs e)
        {
            bool isNewData = false;

            // A new item gets a key from the current time and a TileOrder equal to the current
            // count, which is its index once it is appended.
            if (data.Key == "new")
            {
                isNewData = true;
                data.Key = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                data.MakeDate = System.DateTime.Now.ToString("yyyy/MM/dd");
                data.TileOrder = App.totleItemList.Count;
            }

            // DoneDatePicker.Value is read without a null check, so a value is assumed to be set.
            data.DoneDate = DoneDatePicker.Value.Value.ToString("yyyy/MM/dd");
            data.Content = this.ContentTextBox.Text;
            var c = this.CategoryListPicker.SelectedItem as Category;
            data.Category = c.Code;
            data.UpdateDate = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

            // Builds a fresh hub tile from the updated data. It replaces the tile at TileOrder for
            // an existing item, which relies on TileOrder matching the list index.
            var view = CreateSimpleHubTile(data);

            if (isNewData)
            {
                App.totleItemList.Add(data);
                App.totleHubTileList.Add(view);
            }
            else
            {
                App.totleHubTileList[data.TileOrder] = view;
            }
            App.newOrModifiedKey = data.Key;
            App.SaveOrderedItems();

            // Pinning stores this item's key and updates the start tile with false. Otherwise, if
            // this item was the pinned one, the key is cleared, the start tile is updated with
            // true and the pin icon is removed.
            if (isBadge)
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains("badgeKey"))
                {
                    IsolatedStorageSettings.ApplicationSettings["badgeKey"] = data.Key;
                }
                else
                {
                    IsolatedStorageSettings.ApplicationSettings.Add("badgeKey", data.Key);
                }
                IsolatedStorageSettings.ApplicationSettings.Save();
                data.PinVisibility = System.Windows.Visibility.Visible;
                App.totleHubTileList[data.TileOrder].Source = new BitmapImage(new Uri("/icons/appbar.smallpin.png", UriKind.Relative));
                App.UpdateStartTile(data, false);
            }
            else
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains("badgeKey"))
                {
                    var key = IsolatedStorageSettings.ApplicationSettings["badgeKey"] as string;
                    if (key == data.Key)
                    {
                        IsolatedStorageSettings.ApplicationSettings["badgeKey"] = "";
                        App.UpdateStartTile(data, true);
                        data.PinVisibility = System.Windows.Visibility.Collapsed;
                        App.totleHubTileList[data.TileOrder].Source = null;
                    }
                }
                else
                {
                    // Creates the setting with an empty value when it has never been stored, so
                    // later lookups find the key.
                    IsolatedStorageSettings.ApplicationSettings.Add("badgeKey", "");
                }
                IsolatedStorageSettings.ApplicationSettings.Save();
            }

            // Each list key affected by the change is set to "1". An item whose date crosses today
            // flags both "past" and "later", using originDate.
            App.totalListStatus["all"] = "1";
            if (DateTime.Parse(data.DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
            {
                App.totalListStatus["past"] = "1";
                if (originDate == "later")
                {
                    App.totalListStatus["later"] = "1";
                }
            }
            else
            {
                App.totalListStatus["later"] = "1";
                if (originDate == "past")
                {
                    App.totalListStatus["past"] = "1";
                }
            }

            // The new category is flagged only if its code exists in the category list. The
            // original category is flagged as well, so an item moved out of a category updates
            // that list too.
            for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
            {
                if (CategoryList.GetCategoryList()[i].Code == data.Category)
                {
                    App.totalListStatus[data.Category] = "1";
                    break;
                }
            }
            App.totalListStatus[originCategory] = "1";

            // Pinning a different item unpins the earlier one. Its tile is rebuilt at the same
            // index, and its date list and category list are flagged.
            if (isBadge && originBadge != data.Key)
            {
                for (int i = 0; i < App.totleItemList.Count; i++)
                {
                    if (App.totleItemList[i].Key == originBadge)
                    {
                        originBadgeData = App.totleItemList[i];
                        App.totleItemList[i].PinVisibility = Visibility.Collapsed;
                        App.totleHubTileList[i] = CreateSimpleHubTile(originBadgeData);
                        break;
                    }
                }
                if (originBadgeData != null)
                {
                    if (DateTime.Parse(originBadgeData.DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
                    {
                        App.totalListStatus["past"] = "1";
                    }
                    else
                    {
                        App.totalListStatus["later"] = "1";
                    }
                    for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
                    {
                        if (CategoryList.GetCategoryList()[i].Code == originBadgeData.Category)
                        {
                            App.totalListStatus[originBadgeData.Category] = "1";
                            break;
                        }
                    }
                }
            }
            // Marks this navigation as a completed save, not a cancel.
            App.isCanceledBack = false;
            this.NavigationService.GoBack();
            // When App.appInfoTile is set, the scheduled task agent's tile store receives the
            // items' done dates, and the tile background is refreshed after navigation back has
            // been requested.
            if (App.appInfoTile) {
            mydaysScheduledTaskAgent.Common.TileStore (ChangeList (App.totleItemList));
            mydaysScheduledTaskAgent.Common.TileBackground ();
				}
        }
        
        /// <summary>
        /// Copies only DoneDate into new agent ItemData objects, one for each item, in the same
        /// order.
        /// </summary>
        public static List<mydaysScheduledTaskAgent.ItemData> ChangeList(List<ItemData> list){
					
					List<mydaysScheduledTaskAgent.ItemData> result = new List<mydaysScheduledTaskAgent.ItemData> ();
					for (int i = 0; i < list.Count; i++) {
						result.Add (new mydaysScheduledTaskAgent.ItemData ());
						result[i].DoneDate = list[i].DoneDate;
					}
					return result;
				}

        private void CancelApplicationBarIconButton_Click(object sender,
                                                          EventArgs e)
        {
            // Both the cancel button and the hardware back key set this flag, so the previous page
            // can tell a cancel from a save or delete.
            App.isCanceledBack = true;
            this.NavigationService.GoBack();
        }

        private void DeleteApplicationBarIconButton_Click(object sender,
                                                          EventArgs e)
        {
            // Nothing is removed unless the user confirms with OK.
            if (MessageBox.Show(mydays.Resources.AppResources.DeleteQuesStr, "", MessageBoxButton.OKCancel) ==
                MessageBoxResult.OK)
            {
                bool isDeleteElementFound = false;
                // After the match is removed, index i already holds the next item, so every item
                // after the deleted one has its TileOrder lowered by one. For example, deleting
                // order 2 of 5 turns orders 3 and 4 into 2 and 3.
                for (int i = 0; i < App.totleItemList.Count; i++)
                {
                    if (App.totleItemList[i].Key == data.Key)
                    {
                        App.totleItemList.RemoveAt(i);
                        App.totleHubTileList.RemoveAt(i);
                        isDeleteElementFound = true;
                    }

                    if (isDeleteElementFound && i < App.totleItemList.Count)
                    {
                        App.totleItemList[i].TileOrder = App.totleItemList[i].TileOrder - 1;
                    }
                }
                App.SaveOrderedItems();
                string key;
                // The start tile is updated with true only when the deleted item was the pinned
                // one.
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("badgeKey", out key))
                {
                    if (key.Equals(data.Key))
                    {
                        App.UpdateStartTile(data, true);
                    }
                }

                App.totalListStatus["all"] = "1";
                // Flags the list that held the deleted item, "past" or "later" by its date, plus
                // its category when that code is known.
                if (DateTime.Parse(data.DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
                {
                    App.totalListStatus["past"] = "1";
                }
                else
                {
                    App.totalListStatus["later"] = "1";
                }

                for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
                {
                    if (CategoryList.GetCategoryList()[i].Code == data.Category)
                    {
                        App.totalListStatus[data.Category] = "1";
                        break;
                    }
                }

                App.isCanceledBack = false;
                this.NavigationService.GoBack();
            }
            // Sends the remaining items' done dates to the agent's tile store when App.appInfoTile
            // is set.
            if (App.appInfoTile) {
            mydaysScheduledTaskAgent.Common.TileStore (ChangeList (App.totleItemList));
            mydaysScheduledTaskAgent.Common.TileBackground ();
					}
        }

        void DoneDatePicker_ValueChanged(object sender,
                                         DateTimeValueChangedEventArgs e)
        {
            // Any user change to the date blocks the reload in OnNavigatedTo.
            dateChanged = true;
        }

        void CategoryListPicker_SelectionChanged(object sender,
                                                 SelectionChangedEventArgs e) {
            // Category changes set the same flag as date changes.
            dateChanged = true;
        }

        private void ContentTextBox_TextChanged(object sender,
                                                TextChangedEventArgs e) {
            // Save (button 1) is enabled only while the content text is non-empty.
            if (this.ContentTextBox.Text == "")
            {
                (base.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = false;
            }
            else
            {
                (base.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = true;
            }
        }

        private void StarFromToggleButton_Checked(object sender,
                                                  RoutedEventArgs e) {
            // Flips StartFrom between "0" and "1" on the shared item and shows the matching label.
            if (data.StartFrom == "0")
            {
                this.StarFromToggleButton.Content = mydays.Resources.AppResources.CountFrom1Str;
                data.StartFrom = "1";
            }
            else
            {
                this.StarFromToggleButton.Content = mydays.Resources.AppResources.CountFrom0Str;
                data.StartFrom = "0";
            }
        }

        private void ResetButton_Click(object sender,
                                       RoutedEventArgs e) {
            // Setting the value raises ValueChanged, which also sets dateChanged.
            DoneDatePicker.Value = DateTime.Now;
        }

        private void AddItemPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The hardware back key counts as a cancel.
            App.isCanceledBack = true;
        }

        /// <summary>
        /// The order of the buttons here fixes the indexes used elsewhere: 0 pin, 1 save, 2 cancel,
        /// 3 delete.
        /// </summary>
        private void BuildApplicationBar() {
            base.ApplicationBar = new ApplicationBar();
            var badgeButton = new ApplicationBarIconButton(new Uri("/icons/appbar.pin.png", UriKind.Relative));
            badgeButton.Text = mydays.Resources.AppResources.BadgeRegisteredStr;
            badgeButton.Click += new EventHandler(BadgeApplicationBarIconButton_Click);
            base.ApplicationBar.Buttons.Add(badgeButton);

            var saveButton = new ApplicationBarIconButton(new Uri("/icons/appbar.save.rest.png", UriKind.Relative));
            saveButton.Text = mydays.Resources.AppResources.SaveStr;
            saveButton.Click += new EventHandler(SaveApplicationBarIconButton_Click);
            base.ApplicationBar.Buttons.Add(saveButton);

            var cancelButton = new ApplicationBarIconButton(new Uri("/icons/appbar.cancel.rest.png", UriKind.Relative));
            cancelButton.Text = mydays.Resources.AppResources.CancelStr;
            cancelButton.Click += new EventHandler(CancelApplicationBarIconButton_Click);
            base.ApplicationBar.Buttons.Add(cancelButton);

            var deleteButton = new ApplicationBarIconButton(new Uri("/icons/appbar.delete.rest.png", UriKind.Relative));
            deleteButton.Text = mydays.Resources.AppResources.DeleteStr;
            deleteButton.Click += new EventHandler(DeleteApplicationBarIconButton_Click);
            base.ApplicationBar.Buttons.Add(deleteButton);
        }

        /// <summary>
        /// Reads the stored pinned key. A missing setting leaves it null, so isBadge is false and
        /// originBadge stays empty.
        /// </summary>
        private void PinInit()
        {
            string badgeKey;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("badgeKey", out badgeKey);
            if (badgeKey == data.Key)
            {
                isBadge = true;
            }
            else
            {
                isBadge = false;
            }

            // originBadge keeps whatever key was pinned, even when it is this item's own key.
            if (badgeKey != null)
            {
                originBadge = badgeKey;
            }
        }
        
        /// <summary>
        /// A pinned item shows the "released" text and the not-pin icon, so the button offers the
        /// opposite action.
        /// </summary>
        private void ChangePinButton(bool isPinned)
        {
            var badgeButton = base.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            if (isPinned)
            {
                badgeButton.Text = mydays.Resources.AppResources.BadgeReleasedStr;
                badgeButton.IconUri = new Uri("/icons/appbar.notpin.png", UriKind.Relative);
            }
            else
            {
                badgeButton.Text = mydays.Resources.AppResources.BadgeRegisteredStr;
                badgeButton.IconUri = new Uri("/icons/appbar.pin.png", UriKind.Relative);
            }
        }

        /// <summary>
        /// Builds a hub tile tagged with the item key, titled with its short date and bound to the
        /// data as its DataContext.
        /// </summary>
        private HubTile CreateSimpleHubTile(ItemData data)
        {
            var view = new HubTile();
            view.Tag = data.Key;
            view.Title = DateTime.Parse(data.DoneDate).ToShortDateString();
            view.DataContext = data;
            // The message wraps the content in "from" strings for dates on or before today and in
            // "to" strings for later dates.
            if (DateTime.Parse(data.DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
            {
                view.Message = mydays.Resources.AppResources.FromStr1 + data.Content + mydays.Resources.AppResources.FromStr2;
            }
            else
            {
                view.Message = mydays.Resources.AppResources.ToStr1 + data.Content + mydays.Resources.AppResources.ToStr2;
            }
            // App.tileStyle "0" shows the plain day count. Any other value shows YMWDCount.
            if (App.tileStyle == "0")
            {
                view.Notification = data.DaysCount;
            }
            else
            {
                view.Notification = data.YMWDCount;
            }
            // The small pin image is shown only when PinVisibility is Visible. Otherwise Source is
            // cleared.
            if (data.PinVisibility == System.Windows.Visibility.Visible)
            {
                view.Source = new BitmapImage(new Uri("/icons/appbar.smallpin.png", UriKind.Relative));
            }
            else
            {
                view.Source = null;
            }
            view.Background = data.ItemCategoryColor;

            return view;

        }
    }
}
