/*
 * Runs the main pivot page: the first item lays out every entry as a two-column grid of hub tiles,
 * the next two list entries whose done date is on or before today or after it, and each further
 * item lists one category. Shared state lives in App: totleItemList and totleHubTileList stay
 * index-aligned, and totalListStatus marks each page "1" when stale and "0" once rebuilt, so only
 * the visible page is rebuilt at once. Pin and delete change the shared lists and flag the pages
 * they affect. Drag mode, keyed by dragTile, moves one tile with auto-scroll and turns the drop
 * offset into new TileOrder values.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mydays.Resources;
using mydaysScheduledTaskAgent;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace mydays
{
    public partial class MainPage : PhoneApplicationPage
    {
        #region Constants

        /// <summary>
        /// Vertical pitch of one tile row in the overview grid. Auto-scroll steps snap to multiples
        /// of it, and the drop math uses hubTileRowHeight - 12 = 173 as the distance per row when
        /// clamping offsets and converting them into order changes.
        /// </summary>
        private const double hubTileRowHeight = 185;

        #endregion
        
        #region private fields

        /// <summary>
        /// Rebuilt for each dimmed tile in DragAnimation and set back to null right after Begin, so
        /// it holds nothing between calls.
        /// </summary>
        private Storyboard _backgroundOpacityStoryboard;
        /// <summary>
        /// Pivot items saved by SaveAndRemoveControls while drag mode shows only the overview.
        /// RestoreControls re-adds entries from index 1 and then nulls it, so the two calls must
        /// come in pairs.
        /// </summary>
        private PivotItem[] _savedItems;
        /// <summary>
        /// Scroll position captured at DragStarted and applied again before the scroll viewer is
        /// disabled.
        /// </summary>
        private double _verticalOffset;

        /// <summary>
        /// Touch point relative to the scroll viewer at DragStarted. Together with
        /// draggingViewerOffsetY it gives the finger's current height inside the viewer, which
        /// DragDelta uses to detect the edges.
        /// </summary>
        private Point dragViewerStartedPoint;
        /// <summary>
        /// Key of the tile being moved in drag mode. The empty string means drag mode is off, and
        /// taps, context menus and the drag handlers all check it.
        /// </summary>
        private string dragTile = "";
        /// <summary>
        /// Auto-scroll timer, non-null only while the finger sits near the top or bottom edge
        /// during a drag. A new one is created only when this is null, so at most one runs.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Tile whose drag gesture is in progress, read by the timer ticks. It is cleared at
        /// DragCompleted, so a late tick does nothing.
        /// </summary>
        private HubTile draggingHubTile;
        /// <summary>
        /// Total distance the timer ticks have moved the dragged tile, negative when moving up.
        /// DragCompleted adds it to the gesture's vertical change, so rows passed by auto-scroll
        /// count toward the drop.
        /// </summary>
        private double draggingHubTileOffsetY;
        /// <summary>
        /// Sum of DragDelta vertical changes for the drag tile since the drag began. It is reset to
        /// 0 only in DragCompleted.
        /// </summary>
        private double draggingViewerOffsetY;
        
        /// <summary>
        /// True until the first OnNavigatedTo, so the progress-indicator check is skipped on that
        /// first arrival.
        /// </summary>
        private bool navigateJudgFlags = true;

        #endregion

        // 构造函数
        public MainPage()
        {
            InitializeComponent();
            // Category pivot items are added before anything reads pivot indexes above 2, so index
            // 3 maps to the first entry of CategoryList.
            CreateCategoryPivotItems();
            BuildApplicationBar();
            // Sorts the shared item list by TileOrder and builds the hub tiles. InitTotlePivot
            // fills the grid with them later, from OnNavigatedTo.
            CreateAllHubTiles();

            // Cleared so that the first OnNavigatedTo refreshes the page instead of returning
            // early.
            App.isCanceledBack = false;
            App.CreateTotalListStatus();

            // DragAnimation turns tilt off while tiles are being arranged, and the handlers that
            // leave drag mode turn it back on.
            HubTileEffect.SetIsTiltEnabled(ContentGrid, true);
            HubTileEffect.SetTiltStrength(ContentGrid, 0.1);
            HubTileEffect.SetPressStrength(ContentGrid, 0.2);
        }

        /// <summary>
        /// Hides any progress indicator shown by OnNavigatedTo and shows the application bar again
        /// after OnNavigatedFrom hid it.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            SystemTray.SetProgressIndicator(this, null);
            ApplicationBar.IsVisible = true;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            int selectedIndex = pivot.SelectedIndex;
            int loadItemsNumber = 0;

            // OnNavigatedFrom sets this flag. While it is still set on arrival, the flag is
            // cleared and no page is rebuilt.
            if (App.isCanceledBack)
            {
                App.isCanceledBack = false;
                return;
            }
            
            // From the second arrival on, the progress indicator is shown when more than 20 items
            // exist in total and the selected page would show more than 20. Loaded hides it again.
            if (App.totleItemList != null && App.totleItemList.Count > 20  && !App.isCanceledBack && navigateJudgFlags == false)
            {
                loadItemsNumber = GetPivotitemsTileNum(selectedIndex);
                if (loadItemsNumber > 20)
                {
                    SystemTray.SetProgressIndicator(this, App.progInd);
                }
            }
            navigateJudgFlags = false;

            // Rebuilds only the selected page and marks its flag clean. The other pages stay dirty
            // until pivot_SelectionChanged reaches them. Category pages are flagged under
            // (SelectedIndex - 2) as a string; for example, index 3 uses key "1".
            if (pivot.SelectedIndex == 0)
            {
                // When App.IsRestored is set, the tile objects are recreated from the item list
                // before the grid is refilled.
                if (App.IsRestored)
                {
                    CreateAllHubTiles();
                }
                InitTotlePivot();
                App.totalListStatus["all"] = "0";
            }
            else if (pivot.SelectedIndex == 1)
            {
                InitPastListBox();
                App.totalListStatus["past"] = "0";
            }
            else if (pivot.SelectedIndex == 2)
            {
                InitLaterListBox();
                App.totalListStatus["later"] = "0";
            }
            else if (pivot.SelectedIndex > 2)
            {
                InitCategoryListBox((PivotItem)pivot.SelectedItem);
                App.totalListStatus[(pivot.SelectedIndex - 2).ToString()] = "0";
            } 
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // OnNavigatedTo reads this flag to skip the rebuild on the next arrival.
            App.isCanceledBack = true;
            if (e.Uri.OriginalString != "app://external/")  // 退出程序时非主动返回，不隐藏ApplicationBar
            {
                ApplicationBar.IsVisible = false;
            }
        }
        /// <summary>
        /// 点击一个hubtile，遍历Itemlist的每一项，直到找到与该hubtile同key的那个itemdata对象，赋值给app.selecteditemdata。然后跳转到AddItemPage页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HubTile_Tap(object sender, GestureEventArgs e)
        {
            // In drag mode a tap must not open the editor, because the tile is being moved.
            if (dragTile != "")
            {
                return;
            }
            HubTileEffect.SetIsTiltEnabled(ContentGrid, true);
            HubTile hubTile = sender as HubTile;

            // Looks the item up by the key stored in the tile's Tag. If no item matches, nothing
            // happens. Unlike a new item, no index is passed in the query string.
            for (int i = 0; i < App.totleItemList.Count; i++)
            {
                if (App.totleItemList[i].Key == (string)hubTile.Tag)
                {
                    App.selectedItemData = App.totleItemList[i];
                    NavigationService.Navigate(new Uri("/AddItemPage.xaml", UriKind.Relative));
                    return;
                }
            }
        }
/// <summary>
/// 菜单项：新添一个item
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
/// 点击新建按钮，先判断当前页码是哪一个页码，将该页码传入AddItemPage页。
/// 实例化一个新的itemdata对象，让app.selecteditemdata引用该对象，然后跳转到AddItemPage页
        public void AddAppBarButton_Click(object sender, EventArgs e)
        {
            // The current pivot index is passed as index in the query string. The item itself is a
            // fresh ItemData("new") held in App.selectedItemData.
            int selectedIndex = pivot.SelectedIndex;
            App.selectedItemData = new ItemData("new");
            NavigationService.Navigate(new Uri("/AddItemPage.xaml?index=" + selectedIndex, UriKind.Relative));
        }
/// <summary>
/// 菜单项：设置
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
        public void SettingsAppBarButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }
/// <summary>
/// 点击过去页内的listbox,跳转至AddItemPage页，listbox的绑定资源对
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
        private void PastDateListBox_Tap(object sender, GestureEventArgs e)
        {
            // Nothing happens while no list item is selected.
            if (PastDateListBox.SelectedItem != null)
            {
                App.selectedItemData = PastDateListBox.SelectedItem as ItemData;
                NavigationService.Navigate(new Uri("/AddItemPage.xaml", UriKind.Relative));
            }
        }

        private void LaterDateListBox_Tap(object sender, GestureEventArgs e)
        {
            if (LaterDateListBox.SelectedItem != null)
            {
                App.selectedItemData = LaterDateListBox.SelectedItem as ItemData;
                NavigationService.Navigate(new Uri("/AddItemPage.xaml", UriKind.Relative));
            }
        }

        private void categoryListBox_Tap(object sender, GestureEventArgs e)
        {
            // One handler serves every category list; it is attached in InitCategoryListBox, and
            // the sender tells which list was tapped.
            ListBox listbox = sender as ListBox;
            if (listbox.SelectedItem != null)
            {
                App.selectedItemData = listbox.SelectedItem as ItemData;
                NavigationService.Navigate(new Uri("/AddItemPage.xaml", UriKind.Relative));
            }
        }
        /// <summary>
        /// 此菜单用于实现存储关注的项目，pin到开始屏幕上。
        /// 先判断当前页面页码，再根据页码，判断调用哪些pinitem方法，各种属性及ui展示状态的改变方式都相同，只是对数据结构操作不同。无论菜单项弹出时，在哪种页面上。
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
        private void PinMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Pinning while in drag mode first leaves that mode: the pivot items come back and the
            // tiles return to full opacity.
            if (dragTile != "")
            {
                RevertDragAnimation();
                HubTileEffect.SetIsTiltEnabled(ContentGrid, true);
            }
            ItemData currentPinItem = null;
            ItemData previousPinItem = null;
            // The context menu's Tag carries the key of the item it was opened on.
            string currentPinItemKey = ((sender as MenuItem).Parent as ContextMenu).Tag as string;
            string previousPinItemKey = "";
            // badgeKey in isolated storage holds the key of the item pinned so far, if any.
            if (IsolatedStorageSettings.ApplicationSettings.Contains("badgeKey"))
            {
                previousPinItemKey = IsolatedStorageSettings.ApplicationSettings["badgeKey"] as string;
            }
            // Both lists are walked with the same index, which relies on totleHubTileList being
            // built in totleItemList order. Within each step the previous item is unpinned before
            // the current one is pinned, so pinning the item that is already pinned leaves it
            // pinned.
            for (int i = 0; i < App.totleItemList.Count; i++)
            {
                if (App.totleItemList[i].Key == previousPinItemKey)
                {
                    previousPinItem = App.totleItemList[i];
                    App.totleItemList[i].PinVisibility = Visibility.Collapsed;
                    App.totleHubTileList[i].Source = null;
                }
                if (App.totleItemList[i].Key == currentPinItemKey)
                {
                    currentPinItem = App.totleItemList[i];
                    currentPinItem.PinVisibility = Visibility.Visible;
                    App.totleHubTileList[i].Source = new BitmapImage(new Uri("/icons/appbar.smallpin.png", UriKind.Relative));
                }
            }

            // Nothing more is done when the key matches no item.
            if (currentPinItem == null)
            {
                return;
            }
            // Stores the new pinned key, adding the setting the first time.
            if (IsolatedStorageSettings.ApplicationSettings.Contains("badgeKey"))
            {
                IsolatedStorageSettings.ApplicationSettings["badgeKey"] = currentPinItem.Key;
            }
            else
            {
                IsolatedStorageSettings.ApplicationSettings.Add("badgeKey", currentPinItem.Key);
            }
            IsolatedStorageSettings.ApplicationSettings.Save();
            
            // Pin markers show on the overview, so it is always flagged. The new item's past or
            // later page is flagged, and the other page too when the previous pin sits there.
            // DateTime.Parse of today's short date string gives today at midnight, so a done date
            // of today counts as past.
            App.totalListStatus["all"] = "1";
            if (DateTime.Parse(currentPinItem.DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
            {
                App.totalListStatus["past"] = "1";
                if (previousPinItem != null)
                {
                    if (DateTime.Parse(previousPinItem.DoneDate) > DateTime.Parse(DateTime.Now.ToShortDateString()))
                    {
                        App.totalListStatus["later"] = "1";
                    }
                }
            }
            else
            {
                App.totalListStatus["later"] = "1";
                if (previousPinItem != null)
                {
                    if (DateTime.Parse(previousPinItem.DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
                    {
                        App.totalListStatus["past"] = "1";
                    }
                }
            }
            // Flags the category pages of the new and the previous pinned item, but only for codes
            // present in CategoryList.
            for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
            {
                if (CategoryList.GetCategoryList()[i].Code == currentPinItem.Category)
                {
                    App.totalListStatus[currentPinItem.Category] = "1";
                }
                if (previousPinItem != null)
                {
                    if (CategoryList.GetCategoryList()[i].Code == previousPinItem.Category)
                    {
                        App.totalListStatus[previousPinItem.Category] = "1";
                    }
                }
            }

            // Rebuilds the page on screen now and marks it clean, with the same index mapping as
            // OnNavigatedTo.
            if (pivot.SelectedIndex == 0)
            {
                InitTotlePivot();
                App.totalListStatus["all"] = "0";
            }
            else if (pivot.SelectedIndex == 1)
            {
                InitPastListBox();
                App.totalListStatus["past"] = "0";
            }
            else if (pivot.SelectedIndex == 2)
            {
                InitLaterListBox();
                App.totalListStatus["later"] = "0";
            }
            else if (pivot.SelectedIndex > 2)
            {
                InitCategoryListBox((PivotItem)pivot.SelectedItem);
                App.totalListStatus[(pivot.SelectedIndex - 2).ToString()] = "0";
            }
            // Updates the start-screen tile for the newly pinned item.
            App.UpdateStartTile(currentPinItem, false); 
        }
/// <summary>
/// 此菜单用于启动拖拉tile的模式，调整tile的顺序
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
        private void DragMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Pivot items are saved only when entering drag mode. Choosing drag on another tile
            // while already in drag mode keeps the original saved set and only switches the moving
            // tile.
            if (dragTile == "")
            {
                SaveAndRemoveControls();
            }
            dragTile = ((sender as MenuItem).Parent as ContextMenu).Tag as string;
            // Dims every other tile to opacity 0.5 and turns tilt off.
            DragAnimation(dragTile, 0.0, 0.5);
        }
        /// <summary>
        /// 此菜单用于删除tile，并且对listbox刷新。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Leaves drag mode before the confirmation box appears.
            if (dragTile != "")
            {
                RevertDragAnimation();
                HubTileEffect.SetIsTiltEnabled(ContentGrid, true);
            }
            if (MessageBox.Show(AppResources.DeleteQuesStr, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                string currentDeleteItemKey = ((sender as MenuItem).Parent as ContextMenu).Tag as string;
                ItemData deleteItem = null;
                bool found = false;
                // After the match is removed from both index-aligned lists, the item that slides
                // into position i and every later item have TileOrder reduced by one, so the
                // orders stay contiguous. Example: with orders 0–4, deleting order 2 turns old
                // orders 3 and 4 into 2 and 3.
                for (int i = 0; i < App.totleItemList.Count; i++)
                {
                    if (App.totleItemList[i].Key == currentDeleteItemKey)
                    {
                        deleteItem = App.totleItemList[i];
                        App.totleItemList.RemoveAt(i);
                        App.totleHubTileList.RemoveAt(i);
                        found = true;
                    }
                    if (found && i < App.totleItemList.Count)
                    {
                        App.totleItemList[i].TileOrder -= 1;
                    }
                }
                // Persists the renumbered order.
                App.SaveOrderedItems();

                string tempPinTileKey = null;
                // Deleting the pinned item resets the start tile through App.UpdateStartTile,
                // using an ItemData("del").
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("badgeKey", out tempPinTileKey))
                {
                    if (tempPinTileKey.Equals(currentDeleteItemKey))
                    {
                        App.UpdateStartTile(new ItemData("del"), true);
                    }
                }

                // Flags the overview, the past or later page that held the deleted item, and its
                // category page if the code is in CategoryList.
                App.totalListStatus["all"] = "1";
                if (DateTime.Parse(deleteItem.DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
                {
                    App.totalListStatus["past"] = "1";
                }
                else
                {
                    App.totalListStatus["later"] = "1";
                }
                for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
                {
                    if (CategoryList.GetCategoryList()[i].Code == deleteItem.Category)
                    {
                        App.totalListStatus[deleteItem.Category] = "1";
                        break;
                    }
                }

                if (pivot.SelectedIndex == 0)
                {
                    InitTotlePivot();
                    App.totalListStatus["all"] = "0";
                }
                else if (pivot.SelectedIndex == 1)
                {
                    InitPastListBox();
                    App.totalListStatus["past"] = "0";
                }
                else if (pivot.SelectedIndex == 2)
                {
                    InitLaterListBox();
                    App.totalListStatus["later"] = "0";
                }
                else if (pivot.SelectedIndex > 2)
                {
                    InitCategoryListBox((PivotItem)pivot.SelectedItem);
                    App.totalListStatus[(pivot.SelectedIndex - 2).ToString()] = "0";
                }
            }
            // Runs whether or not the delete was confirmed.
            HubTileEffect.SetIsTiltEnabled(ContentGrid, true);
            // When App.appInfoTile is set, the tile data is regenerated from the current item list
            // through the scheduled task agent's Common helpers.
            if (App.appInfoTile)
            {
                mydaysScheduledTaskAgent.Common.TileStore(AddItemPage.ChangeList(App.totleItemList));
                mydaysScheduledTaskAgent.Common.TileBackground();
            }       
        }

        /// <summary>
        /// 拖动开始和拖动过程事件处理：拖动开始时，主要目的是将拖动的Hubtile置于“最上层”，保证在拖动过程中，hubtile可以被看到，所以此处将传入的sender对象做了相应的处理
        /// 拖动过程中发生改变的是hubtile的RenderTransform，此处改变水平和垂直偏移
        /// </summary>
        /// <param name="sender">sender是一个object类型 实质是一个HubTile对象，hubtile对象绑定的数据上下文是一个ItemData</param>
        /// <param name="e"></param>
        private void DragStarted(object sender, DragStartedGestureEventArgs e)
        {
            // Records the tile and the start state for every drag gesture, but only the tile
            // chosen in drag mode goes further.
            HubTile tile = sender as HubTile;
            ItemData itemdata = tile.DataContext as ItemData;
            draggingHubTile = tile;
            dragViewerStartedPoint = e.GetPosition(totlePivotScrollViewer);
            _verticalOffset = totlePivotScrollViewer.VerticalOffset;

            String key = itemdata.Key;
            if (key != this.dragTile)
            {
                return;
            }
            ApplicationBar.IsVisible = false;
            totlePivotScrollViewer.ScrollToVerticalOffset(_verticalOffset);  //解决拖动时变换pivotitem 页面崩溃问题
            // Disabling the viewer keeps it from scrolling with the finger; the timer ticks scroll
            // it instead.
            totlePivotScrollViewer.IsEnabled = false;
            // The tile's Grid row and column stay set, so moving it to the end of the children
            // changes only the drawing order, not its cell.
            ContentGrid.Children.RemoveAt(ContentGrid.Children.IndexOf(tile));  //拖动对象置于顶层
            ContentGrid.Children.Add(tile);
        }

        private void DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            HubTile tile = sender as HubTile;
            ItemData itemdata = tile.DataContext as ItemData;
            String key = itemdata.Key;
            if (key != this.dragTile)
            {
                return;
            }
            // Moves the tile by adding this event's change to its MatrixTransform offsets. A new
            // transform is assigned because the Matrix read here is a copy.
            Matrix tileMatrix = (tile.RenderTransform as MatrixTransform).Matrix;
            tileMatrix.OffsetX += e.HorizontalChange;
            tileMatrix.OffsetY += e.VerticalChange;
            tile.RenderTransform = new MatrixTransform() { Matrix = tileMatrix };

            // Finger height inside the viewer is the start Y plus the accumulated change. Below
            // ActualHeight - 40 starts the downward timer and above 52 the upward one, each
            // ticking every 500 ms. Example: viewer 600 tall, start Y 500, moved +70 gives 570 >
            // 560, so scrolling goes down.
            draggingViewerOffsetY += e.VerticalChange;
            if (dragViewerStartedPoint.Y + draggingViewerOffsetY > totlePivotScrollViewer.ActualHeight - 40)
            {
                if (dispatcherTimer == null)
                {
                    dispatcherTimer = new DispatcherTimer();
                    dispatcherTimer.Tick += new EventHandler(dispatcherTimerDown_Tick);
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                    dispatcherTimer.Start();
                }
                return;
            }
            if (dragViewerStartedPoint.Y + draggingViewerOffsetY < 52)
            {
                if (dispatcherTimer == null)
                {
                    dispatcherTimer = new DispatcherTimer();
                    dispatcherTimer.Tick += new EventHandler(dispatcherTimerUp_Tick);
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                    dispatcherTimer.Start();
                }
                return;
            }
            if (dispatcherTimer != null)  //用户向回拖动
            {
                // Back between the edges, any running timer is stopped and dropped, so scrolling
                // ends.
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
        }
        /// <summary>
        /// 拖动涉及很多方面的计算，故如何放下拖动的对象是本算法的核心
        /// 传入的e是hubtile自带的一个事件，x，y坐标用于计算拖动后的tileorder
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            /////结束水平或垂直滚动时间
            if (dispatcherTimer != null)
            {
                // The timer and the tracked tile are cleared for any drag gesture, before the key
                // check.
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
            if (draggingHubTile != null)
            {
                draggingHubTile = null;
            }
            
            HubTile tile = sender as HubTile;
            ItemData itemdata = tile.DataContext as ItemData;
            String key = itemdata.Key;
            if (key != this.dragTile)
            {
                return;
            }
            // Shows the progress indicator while the grid is rebuilt for more than 20 items. It is
            // hidden near the end of this method.
            if (App.totleItemList.Count > 20)
            {
                SystemTray.SetProgressIndicator(this, App.progInd);
            }

            // Gesture totals plus the auto-scroll distance give the drop offset from the tile's
            // starting cell.
            int deltaX = (int)e.HorizontalChange;
            int deltaY = (int)e.VerticalChange;
            deltaY += (int)draggingHubTileOffsetY;
            int tileOrder = itemdata.TileOrder;

            // Even orders sit in the left column and may only move right; odd orders may only move
            // left. Either way the move is at most one column of 173.
            if (tileOrder % 2 == 0) //左侧tile
            {
                if (deltaX < 0)
                {
                    deltaX = 0;
                }
                if (deltaX > hubTileRowHeight - 12)
                {
                    deltaX = (int)(hubTileRowHeight - 12);
                }
            }
            if (tileOrder % 2 == 1) //右侧tile
            {
                if (deltaX > 0)
                {
                    deltaX = 0;
                }
                if (deltaX < -(hubTileRowHeight - 12))
                {
                    deltaX = (int)(-(hubTileRowHeight - 12));
                }
            }
            // Keeps vertical movement inside the grid: no higher than row 0 (tileOrder / 2 rows
            // up) and no lower than the last row, (Count - 1) / 2. Example: with 7 items and order
            // 2 (row 1), deltaY stays between -173 and (3 - 1) * 173 = 346.
            if (deltaY < 0 && Math.Abs(deltaY) > (tileOrder / 2) * (hubTileRowHeight - 12))
            {
                deltaY = -(tileOrder / 2) * (int)(hubTileRowHeight - 12);
            }
            if (deltaY > 0 && deltaY > ((App.totleItemList.Count - 1) / 2 - tileOrder / 2) * (hubTileRowHeight - 12))
            {
                deltaY = ((App.totleItemList.Count - 1) / 2 - tileOrder / 2) * (int)(hubTileRowHeight - 12);
            }
            ChangeTileOrder(deltaX, deltaY, App.totleItemList, key);  // 重新排列 tileorder
            CreateAllHubTiles();  // 调此函数重新绘制ui界面

            // Refills the grid from the rebuilt tiles, which CreateAllHubTiles has put in the new
            // TileOrder, and then saves that order.
            InitTotlePivot();
            App.SaveOrderedItems();
            // Leaves drag mode: the viewer scrolls again, dragTile is cleared, the pivot items
            // come back and the offsets are reset for the next drag.
            totlePivotScrollViewer.IsEnabled = true;
            dragTile = ""; 
            RestoreControls();
            SystemTray.SetProgressIndicator(this, null);
            draggingHubTileOffsetY = 0;
            draggingViewerOffsetY = 0;
            ApplicationBar.IsVisible = true;
            HubTileEffect.SetIsTiltEnabled(ContentGrid, true);
        }

        private void dispatcherTimerUp_Tick(object sender, EventArgs e)
        {
            // Scrolls up one step and moves the tile up by the same amount, so it stays under the
            // finger. The step comes from GetTimerScrollHeight, capped at the distance left to the
            // top. Example: offset 400 gives 400 % 185 = 30, then steps of 185 from 370.
            if (draggingHubTile != null)
            {
                double currentOffset = totlePivotScrollViewer.VerticalOffset;
                double timerScrollHeight = GetTimerScrollHeight(currentOffset);
                if (currentOffset < timerScrollHeight)
                {
                    timerScrollHeight = currentOffset;
                }

                totlePivotScrollViewer.ScrollToVerticalOffset(totlePivotScrollViewer.VerticalOffset - timerScrollHeight);

                Matrix tileMatrix = (draggingHubTile.RenderTransform as MatrixTransform).Matrix;
                tileMatrix.OffsetY -= timerScrollHeight;
                draggingHubTile.RenderTransform = new MatrixTransform() { Matrix = tileMatrix };
                draggingHubTileOffsetY -= timerScrollHeight;
            }
        }

        private void dispatcherTimerDown_Tick(object sender, EventArgs e)
        {
            if (draggingHubTile != null)
            {
                // Works like the upward tick, with the remaining distance taken as grid height
                // minus offset minus viewport height, so scrolling stops at the bottom.
                double currentOffset = ContentGrid.ActualHeight - totlePivotScrollViewer.VerticalOffset - totlePivotScrollViewer.ActualHeight;
                double timerScrollHeight = GetTimerScrollHeight(currentOffset);
                if (currentOffset < timerScrollHeight)
                {
                    timerScrollHeight = currentOffset;
                }

                totlePivotScrollViewer.ScrollToVerticalOffset(totlePivotScrollViewer.VerticalOffset + timerScrollHeight);

                Matrix tileMatrix = (draggingHubTile.RenderTransform as MatrixTransform).Matrix;
                tileMatrix.OffsetY += timerScrollHeight;
                draggingHubTile.RenderTransform = new MatrixTransform() { Matrix = tileMatrix };
                draggingHubTileOffsetY += timerScrollHeight;
            }
        }

        private void pivot_Tap(object sender, GestureEventArgs e)
        {
            // Any tap on the pivot in drag mode cancels the mode without reordering.
            if (dragTile != "")
            {
                RevertDragAnimation();
                HubTileEffect.SetIsTiltEnabled(ContentGrid, true);
            }
        }
/// <summary>
/// ui界面切换触发的事件，需要根据存储key和数字代号的哈希表判断是否需要刷新，因为切换页面即调用此方法加载小区域的数据，性能优化
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
        private void pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (pivot.SelectedIndex == 0 && App.totalListStatus["all"] == "1")//index 为当前页码数    SelectedIndex是当前页面的页码 ,0在最左侧，大-》右侧
            {
                InitTotlePivot();
                App.totalListStatus["all"] = "0";
            }
            else if (pivot.SelectedIndex == 1 && App.totalListStatus["past"] == "1")
            {
                InitPastListBox();
                App.totalListStatus["past"] = "0";
            }
            else if (pivot.SelectedIndex == 2 && App.totalListStatus["later"] == "1")
            {
                InitLaterListBox();
                App.totalListStatus["later"] = "0";
            }
            else if (pivot.SelectedIndex > 2)
            {
                if (App.totalListStatus[(pivot.SelectedIndex - 2).ToString()] == "1")
                {
                    InitCategoryListBox((PivotItem)pivot.SelectedItem);
                    App.totalListStatus[(pivot.SelectedIndex - 2).ToString()] = "0";
                }
            }

            // The full application bar shows only on the overview; other pages minimize it.
            if (pivot.SelectedIndex == 0)
            {
                ApplicationBar.Mode = ApplicationBarMode.Default;
            }
            else
            {
                ApplicationBar.Mode = ApplicationBarMode.Minimized;
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Drag mode manages the bar itself, so opening or closing a menu then leaves the bar
            // alone.
            if (dragTile == "")
            {
                ApplicationBar.IsVisible = false;
            }
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            if (dragTile == "")
            {
                ApplicationBar.IsVisible = true;
            }
        }

        #region Initialize pivotItems

        //   重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!重要方法!!!!
        /// <summary>
        /// 总览页面的初始化
        /// </summary>
        private void InitTotlePivot()
        {
            // The grid is detached from the viewer, emptied and refilled, then attached again.
            totlePivotScrollViewer.Content = null;
            ContentGrid.Children.Clear();
            ContentGrid.RowDefinitions.Add(new RowDefinition());
            for (int i = 0; i < App.totleHubTileList.Count; i++)
            {
                App.totleHubTileList[i].Margin = new Thickness(12, 12, 0, 0);
                App.totleHubTileList[i].Opacity = 1;
                // An App.tileStyle of "0" picks HubTileStyle; any other value picks
                // HubTileStyleYMWD.
                if (App.tileStyle == "0")
                {
                    App.totleHubTileList[i].Style = (Style)Resources["HubTileStyle"];
                }
                else 
                {
                    App.totleHubTileList[i].Style = (Style)Resources["HubTileStyleYMWD"];
                }

                // Removed first, so a tile kept through several rebuilds runs the handler once a tap.
                App.totleHubTileList[i].Tap -= new EventHandler<GestureEventArgs>(HubTile_Tap);
                App.totleHubTileList[i].Tap += new EventHandler<GestureEventArgs>(HubTile_Tap);
                // Drag handlers are attached here only to the tile matching App.newOrModifiedKey,
                // or while App.IsTombstoning is "1". newOrModifiedKey is cleared on a match, and
                // IsTombstoning is reset on the first tile it applies to.
                if ((App.newOrModifiedKey != null && App.newOrModifiedKey == (string)App.totleHubTileList[i].Tag) || App.IsTombstoning == "1")
                {
                    GestureListener gestureListener = GestureService.GetGestureListener(App.totleHubTileList[i]);
                    gestureListener.DragStarted += new EventHandler<DragStartedGestureEventArgs>(DragStarted);
                    gestureListener.DragDelta += new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                    gestureListener.DragCompleted += new EventHandler<DragCompletedGestureEventArgs>(DragCompleted);
                    App.newOrModifiedKey = null;
                    if (App.IsTombstoning == "1")
                    {
                        App.IsTombstoning = null;
                    }
                }

                // Tiles fill two columns, left to right, by their position: row = count / 2 and
                // column = count % 2, and a new row is added whenever a row starts. Example: the
                // fifth tile (count 4) goes to row 2, column 0.
                int row = ContentGrid.Children.Count / 2;
                int column = ContentGrid.Children.Count % 2;
                if (column == 0)
                {
                    ContentGrid.RowDefinitions.Add(new RowDefinition());
                }
                App.totleHubTileList[i].SetValue(Grid.RowProperty, row);
                App.totleHubTileList[i].SetValue(Grid.ColumnProperty, column);
                ContentGrid.Children.Add(App.totleHubTileList[i]);
            }                    
            totlePivotScrollViewer.Content = ContentGrid;
        }

        
        
        /// <summary>
        /// 创建总览页面的hubtile，tile的数量等于total list的个数
        /// </summary>
        private void CreateAllHubTiles()
        {
            // Sorting first makes list position match TileOrder, which the grid layout and
            // ChangeTileOrder use as an index.
            ResortedByTileOrder(App.totleItemList);
            App.CreateAllHubTiles(App.totleItemList);
            // Every new tile gets the three drag handlers; the handlers ignore any tile that is
            // not dragTile.
            for (int i = 0; i < App.totleHubTileList.Count; i++)
            {
                GestureListener gestureListener = GestureService.GetGestureListener(App.totleHubTileList[i]);
                gestureListener.DragStarted += new EventHandler<DragStartedGestureEventArgs>(DragStarted);
                gestureListener.DragDelta += new EventHandler<DragDeltaGestureEventArgs>(DragDelta);
                gestureListener.DragCompleted += new EventHandler<DragCompletedGestureEventArgs>(DragCompleted);
            }
        }

        /// <summary>
        /// 创建过去页面的listbox，listbox的数量为total items的过去项个数
        /// </summary>
        private void InitPastListBox()
        {
            // Past means a done date on or before today at midnight, so items due today appear
            // here and not in the later list.
            List<ItemData> _dateList = new List<ItemData>();
            for (int i = 0; i < App.totleItemList.Count; i++)
            {
                if (DateTime.Parse(App.totleItemList[i].DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
                {
                    _dateList.Add(App.totleItemList[i]);
                }
            }
            // App.sortBy picks the order: DoneDay puts the latest done date first, UpdateDay the
            // oldest update first, and any other value sorts by DaysCount ascending.
            if (App.sortBy.Equals((App.SortOrder.DoneDay).ToString()))
            {
                ResortedByDoneDate(_dateList);
            }
            else if (App.sortBy.Equals((App.SortOrder.UpdateDay).ToString()))
            {
                ResortedByUpdateDate(_dateList);
            }
            else
            {
                ResortedByDaysCount(_dateList);
            }
            PastDateListBox.ItemsSource = _dateList;
            // The template size follows the largest DaysCount: Normal below 100, Middle from 100
            // to 9999, Large at 10000 or more. An empty list gives 0 and so Normal.
            int _maxDaysCount = GetMaxDaysCount(_dateList);

            // A background of #FF000000 uses the plain templates; any other background uses the
            // White variants.
            if (Resources["PhoneBackgroundColor"].ToString() == "#FF000000")
            {
                if (_maxDaysCount < 100)
                {
                    PastDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateNormal"];
                }
                else if (_maxDaysCount >= 100 && _maxDaysCount < 10000)
                {
                    PastDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateMiddle"];
                }
                else
                {
                    PastDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateLarge"];
                }
            }
            else
            {
                if (_maxDaysCount < 100)
                {
                    PastDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateNormalWhite"];
                }
                else if (_maxDaysCount >= 100 && _maxDaysCount < 10000)
                {
                    PastDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateMiddleWhite"];
                }
                else
                {
                    PastDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateLargeWhite"];
                }
            }
        }

        /// <summary>
        /// Works like InitPastListBox, but for items whose done date is after today.
        /// </summary>
        private void InitLaterListBox()
        {
            List<ItemData> _dateList = new List<ItemData>();
            for (int i = 0; i < App.totleItemList.Count; i++)
            {
                if (DateTime.Parse(App.totleItemList[i].DoneDate) > DateTime.Parse(DateTime.Now.ToShortDateString()))
                {
                    _dateList.Add(App.totleItemList[i]);
                }
            }
            if (App.sortBy.Equals((App.SortOrder.DoneDay).ToString()))
            {
                ResortedByDoneDate(_dateList);
            }
            else if (App.sortBy.Equals((App.SortOrder.UpdateDay).ToString()))
            {
                ResortedByUpdateDate(_dateList);
            }
            else
            {
                ResortedByDaysCount(_dateList);
            }
            LaterDateListBox.ItemsSource = _dateList;
            int _maxDaysCount = GetMaxDaysCount(_dateList);
            if (Resources["PhoneBackgroundColor"].ToString() == "#FF000000")
            {
                if (_maxDaysCount < 100)
                {
                    LaterDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateNormal"];
                }
                else if (_maxDaysCount >= 100 && _maxDaysCount < 10000)
                {
                    LaterDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateMiddle"];
                }
                else
                {
                    LaterDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateLarge"];
                }
            }
            else
            {
                if (_maxDaysCount < 100)
                {
                    LaterDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateNormalWhite"];
                }
                else if (_maxDaysCount >= 100 && _maxDaysCount < 10000)
                {
                    LaterDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateMiddleWhite"];
                }
                else
                {
                    LaterDateListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateLargeWhite"];
                }
            }
        }

        private void InitCategoryListBox(PivotItem selectedPivotItem)
        {
            List<ItemData> _dateList = new List<ItemData>();
            string category = "";
            string pivotItemHead = selectedPivotItem.Header.ToString();
            
            // Maps the pivot header back to a category code by name, and the last match wins. With
            // no match the code stays empty, so only items with an empty Category are shown.
            for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
            {
                if (CategoryList.GetCategoryList()[i].Name == pivotItemHead)
                {
                    category = CategoryList.GetCategoryList()[i].Code;
                }
            }
            _dateList = GetItemListByCategory(category);
            if (App.sortBy.Equals((App.SortOrder.DoneDay).ToString()))
            {
                ResortedByDoneDate(_dateList);
            }
            else if (App.sortBy.Equals((App.SortOrder.UpdateDay).ToString()))
            {
                ResortedByUpdateDate(_dateList);
            }
            else
            {
                ResortedByDaysCount(_dateList);
            }
            // This is the ListBox created for this pivot item in CreateCategoryPivotItems.
            ListBox categoryListBox = selectedPivotItem.Content as ListBox;
            int _maxDaysCount = GetMaxDaysCount(_dateList);
            if (Resources["PhoneBackgroundColor"].ToString() == "#FF000000")
            {
                if (_maxDaysCount < 100)
                {
                    categoryListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateNormal"];
                }
                else if (_maxDaysCount >= 100 && _maxDaysCount < 10000)
                {
                    categoryListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateMiddle"];
                }
                else
                {
                    categoryListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateLarge"];
                }
            }
            else
            {
                if (_maxDaysCount < 100)
                {
                    categoryListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateNormalWhite"];
                }
                else if (_maxDaysCount >= 100 && _maxDaysCount < 10000)
                {
                    categoryListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateMiddleWhite"];
                }
                else
                {
                    categoryListBox.ItemTemplate = (DataTemplate)Resources["ListItemTemplateLargeWhite"];
                }
            }
            categoryListBox.ItemsSource = _dateList;
            // Removed before it is added, so after any number of refreshes a tap runs it once.
            categoryListBox.Tap -= new EventHandler<GestureEventArgs>(categoryListBox_Tap);
            categoryListBox.Tap += new EventHandler<GestureEventArgs>(categoryListBox_Tap);
        }

        private void CreateCategoryPivotItems()
        {
            // Appends one pivot item with an empty ListBox for each CategoryList entry after the
            // three fixed pages, so pivot index 3 + n shows category n.
            for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
            {
                PivotItem categoryPivotItem = new PivotItem();
                categoryPivotItem.Header = CategoryList.GetCategoryList()[i].Name;
                ListBox categoryListBox = new ListBox();
                categoryPivotItem.Content = categoryListBox;
                pivot.Items.Add(categoryPivotItem);
            }
        }
       
        public List<ItemData> GetItemListByCategory(string category)
        {
            // Returns a new list of the shared items whose Category equals the given code, in list
            // order. The list is empty when none match.
            List<ItemData> dataList = new List<ItemData>();
            for (int i = 0; i < App.totleItemList.Count; i++)
            {
                if (App.totleItemList[i].Category == category)
                {
                    dataList.Add(App.totleItemList[i]);
                }
            }
            return dataList;
        }
        #endregion

        /// <summary>
        /// 创建应用程序栏：设置按钮和新建按钮
        /// </summary>
        private void BuildApplicationBar()
        {
            // Builds a half-transparent bar with two icon buttons, settings then new item.
            this.ApplicationBar = new ApplicationBar();
              
            ApplicationBarIconButton settingsButton = new ApplicationBarIconButton(new Uri("/icons/appbar.feature.settings.rest.png", UriKind.Relative));
            settingsButton.Text = AppResources.SettingsStr;
            settingsButton.Click += new EventHandler(SettingsAppBarButton_Click);
            this.ApplicationBar.Buttons.Add(settingsButton);
            ApplicationBarIconButton addNewButton = new ApplicationBarIconButton(new Uri("/icons/appbar.pensil.png", UriKind.Relative));
            addNewButton.Text = AppResources.AddStr;
            addNewButton.Click += new EventHandler(AddAppBarButton_Click);
            this.ApplicationBar.Buttons.Add(addNewButton);
            this.ApplicationBar.Opacity = 0.5;
        }

        #region Item sorting methods

        private void ResortedByUpdateDate(List<ItemData> dataList)
        {
            // Exchange sort in place: each position i is swapped with any later item that should
            // come before it. It is O(n²) and not stable, and puts the earliest UpdateDate first.
            for (int i = 0; i < dataList.Count - 1; i++)
            {
                for (int j = i + 1; j < dataList.Count; j++)
                {
                    if (DateTime.Parse(dataList[i].UpdateDate) > DateTime.Parse(dataList[j].UpdateDate))
                    {
                        ItemData tempItemData = dataList[j];
                        dataList[j] = dataList[i];
                        dataList[i] = tempItemData;
                    }
                }
            }
        }

        private void ResortedByDoneDate(List<ItemData> dataList)
        {
            // The same exchange sort, with the latest DoneDate first.
            for (int i = 0; i < dataList.Count - 1; i++)
            {
                for (int j = i + 1; j < dataList.Count; j++)
                {
                    if (DateTime.Parse(dataList[i].DoneDate) < DateTime.Parse(dataList[j].DoneDate))
                    {
                        ItemData tempItemData = dataList[j];
                        dataList[j] = dataList[i];
                        dataList[i] = tempItemData;
                    }
                }
            }
        }

        private void ResortedByDaysCount(List<ItemData> dataList)
        {
            // The same exchange sort by DaysCount parsed as int, smallest first.
            for (int i = 0; i < dataList.Count - 1; i++)
            {
                for (int j = i + 1; j < dataList.Count; j++)
                {
                    if (int.Parse(dataList[i].DaysCount) > int.Parse(dataList[j].DaysCount))
                    {
                        ItemData tempItemData = dataList[j];
                        dataList[j] = dataList[i];
                        dataList[i] = tempItemData;
                    }
                }
            }
        }

        private void ResortedByTileOrder(List<ItemData> dataList)
        {
            // The same exchange sort by TileOrder, smallest first.
            for (int i = 0; i < dataList.Count - 1; i++)
            {
                for (int j = i + 1; j < dataList.Count; j++)
                {
                    if (dataList[i].TileOrder > dataList[j].TileOrder)
                    {
                        ItemData tempItemData = dataList[j];
                        dataList[j] = dataList[i];
                        dataList[i] = tempItemData;
                    }
                }
            }
        }
        #endregion

        #region Drag related methods
        private void ChangeTileOrder(int x, int y, List<ItemData> dataList, string key)
        {
            int deltaOrder = 0;
            // Movements under 100 in both directions leave the order unchanged.
            if (Math.Abs(x) < 100 && Math.Abs(y) < 100)
            {
                return;
            }
            // Each full 173 of y is one row (2 orders) and each full 100 of x one column; a
            // leftover y of 100 or more counts as one more row. Integer division truncates toward
            // zero. Example: x = 150, y = 400 gives 2*2 + 1 + 2*(54/100) = 5.
            deltaOrder = 2 * (y / (int)(hubTileRowHeight - 12)) + (x / 100) + 2 * ((y % (int)(hubTileRowHeight - 12)) / 100);  //判断拖动之后的位置相对之前拖动位置序号偏差
            for (int i = 0; i < dataList.Count; i++)
            {
                if (dataList[i].Key == key)
                {
                    if (Math.Abs(i + deltaOrder) == dataList.Count)  //如果最右下角的方块被拖动，根据情况对偏差值减1
                    {
                        if (deltaOrder > 0)
                        {
                            deltaOrder -= 1;
                        }
                        if (deltaOrder < 0)
                        {
                            deltaOrder += 1;
                        }
                    }
                    // Items between the old and new positions shift one step toward the gap, and
                    // the dragged item takes the target order; the list itself is not reordered
                    // here. Example: i = 1, deltaOrder = 3: the items at 2, 3 and 4 drop by one,
                    // and the item at 1 gets order 4.
                    if (Math.Abs(i + deltaOrder) < dataList.Count)
                    {
                        if (deltaOrder > 0)
                        {
                            for (int j = i + 1; j <= i + deltaOrder; j++)
                            {
                                dataList[j].TileOrder -= 1;
                            }
                            dataList[i].TileOrder += deltaOrder;
                        }
                        else if (deltaOrder < 0)
                        {
                            for (int j = i - 1; j >= i + deltaOrder; j--)
                            {
                                dataList[j].TileOrder += 1;
                            }
                            dataList[i].TileOrder += deltaOrder;
                        }
                    }
                    // Only the first matching key is handled; an unknown key changes nothing.
                    return;
                }
            }
        }
        #endregion

        private int GetMaxDaysCount(List<ItemData> dataList)
        {
            // Returns the largest DaysCount parsed as int. It is 0 for an empty list or when every
            // value is 0 or below.
            int maxDaysCount = 0;
            for (int i = 0; i < dataList.Count; i++)
            {
                if (maxDaysCount < int.Parse(dataList[i].DaysCount))
                {
                    maxDaysCount = int.Parse(dataList[i].DaysCount);
                }
            }
            return maxDaysCount;
        }

        #region Animation
        private void DragAnimation(string tileKey, double from, double to)
        {
            TimeSpan backgroundOpacitySpan = TimeSpan.FromSeconds(0.01);
            IEasingFunction backgroundOpacityEase;
            ExponentialEase ee = new ExponentialEase();
            ee.EasingMode = EasingMode.EaseInOut;
            backgroundOpacityEase = ee;

            // Every tile is set to full opacity first. Each tile other than tileKey then gets its
            // own 0.01 s storyboard animating Opacity from "from" to "to", so the moving tile
            // stays fully visible.
            for (int i = 0; i < ContentGrid.Children.Count; i++)
            {
                HubTile itemTile = ContentGrid.Children[i] as HubTile;
                itemTile.Opacity = 1;
                string hubTileKey = (itemTile.DataContext as ItemData).Key;
                if (hubTileKey == tileKey)
                {
                    continue;
                }

                _backgroundOpacityStoryboard = new Storyboard();
                DoubleAnimation backgroundOpacityAnimation = new DoubleAnimation
                {
                    From = from,
                    To = to,
                    Duration = backgroundOpacitySpan,
                    EasingFunction = backgroundOpacityEase
                };

                Storyboard.SetTarget(backgroundOpacityAnimation, itemTile);
                Storyboard.SetTargetProperty(backgroundOpacityAnimation, new PropertyPath(OpacityProperty));
                
                _backgroundOpacityStoryboard.Children.Add(backgroundOpacityAnimation);
                _backgroundOpacityStoryboard.Begin();

                _backgroundOpacityStoryboard = null;
            }
            // Tilt stays off until drag mode ends.
            HubTileEffect.SetIsTiltEnabled(ContentGrid, false);
        }

        private void RevertDragAnimation()
        {
            // Leaves drag mode without reordering and sets each tile's Opacity back to 1. It needs
            // SaveAndRemoveControls to have run, because RestoreControls reads _savedItems;
            // callers check dragTile first.
            dragTile = "";
            RestoreControls();
            for (int i = 0; i < ContentGrid.Children.Count; i++)
            {
                HubTile itemTile = ContentGrid.Children[i] as HubTile;
                itemTile.Opacity = 1;
            }
        }
        #endregion

        #region Remove pivot items and restore them
        ///<summary>
        ///拖动模式下暂时移除总览页以外的pivotitem，并隐藏ApplicationBar
        /// </summary>
        private void SaveAndRemoveControls()
        {
            // Copies all items first, then removes from the end down to index 1. Index 0, the
            // overview, stays, and the indexes still to be removed do not shift.
            _savedItems = new PivotItem[pivot.Items.Count];
            pivot.Items.CopyTo(_savedItems, 0);

            for (int i = (pivot.Items.Count - 1); i > 0; i--)
            {
                pivot.Items.RemoveAt(i);
            }
            ApplicationBar.IsVisible = false;
        }

        private void RestoreControls()
        {
            // Re-adds the saved items after the overview in their saved order and shows the
            // application bar.
            for (int i = 1; i < _savedItems.Length; i++)
            {
                pivot.Items.Add(_savedItems[i]);
            }
            _savedItems = null;
            ApplicationBar.IsVisible = true;
        }
        #endregion
/// <summary>
/// 当启动模式成功，需要加载下上几个页码的数据时，此方法会判断该值是否大于20个tile.大于显示进程条形式，优化启动体验
/// </summary>
/// <param name="pivotNum"></param>
/// <returns></returns>
        private int GetPivotitemsTileNum(int pivotNum)
        {
            // Counts the items the given page would show, using the same past and later test as
            // the lists. Page 3 + n counts category n of CategoryList.
            int pivotitemsTileNum = 0;
            if (pivotNum == 0)
            {
                pivotitemsTileNum = App.totleItemList.Count;
            }
            else if (pivotNum == 1)
            {
                for (int i = 0; i < App.totleItemList.Count; i++)
                {
                    if (DateTime.Parse(App.totleItemList[i].DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
                    {
                        pivotitemsTileNum++;
                    }
                }
            }
            else if (pivotNum == 2)
            {
                for (int i = 0; i < App.totleItemList.Count; i++)
                {
                    if (DateTime.Parse(App.totleItemList[i].DoneDate) > DateTime.Parse(DateTime.Now.ToShortDateString()))
                    {
                        pivotitemsTileNum++;
                    }
                }
            }
            else
            {
                for (int i = 0; i < App.totleItemList.Count; i++)
                {
                    if (App.totleItemList[i].Category == CategoryList.GetCategoryList()[pivotNum - 3].Code)
                    {
                        pivotitemsTileNum++;
                    }
                }
            }
            return pivotitemsTileNum;
        }

        private double GetTimerScrollHeight(double remaining)
        {
            double scrollHeight = 0;
            // Returns the part of remaining beyond a whole multiple of 185, or a full 185 when
            // remaining is already aligned, so repeated steps snap scrolling to row boundaries.
            // Callers cap it at remaining. Example: 500 gives 130, then 370 gives 185.
            scrollHeight = (remaining) % hubTileRowHeight;
            if (scrollHeight == 0)
            {
                scrollHeight = hubTileRowHeight;
            }
            return scrollHeight;
        }

    }
}
