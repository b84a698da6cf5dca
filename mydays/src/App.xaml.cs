/*
 * Loads, keeps and saves the app's list of dated items and drives the phone's primary tile,
 * background agent and weekly reminder around the application lifecycle. On launch, settings come
 * from IsolatedStorageSettings and items come either from a single serialized Data.xml or from
 * older one-file-per-item XML files. Every deactivation or close rewrites Data.xml, which removes
 * the per-item files. Tombstoning copies the static state into PhoneApplicationService.State, and
 * RestoreApplicationState reads it back, falling back to storage. Pages share the static members,
 * and CreateAllHubTiles turns the item list into HubTile controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml;

using System.IO;
using System.Linq;
using System.Windows.Media.Animation;

using Microsoft.Phone.Scheduler;

using mydays.Resources;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Microsoft.Live;

namespace mydays
{
    public partial class App : Application
    {
        /// <summary>
        /// Set when loading items fails. SaveOrderedItems reads it so that an empty list left by a
        /// failed load does not overwrite the stored data.
        /// </summary>
        public static Boolean exceptionFlag = false;

        /// <summary>
        /// Keys into PhoneApplicationService.State, written by SaveApplicationState and read by
        /// RestoreApplicationState. Both methods must use the same strings.
        /// </summary>
        private const string sortByState = "sortByState";
        private const string tileStyleState = "tileStyleState";
        private const string backgroundTaskState = "backgroundTaskState";
        private const string appInfoTileState = "appInfoTileState";
        private const string selectedItemDataState = "selectedItemDataState";

        /// <summary>
        /// Names under which the agent and reminder are registered with ScheduledActionService.
        /// Find, Add and Remove must all use the same names.
        /// </summary>
        private string periodicTaskName = "PeriodicAgent";
        private string remiderName = "mydaysRemider";
        private PeriodicTask periodicTask;

        public static ItemData selectedItemData { get; set; }

        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Shared item list, filled by the loaders and by RestoreApplicationState and written out
        /// by SaveOrderedItems. The loaders can replace the list object, so keep no long-lived
        /// reference to an earlier instance.
        /// </summary>
        public static List<ItemData> totleItemList { get; set; }
        public static List<HubTile> totleHubTileList { get; set; }

        /// <summary>
        /// True when the user wants the periodic agent and reminder. On launch it mirrors whether
        /// the agent is already scheduled, and it drops to false when scheduling fails.
        /// </summary>
        public static Boolean backgroundTask { get; set; }
        public static Boolean appInfoTile { get; set; }
        public static string tileStyle { get; set; }
        public static string sortBy { get; set; }
        /// <summary>
        /// A single indeterminate "Loading..." indicator shared by all pages. The constructor
        /// configures it.
        /// </summary>
        public static ProgressIndicator progInd = new ProgressIndicator();

        public static Boolean isCanceledBack { get; set; }

        public static Dictionary<string, string> totalListStatus { get; set; }

        public static string newOrModifiedKey { get; set; }

        public static string IsTombstoning { get; set; }

        private static LiveConnectSession session = null;

        public static LiveConnectSession Session
        {
            get { return session; }
            set { session = value; }
        }

        public static Boolean IsRestored { get; set; }

        /// <summary>
        /// The exception handler is attached before InitializeComponent, so failures during the
        /// rest of construction also reach it.
        /// </summary>
        public App()
        {
            progInd.IsIndeterminate = true;
            progInd.Text = "Loading...";
            progInd.IsVisible = true;

            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Disable the application idle detection by setting the UserIdleDetectionMode property of the
                // application's PhoneApplicationService object to Disabled.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

            // Language display initialization
            RootFrame.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// Makes sure totleItemList exists and is empty before either loader runs, so their catch
        /// blocks can call Clear without a null check. The presence of Data.xml selects the storage
        /// format: once SaveOrderedItems has run, the file exists and the old per-item files are
        /// gone.
        /// </summary>
        private void GetTotleItemList(string badgeKey)
        {
            if (totleItemList == null)
            {
                totleItemList = new List<ItemData>();
            }
            else
            {
                totleItemList.Clear();
            }

            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoStore.FileExists("Data.xml"))
                {
                    GetTotleItemListNew(badgeKey);
                    return;
                }
                else
                {
                    GetTotleItemListOld(badgeKey);
                    return;
                }
            }
        }

        /// <summary>
        /// Reads the older storage format, one XML file per item. The item's name is the file name
        /// without its extension, for example "abc.xml" gives "abc". Any exception discards
        /// everything loaded so far and sets exceptionFlag.
        /// </summary>
        private void GetTotleItemListOld(string badgeKey)
        {
            try
            {
                // Counts only the items actually added. It gives a fallback tile order, so the
                // third loaded item without a tileOrder attribute gets order 2.
                int i = 0;
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    foreach (string fileName in isoStore.GetFileNames("*.xml"))
                    {
                        if (fileName != "__ApplicationSettings" && fileName != "Data.xml")
                        {
                            var name = fileName.Substring(0, fileName.IndexOf(".xml"));

                            ItemData itemData = new ItemData(name);

                            using (var isoFileStream = isoStore.OpenFile(fileName, FileMode.Open))
                            using (var isoFileReader = new StreamReader(isoFileStream))
                            {
                                var xml = XElement.Parse(isoFileReader.ReadToEnd());

                                if (xml.Name.LocalName != null)
                                {
                                    var contAttr = xml.Attribute("content");
                                    var fromAttr = xml.Attribute("startFrom");
                                    var doneAttr = xml.Attribute("doneDate");
                                    var madeAttr = xml.Attribute("makeDate");
                                    var updateAttr = xml.Attribute("updateDate");
                                    var orderAttr = xml.Attribute("tileOrder");
                                    var cateAttr = xml.Attribute("category");

                                    // Only roots carrying a content attribute become items, and
                                    // skipped files do not advance the counter. A missing
                                    // startFrom, doneDate, makeDate or updateDate attribute
                                    // throws, and the catch below drops the whole list.
                                    if (contAttr != null)
                                    {
                                        itemData.StartFrom = fromAttr.Value;
                                        itemData.Content = contAttr.Value;
                                        itemData.DoneDate = doneAttr.Value;
                                        itemData.MakeDate = madeAttr.Value;
                                        itemData.UpdateDate = updateAttr.Value;
                                        if (orderAttr == null)
                                        {
                                            itemData.TileOrder = i;
                                        }
                                        else
                                        {
                                            itemData.TileOrder = int.Parse(orderAttr.Value);
                                        }

                                        if (cateAttr == null)
                                        {
                                            // Items saved without a category fall into category
                                            // "1".
                                            itemData.Category = "1";
                                        }
                                        else
                                        {
                                            itemData.Category = cateAttr.Value;
                                        }

                                        // badgeKey is the stored key of the item shown on the
                                        // Start tile. That item gets its pin marker and the
                                        // primary tile is redrawn from it. Every other item is
                                        // unmarked.
                                        if (itemData.Key == badgeKey)
                                        {
                                            itemData.PinVisibility = Visibility.Visible;
                                            UpdateStartTile(itemData, false);
                                        }
                                        else
                                        {
                                            itemData.PinVisibility = Visibility.Collapsed;
                                        }

                                        totleItemList.Add(itemData);

                                        i++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                MessageBox.Show(AppResources.GetTotleItemListErr, "", MessageBoxButton.OK);
                totleItemList.Clear();
                exceptionFlag = true;
            }
        }

        /// <summary>
        /// Reads the newer format: the whole list serialized as List&lt;ItemData&gt; in Data.xml.
        /// Deserialization replaces the list object created by GetTotleItemList. On failure the
        /// error is shown, the list is emptied and exceptionFlag is set. The pin pass below then
        /// runs over an empty list.
        /// </summary>
        private void GetTotleItemListNew(string badgeKey)
        {
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream fileStream = isoStore.OpenFile("Data.xml", FileMode.Open))
                    {
                        XmlSerializer deserializer = new XmlSerializer(typeof(List<ItemData>));
                        totleItemList = (List<ItemData>)deserializer.Deserialize(fileStream);
                    }
                }
            }
            catch
            {
                MessageBox.Show(AppResources.GetTotleItemListErr, "", MessageBoxButton.OK);
                totleItemList.Clear();
                exceptionFlag = true;
            }

            // Marks only the item whose Key equals badgeKey and redraws the primary tile from it.
            // When badgeKey is null or matches nothing, every item stays unmarked and the tile is
            // left as it was.
            for (int i = 0; i < totleItemList.Count; i++)
            {
                if (totleItemList[i].Key == badgeKey)
                {
                    totleItemList[i].PinVisibility = Visibility.Visible;
                    UpdateStartTile(totleItemList[i], false);
                }
                else
                {
                    totleItemList[i].PinVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Rewrites the app's primary tile, which is the first entry of ShellTile.ActiveTiles. With
        /// isClear the back face is emptied and the title reset, and data is not read. Otherwise
        /// the back shows the item's text and count, with the item's done date as back title.
        /// </summary>
        public static void UpdateStartTile(ItemData data, Boolean isClear)
        {
            ShellTile m_shell = ShellTile.ActiveTiles.First();
            if (m_shell != null)
            {
                StandardTileData m_data = new StandardTileData();
                if (isClear)
                {
                    m_data.BackTitle = "";
                    m_data.BackContent = "";
                    m_data.Title = "my days";
                    // An empty relative Uri removes the back background image.
                    m_data.BackBackgroundImage = new Uri("", UriKind.Relative);
                }
                else
                {
                    // Compares the done date with today at midnight, because today's short date
                    // string parses back to 00:00. A done date of today or earlier takes the
                    // "from"/past texts, and a later date takes the "to"/later texts.
                    if (DateTime.Parse(data.DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
                    {
                        // tileStyle "0" shows a plain day count followed by the day suffix. Any
                        // other value shows the YMWDCount text instead.
                        if (tileStyle == "0")
                        {
                            m_data.BackContent = AppResources.FromStr1 + data.Content + AppResources.FromStr2 + "\n" + data.DaysCount + AppResources.DayStr;
                        }
                        else
                        {
                            m_data.BackContent = AppResources.FromStr1 + data.Content + AppResources.FromStr2 + "\n" + data.YMWDCount;
                        }

                        // When appInfoTile is true, Title stays null, and ShellTile.Update leaves
                        // a null property of the tile as it was.
                        if (!appInfoTile)
                        {
                            m_data.Title = AppResources.TilePastStr + data.DaysCount + AppResources.DayStr;
                        }
                    }
                    else
                    {
                        if (tileStyle == "0")
                        {
                            m_data.BackContent = AppResources.ToStr1 + data.Content + AppResources.ToStr2 + "\n" + data.DaysCount + AppResources.DayStr;
                        }
                        else
                        {
                            m_data.BackContent = AppResources.ToStr1 + data.Content + AppResources.ToStr2 + "\n" + data.YMWDCount;
                        }

                        if (!appInfoTile)
                        {
                            m_data.Title = AppResources.TileLaterStr + data.DaysCount + AppResources.DayStr;
                        }
                    }
                    m_data.BackTitle = (DateTime.Parse(data.DoneDate)).ToShortDateString();
                    m_data.BackBackgroundImage = new Uri("/BackBackground.png", UriKind.Relative);
                }
                m_shell.Update(m_data);
            }
        }

        /// <summary>
        /// Writes the whole list to Data.xml, replacing any earlier file, then deletes every other
        /// .xml file. This migrates the per-item format to the single file. The deletion runs only
        /// after serialization succeeds, because any exception jumps to the catch before it.
        /// </summary>
        public static void SaveOrderedItems()
        {
            try
            {
                // After a failed load the list is empty. Saving it would replace the user's data
                // with nothing, so the write is skipped.
                if (exceptionFlag && totleItemList.Count == 0)
                    return;

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream fileStream = isoStore.OpenFile("Data.xml", FileMode.Create))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(List<ItemData>));
                        using (XmlWriter writer = XmlWriter.Create(fileStream, settings))
                        {
                            serializer.Serialize(writer, totleItemList);
                        }
                    }

                    // Only the settings file and Data.xml survive this loop. From then on
                    // GetTotleItemList always takes the Data.xml path.
                    foreach (string fileName in isoStore.GetFileNames("*.xml"))
                    {
                        if (fileName != "__ApplicationSettings" && fileName != "Data.xml")
                        {
                            isoStore.DeleteFile(fileName);
                        }
                    }
                }
            }
            catch
            {
                MessageBox.Show(AppResources.SaveOrderedItemsErr, "", MessageBoxButton.OK);
                return;
            }
        }
        

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Each setting falls back to a default when absent: sort by DoneDay, tile style "0",
            // no info tile.
            string calSort;
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("sortBy", out calSort))
            {
                sortBy = calSort;
            }
            else
            {
                sortBy = SortOrder.DoneDay.ToString();
            }

            string calTileStyle;
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("tileStyle", out calTileStyle))
            {
                tileStyle = calTileStyle;
            }
            else
            {
                tileStyle = "0";
            }

            // Must run before RemoveAgent below. Once the agent is removed, Find no longer returns
            // it and the user's choice would read as off.
            if (ScheduledActionService.Find(periodicTaskName) is PeriodicTask)
            {
                backgroundTask = (ScheduledActionService.Find(periodicTaskName) as PeriodicTask).IsScheduled;
            }
            else
            {
                backgroundTask = false;
            }

            string calInfo;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("InfoTile", out calInfo);
            // appInfoTile is true only when the stored "InfoTile" value is exactly "settings". A
            // missing key leaves calInfo null, which gives false.
            if (calInfo == "settings")
            {
                appInfoTile = true;
            }
            else
            {
                appInfoTile = false;
            }

            // While the app is in the foreground the agent and reminder are removed. Deactivation
            // or closing re-creates them when backgroundTask is true.
            RemoveAgent(periodicTaskName);
            RemoveReminder(remiderName);

            string badgeKey;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("badgeKey", out badgeKey);
            GetTotleItemList(badgeKey);
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // IsApplicationInstancePreserved is true when the process stayed in memory and the
            // statics are intact, so only the tombstoned case ("1") needs RestoreApplicationState.
            // IsTombstoning holds the outcome as the string "0" or "1".
            RemoveAgent(periodicTaskName);
            RemoveReminder(remiderName);

            if (e.IsApplicationInstancePreserved)
            {
                IsTombstoning = "0";
            }
            else
            {
                IsTombstoning = "1";
                RestoreApplicationState();
            }
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Deactivation and closing share this sequence. Deactivation also copies the statics
            // into transient state, because the process may be tombstoned and lose them.
            if (backgroundTask)
            {
                StartPeriodicAgent();
                SetReminder();
            }
            else
            {
                RemoveAgent(periodicTaskName);
                RemoveReminder(remiderName);
            }

            SaveOrderedItems();
            SaveApplicationState();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            if (backgroundTask)
            {
                StartPeriodicAgent();
                SetReminder();
            }
            else
            {
                RemoveAgent(periodicTaskName);
                RemoveReminder(remiderName);
            }

            // On close only the file is written, since PhoneApplicationService.State does not
            // outlast a closed app.
            SaveOrderedItems();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        private bool phoneApplicationInitialized = false;

        /// <summary>
        /// The flag makes repeated calls do nothing. TransitionFrame is the root frame so pages get
        /// transition animations. RootVisual is set only after the first navigation, in the handler
        /// below.
        /// </summary>
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // The frame becomes the root visual once the first page has been navigated to
            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // The handler removes itself, so the root visual is assigned only on the first
            // navigation.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        #region BackgroundAgent

        /// <summary>
        /// Any task with the same name is removed first, because ScheduledActionService.Add throws
        /// when the name is already registered. If the system refuses the task, the user is told
        /// and backgroundTask turns false. The next launch then also reads it as off.
        /// </summary>
        private void StartPeriodicAgent()
        {
            RemoveAgent(periodicTaskName);

            try
            {
                periodicTask = new PeriodicTask(periodicTaskName);

                periodicTask.Description = AppResources.BackgroundAgentDescription;
                ScheduledActionService.Add(periodicTask);
            }
            catch (Exception)
            {
                MessageBox.Show(AppResources.StartPeriodicAgentErr);
                backgroundTask = false;
            }
        }

        /// <summary>
        /// Failures of Find or Remove are ignored, so callers can use this on every lifecycle event
        /// whether or not the agent exists.
        /// </summary>
        private void RemoveAgent(string name)
        {
            try
            {
                if (ScheduledActionService.Find(name) != null)
                {
                    ScheduledActionService.Remove(name);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the reminder with one that first fires seven days from now and then repeats
        /// weekly, never expiring, and opens MainPage when tapped. Example: set on a Monday at
        /// 09:00, it first fires the next Monday at 09:00. On failure backgroundTask turns false
        /// without a message.
        /// </summary>
        private void SetReminder()
        {
            RemoveReminder(remiderName);

            try
            {
                Reminder reminder = new Reminder(remiderName);
                reminder.Title = AppResources.ReminderTitleStr;
                reminder.Content = AppResources.ReminderContentStr;
                reminder.BeginTime = DateTime.Now.AddDays(7);
                reminder.ExpirationTime = DateTime.MaxValue;
                reminder.RecurrenceType = RecurrenceInterval.Weekly;
                reminder.NavigationUri = new Uri("/MainPage.xaml", UriKind.Relative);
                ScheduledActionService.Add(reminder);
            }
            catch (Exception)
            {
                backgroundTask = false;
            }
        }

        /// <summary>
        /// Like RemoveAgent, failures are ignored, so a missing reminder is not an error.
        /// </summary>
        private void RemoveReminder(string name)
        {
            try
            {
                if (ScheduledActionService.Find(name) != null)
                {
                    ScheduledActionService.Remove(name);
                }
            }
            catch(Exception)
            {
            }
        }
        #endregion

        #region mydays

        #region 按线程保存并恢复运行状态
        /// <summary>   
        /// 恢复应用状态   
        /// </summary>   
        private void RestoreApplicationState()
        {
            // Each value is restored in its own try block, so one bad entry does not stop the
            // others. The order is: the transient state entry, which is removed once read so it is
            // used only once, then the persistent setting, then the same defaults as
            // Application_Launching.
            try
            {
                if (PhoneApplicationService.Current.State.ContainsKey(sortByState))
                {
                    sortBy = (string)PhoneApplicationService.Current.State[sortByState];
                    PhoneApplicationService.Current.State.Remove(sortByState);
                }
                else
                {
                    string calSort;
                    if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("sortBy", out calSort))
                    {
                        sortBy = calSort;
                    }
                    else
                    {
                        sortBy = SortOrder.DoneDay.ToString();
                    }
                }
            }
            catch
            {
                sortBy = SortOrder.DoneDay.ToString();
            }

            try
            {
                if (PhoneApplicationService.Current.State.ContainsKey(tileStyleState))
                {
                    tileStyle = (string)PhoneApplicationService.Current.State[tileStyleState];
                    PhoneApplicationService.Current.State.Remove(tileStyleState);
                }
                else
                {
                    string calTileStyle;
                    if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("tileStyle", out calTileStyle))
                    {
                        tileStyle = calTileStyle;
                    }
                    else
                    {
                        tileStyle = "0";
                    }
                }
            }
            catch
            {
                tileStyle = "0";
            }

            try
            {
                // Unlike on launch, the scheduler is only a fallback here. Application_Activated
                // has already removed the agent, so the transient state usually holds the real
                // value.
                if (PhoneApplicationService.Current.State.ContainsKey(backgroundTaskState))
                {
                    backgroundTask = (bool)PhoneApplicationService.Current.State[backgroundTaskState];
                    PhoneApplicationService.Current.State.Remove(backgroundTaskState);
                }
                else 
                    if (ScheduledActionService.Find(periodicTaskName) is PeriodicTask)
                    {
                        backgroundTask = (ScheduledActionService.Find(periodicTaskName) as PeriodicTask).IsScheduled;
                    }
                    else
                    {
                        backgroundTask = false;
                    }
            }
            catch
            {
                backgroundTask = false;
            }

            try
            {
                if (PhoneApplicationService.Current.State.ContainsKey(appInfoTileState))
                {
                    appInfoTile = (bool)PhoneApplicationService.Current.State[appInfoTileState];
                    PhoneApplicationService.Current.State.Remove(appInfoTileState);
                }
                else
                {
                    string calInfo;
                    IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("InfoTile", out calInfo);
                    if (calInfo == "settings")
                    {
                        appInfoTile = true;
                    }
                    else
                    {
                        appInfoTile = false;
                    }
                }
            }
            catch
            {
                appInfoTile = false;
            }

            try
            {
                if (totleItemList == null)
                {
                    totleItemList = new List<ItemData>();
                }
                else
                {
                    totleItemList.Clear();
                }
                // The tombstoned list is used as is. Otherwise only Data.xml is read, not the
                // per-item format, and a missing file throws into the catch. Pin markers are set
                // again, but the Start tile is not redrawn as it is on launch.
                if (PhoneApplicationService.Current.State.ContainsKey("totalDataState"))
                {
                    totleItemList = PhoneApplicationService.Current.State["totalDataState"] as List<ItemData>;
                    PhoneApplicationService.Current.State.Remove("totalDataState");
                }
                else
                {
                    string badgeKey;
                    IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("badgeKey", out badgeKey);

                    using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream fileStream = isoStore.OpenFile("Data.xml", FileMode.Open))
                        {
                            XmlSerializer deserializer = new XmlSerializer(typeof(List<ItemData>));
                            totleItemList = (List<ItemData>)deserializer.Deserialize(fileStream);
                        }
                    }

                    for (int i = 0; i < totleItemList.Count; i++)
                    {
                        if (totleItemList[i].Key == badgeKey)
                        {
                            totleItemList[i].PinVisibility = Visibility.Visible;
                        }
                        else
                        {
                            totleItemList[i].PinVisibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch
            {
                totleItemList.Clear();
                exceptionFlag = true;
                MessageBox.Show(AppResources.GetTotleItemListErr, "", MessageBoxButton.OK);
            }

            // selectedItemData keeps its current value when no entry was saved. It is reset to a
            // new ItemData("new") only when reading the entry fails.
            try
            {
                if (PhoneApplicationService.Current.State.ContainsKey(selectedItemDataState))
                {
                    selectedItemData = (PhoneApplicationService.Current.State[selectedItemDataState]) as ItemData;
                    PhoneApplicationService.Current.State.Remove(selectedItemDataState);
                }
            }
            catch
            {
                selectedItemData = new ItemData("new");
            }
        }

        /// <summary>   
        /// 保存应用状态   
        /// </summary>   
        private void SaveApplicationState()
        {
            // Stores references to the current objects under the keys RestoreApplicationState
            // reads. "totalDataState" is a literal on both sides rather than a constant.
            IDictionary<string, object> state = PhoneApplicationService.Current.State;
            state["totalDataState"] = totleItemList;
            state[sortByState] = sortBy;
            state[tileStyleState] = tileStyle;
            state[backgroundTaskState] = backgroundTask;
            state[appInfoTileState] = appInfoTile;
            state[selectedItemDataState] = selectedItemData;
        }
        #endregion

        /// <summary>
        /// sortBy holds one of these names as a string, such as "DoneDay", rather than the enum
        /// value.
        /// </summary>
        public enum SortOrder
        {
            UpdateDay,
            DoneDay,
            DaysCount
        }

        /// <summary>
        /// Rebuilds totleHubTileList in place, one HubTile per item, in the order of the given
        /// list, so callers sort the list first. Each tile's Tag holds the item's Key and its
        /// DataContext holds the item itself, so a tapped tile leads back to its data.
        /// </summary>
        public static void CreateAllHubTiles(List<ItemData> list)
        {
            if (totleHubTileList == null)
            {
                totleHubTileList = new List<HubTile>();
            }
            else
            {
                totleHubTileList.Clear();
            }
            for (int i = 0; i < list.Count; i++)
            {
                HubTile tile = new HubTile();
                tile.Tag = list[i].Key;
                tile.Title = (DateTime.Parse(list[i].DoneDate)).ToShortDateString();
                tile.DataContext = list[i];
                // Uses the same today-at-midnight comparison as UpdateStartTile: done today or
                // earlier gives the "from" wording, later gives the "to" wording.
                if (DateTime.Parse(list[i].DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
                {
                    tile.Message = AppResources.FromStr1 + list[i].Content + AppResources.FromStr2;
                }
                else
                {
                    tile.Message = AppResources.ToStr1 + list[i].Content + AppResources.ToStr2;
                }

                // Uses the same tileStyle switch as the Start tile: "0" shows DaysCount, anything
                // else shows YMWDCount.
                if (tileStyle == "0")
                {
                    tile.Notification = list[i].DaysCount;
                }
                else
                {
                    tile.Notification = list[i].YMWDCount;
                }

                // Pinned items show a small pin icon. A null Source leaves the others without an
                // image.
                if (list[i].PinVisibility == Visibility.Visible)
                {
                    tile.Source = new BitmapImage(new Uri("/icons/appbar.smallpin.png", UriKind.Relative));
                }
                else
                {
                    tile.Source = null;
                }

                tile.Background = list[i].ItemCategoryColor;

                totleHubTileList.Add(tile);
            }
        }

        /// <summary>
        /// Resets the status map with the "all", "past" and "later" entries plus one entry per
        /// category code, all set to "1". Dictionary.Add throws on a duplicate key, so category
        /// codes must differ from each other and from these three keys.
        /// </summary>
        public static void CreateTotalListStatus()
        {
            if (totalListStatus == null)
            {
                totalListStatus = new Dictionary<string, string>();
            }
            else
            {
                totalListStatus.Clear();
            }

            totalListStatus.Add("all", "1");
            totalListStatus.Add("past", "1");
            totalListStatus.Add("later", "1");

            for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
            {
                totalListStatus.Add(CategoryList.GetCategoryList()[i].Code, "1");
            }
        }
        #endregion
    }
}
