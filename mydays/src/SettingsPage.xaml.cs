/*
 * Shows and saves the user's settings: sort order, tile style, reminder flag and whether the start
 * tiles carry item information. It also backs up and restores the item list through Live Connect,
 * using chains of asynchronous calls. A backup runs folder lookup, delete, create and then upload.
 * A restore runs folder lookup, file lookup, download, then validation through IsDataIntact and
 * CheckListFormat before App.totleItemList and Data.xml are replaced. StartProgress and
 * ClearProgress bracket each chain, and the visible progress bar tells the back key handler that a
 * transfer is running. At load the page records the sort and tile style values, and at the back
 * key it compares them with the current ones to mark lists in App.totalListStatus for refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Xml;
using Microsoft.Live;
using Microsoft.Live.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using mydaysScheduledTaskAgent;
using System.Windows.Media.Imaging;

namespace mydays
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        //設定キー
        const string reminderSettingKey = "Reminder";
        /// <summary>
        /// Settings key for the info tile switch; SaveReminderInfoTileSetting stores "settings"
        /// under it when the switch is on and an empty string when it is off.
        /// </summary>
        const string reminderInfoTileSettingKey = "InfoTile";

        //バックアップ状態
        public const string backUpFolderName = "mydays data";
        /// <summary>
        /// Both names are compared exactly with the "name" field that Live Connect returns. The
        /// folder is looked up at the SkyDrive root, and the file is uploaded under this name
        /// although the local file is Data.xml.
        /// </summary>
        public const string backUpFileName = "Data.txt";

        //アップロード用のストリーム
        IsolatedStorageFileStream stream;
        /// <summary>
        /// Theme accent brush, painted behind Background.png in the plain tile preview built by
        /// AppBackgroundColorSet.
        /// </summary>
        public static Brush brushColor = Application.Current.Resources["PhoneAccentBrush"] as Brush;
        /// <summary>
        /// The app's background image, drawn over the accent-coloured canvas in the plain tile
        /// preview.
        /// </summary>
        private BitmapImage bitmapImage = new BitmapImage(new Uri("/Background.png", UriKind.Relative));
        /// <summary>
        /// Built from App.totleItemList once, when the page is created; nothing in this page
        /// rebuilds it, so the information tile preview shows the list as it was at that moment.
        /// </summary>
        Canvas calendarCanvas = Common.CreateCanvas(AddItemPage.ChangeList(App.totleItemList));

        //画面遷移時、変更前ソート情報保存用
        string originSortBy;

        //画面遷移時、変更前Tileスタイル情報保存用
        string originTileStyle;
        
        // コンストラクター
        public SettingsPage()
        {
            // Must run first: CalendarImage and ConvertTileToggleSwitch come from the XAML and do
            // not exist before this call.
            InitializeComponent();

            //端末戻るキーイベント
            BackKeyPress += new EventHandler<CancelEventArgs>(SettingsPage_BackKeyPress);

            // The switch is set here, before Loaded attaches its Checked and Unchecked handlers,
            // so this first setting neither saves the setting nor regenerates tile images.
            if (App.appInfoTile)
            {
                // Renders the canvas into a bitmap with no transform, giving a static image for
                // the preview.
                CalendarImage.Source = new WriteableBitmap(calendarCanvas, null);
                ConvertTileToggleSwitch.IsChecked = true;
            }
            else
            {
                AppBackgroundColorSet();
                ConvertTileToggleSwitch.IsChecked = false;
            }
        }

        //ページ読み込み時
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once a page: Loaded comes again on a return from another app, and running this
            // again would reset the values kept for the back key and attach the handlers twice.
            Loaded -= PhoneApplicationPage_Loaded;

            //PC復元ステータスを0に戻す
            App.IsRestored = false;

            //バージョンを取得し、表示
            SetVersion();

            //呼出し元のソート状態を表示
            SetSortBy();

            //Tileスタイルを表示
            SetTileStyle();

            //バックグランドエージェント（通知）表示
            SetReminderSetting();
            
            //ソート選択変更イベント
            SortByListPicker.SelectionChanged += new SelectionChangedEventHandler(SortByListPicker_SelectionChanged);

            //Tileスタイル選択変更イベント
            TileStyleListPicker.SelectionChanged += new SelectionChangedEventHandler(TileStyleListPicker_SelectionChanged);

            //バックグランドエージェント（通知）イベント
            RemiderToggleSwitch.Checked += new EventHandler<RoutedEventArgs>(RemiderToggleSwitch_Checked);
            // All handlers are attached only after SetSortBy, SetTileStyle and SetReminderSetting
            // have set the controls. As a result, those first selections do not write settings or
            // touch tiles again.
            RemiderToggleSwitch.Unchecked += new EventHandler<RoutedEventArgs>(RemiderToggleSwitch_Unchecked);

            //Tileイベント
            ConvertTileToggleSwitch.Checked += new EventHandler<RoutedEventArgs>(ConvertTileToggleSwitch_Checked);
            ConvertTileToggleSwitch.Unchecked += new EventHandler<RoutedEventArgs>(ConvertTileToggleSwitch_Unchecked);
        }

        //バックグランドエージェント（通知）OFFイベント
        private void RemiderToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            // Only the App.backgroundTask flag changes; this page writes nothing to storage for
            // the reminder.
            App.backgroundTask = false;
        }

        //バックグランドエージェント（通知）ONイベント
        private void RemiderToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            App.backgroundTask = true;
        }

        #region イベント類

        //Tileの基盤を作成、表示
        private void AppBackgroundColorSet()
        {
            // Both the image and the canvas are CALIMAGE_SIZE square, and the image sits at the
            // canvas origin, so it covers the whole accent-filled area.
            Image image = new Image() { Source = bitmapImage, Height = Common.CALIMAGE_SIZE, Width = Common.CALIMAGE_SIZE };
            Canvas canvas = new Canvas() { Height = Common.CALIMAGE_SIZE, Width = Common.CALIMAGE_SIZE,Background=brushColor};
            canvas.Children.Add(image);
            // The canvas is never added to the visual tree; it is rendered straight into a bitmap
            // for the preview.
            WriteableBitmap bitmap = new WriteableBitmap(canvas, null);
            CalendarImage.Source = bitmap;
        }

        //インフォメーションObjectスイッチオン（Tileスイッチオン）
        private void ConvertTileToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            // The flag and the stored "settings" value are written before the preview and the tile
            // images are rebuilt by Common.TileStore and Common.TileBackground.
            App.appInfoTile = true;
            SaveReminderInfoTileSetting("settings");
            
            WriteableBitmap bitmap = new WriteableBitmap(calendarCanvas, null);
            CalendarImage.Source = bitmap;
            //画像更新
            Common.TileStore(AddItemPage.ChangeList(App.totleItemList));
            Common.TileBackground();
        }

        //インフォメーションObjectスイッチオフ（Tileスイッチオフ）
        private void ConvertTileToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            // The stored value becomes an empty string, and the preview returns to the plain
            // accent and background picture.
            App.appInfoTile = false;
            SaveReminderInfoTileSetting("");

            AppBackgroundColorSet();

            // Removes the generated tile image from the shared tile folder, then resets every
            // active tile to the bundled Background.png.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                //画像削除
                if (store.FileExists(@"/Shared/ShellContent/Tile/TileBackground.png"))
                {
                    store.DeleteFile(@"/Shared/ShellContent/Tile/TileBackground.png");
                }
                
                // One tile data object is shared by all tiles; only its Title is reassigned inside
                // the loop.
                StandardTileData td = new StandardTileData
                {
                    BackgroundImage = new Uri("/Background.png", UriKind.Relative)
                };
                bool flag;

                // For each tile the whole list is scanned, and each item with a Visible pin
                // overwrites the title, so the last such item wins. Example: a pinned item done in
                // the past with DaysCount "12" gives TilePastStr + "12" + DayStr.
                foreach (ShellTile shellTile in ShellTile.ActiveTiles)
                {
                    flag = false;
                    for (int i = 0; i < App.totleItemList.Count; i++)
                    {
                        if (App.totleItemList[i].PinVisibility == Visibility.Visible)
                        {
                            flag = true;
                            string dd = App.totleItemList[i].DaysCount;
                            // Parsing today's short date string drops the time of day. A DoneDate
                            // equal to today therefore counts as past and takes the TilePastStr
                            // wording.
                            if (DateTime.Parse(App.totleItemList[i].DoneDate) <= DateTime.Parse(DateTime.Now.ToShortDateString()))
                            {
                                td.Title = mydays.Resources.AppResources.TilePastStr + dd + mydays.Resources.AppResources.DayStr;
                            }
                            else
                            {
                                td.Title = mydays.Resources.AppResources.TileLaterStr + dd + mydays.Resources.AppResources.DayStr;
                            }
                        }
                    }
                    if (flag == false)//背景だけにする
                    {
                        // No pinned item: the tile shows only the background with the plain app
                        // title.
                        td.Title = "my days";
                    }
                    // Every tile in ShellTile.ActiveTiles receives the same data, so all of them
                    // end up with identical title and background.
                    shellTile.Update(td);
                }
            }
        }

        // アプリケーション評価ページへ遷移
        private void ReviewPageNavigateButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the store's review page for this app.
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }
        #endregion

        #region ソート数値指定
        //ソート項目変換
        private void SortByListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string sortTemp = "";
            // Maps the picker index to a SortOrder name. Example: index 1 stores "UpdateDay". Any
            // other index, such as -1 with nothing selected, falls back to DoneDay.
            switch (SortByListPicker.SelectedIndex)
            {
                case 0:
                    sortTemp = App.SortOrder.DoneDay.ToString();
                    break;
                case 1:
                    sortTemp = App.SortOrder.UpdateDay.ToString();
                    break;
                case 2:
                    sortTemp = App.SortOrder.DaysCount.ToString();
                    break;
                default:
                    sortTemp = App.SortOrder.DoneDay.ToString();
                    break;
            }

            //現在値を代入
            App.sortBy = sortTemp;

            //postTodoリストの値を更新
            if (IsolatedStorageSettings.ApplicationSettings.Contains("sortBy"))
            {
                // Adds or overwrites the "sortBy" entry; the Save below writes it to storage at
                // once, not only when the app closes.
                IsolatedStorageSettings.ApplicationSettings["sortBy"] = sortTemp;
            }
            else
            {
                IsolatedStorageSettings.ApplicationSettings.Add("sortBy", sortTemp);
            }

            IsolatedStorageSettings.ApplicationSettings.Save();
        }
        #endregion

        #region Tileスタイル数値指定
        //Tileスタイル変更
        private void TileStyleListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string tileStyle = "";
            // The picker index becomes the string "0" or "1"; any other index is stored as "0",
            // the same default that SetTileStyle uses on load.
            switch (TileStyleListPicker.SelectedIndex)
            {
                case 0:
                    tileStyle = "0";
                    break;
                case 1:
                    tileStyle = "1";
                    break;
                default:
                    tileStyle = "0";
                    break;
            }

            //現在値を代入
            App.tileStyle = tileStyle;

            //値を更新
            if (IsolatedStorageSettings.ApplicationSettings.Contains("tileStyle"))
            {
                IsolatedStorageSettings.ApplicationSettings["tileStyle"] = tileStyle;
            }
            else
            {
                IsolatedStorageSettings.ApplicationSettings.Add("tileStyle", tileStyle);
            }

            IsolatedStorageSettings.ApplicationSettings.Save();
        }
        #endregion

        #region Backキーハンドリング
        /// <summary>
        /// Runs before leaving the page. It asks for confirmation while a transfer is running, then
        /// marks the lists whose content depends on a changed setting with "1" in
        /// App.totalListStatus.
        /// </summary>
        void SettingsPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            if (customIndeterminateProgressBar.Visibility == Visibility.Visible)
            {
                // Anything but OK cancels the navigation, so the page stays open with the transfer
                // still shown.
                if (MessageBox.Show(mydays.Resources.AppResources.InterruptQues, "", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    e.Cancel = true;
                    return;
                }
            }

            //ソートされていた場合、リストの確認をさせる
            if (originSortBy != App.sortBy)
            {
                // A sort change marks the "past" and "later" lists and every category list by its
                // Code, but not "all".
                App.totalListStatus["past"] = "1";
                App.totalListStatus["later"] = "1";
                // GetCategoryList is called again on every pass; the loop runs once for each
                // category it returns.
                for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
                {
                    App.totalListStatus[CategoryList.GetCategoryList()[i].Code] = "1";
                }
            }

            // A tile style change marks "all" and rewrites each hub tile's Notification: style "0"
            // shows DaysCount, any other shows YMWDCount. Hub tile i is paired with item i, so the
            // loop expects both lists in the same order and the hub list to be no longer than the
            // item list.
            if (originTileStyle != App.tileStyle)
            {
                App.totalListStatus["all"] = "1";
                for (int i = 0; i < App.totleHubTileList.Count; i++)
                {
                    if (App.tileStyle == "0")
                    {
                        App.totleHubTileList[i].Notification = App.totleItemList[i].DaysCount;
                    }
                    else
                    {
                        App.totleHubTileList[i].Notification = App.totleItemList[i].YMWDCount;
                    }
                }
            }

            //復元画面から遷移した場合、リストの確認をさせる
            if (App.IsRestored)
            {
                // After a restore, every list is marked, whether or not the settings changed.
                App.totalListStatus["all"] = "1";
                App.totalListStatus["past"] = "1";
                App.totalListStatus["later"] = "1";
                for (int i = 0; i < CategoryList.GetCategoryList().Count; i++)
                {
                    App.totalListStatus[CategoryList.GetCategoryList()[i].Code] = "1";
                }
            }

            //ソート情報、テンプレ情報がいじられていない場合、画面遷移
            if (originSortBy == App.sortBy && originTileStyle == App.tileStyle && !App.IsRestored)
            {
                // Nothing changed and nothing was restored: App.isCanceledBack is set to true. In
                // every other case it is set to false; this handler itself never cancels the
                // navigation here.
                App.isCanceledBack = true;
                return;
            }
            else
            {
                App.isCanceledBack = false;
            }
        }
        #endregion

        #region SkyDriveイベント類

        //ユーザーがログインしたか、ログアウトしたときに発生する
        private void SignInButton_SessionChanged(object sender, LiveConnectSessionChangedEventArgs e)
        {
            // Only a connected, non-null session is stored in App.Session, which every later Live
            // call reads. Any other state clears it, clears the info text and disables backup and
            // restore.
            if (e.Session != null && e.Status == LiveConnectSessionStatus.Connected)
            {
                App.Session = e.Session;
                SignInTextBlock.Text = mydays.Resources.AppResources.SignOutDiscriptionStr;
                backUpButton.IsEnabled = true;
                restoreButton.IsEnabled = true;
            }
            else
            {
                App.Session = null;
                SignInTextBlock.Text = mydays.Resources.AppResources.SignInDiscriptionStr;
                infoTextBlock.Text = "";
                backUpButton.IsEnabled = false;
                restoreButton.IsEnabled = false;
            }
        }


        //バックアップボタンクリックシーン
        private void BackUpButton_Click(object sender, RoutedEventArgs e)
        {
            // Requires a session, then a confirmation. StartProgress locks the buttons before
            // GetMydaysFolder starts the backup chain.
            if (App.Session == null)
            {
                MessageBox.Show(mydays.Resources.AppResources.SignInErr);
                return;
            }

            if (MessageBox.Show(mydays.Resources.AppResources.BackUpConfirmStr, mydays.Resources.AppResources.ConfirmQuestionStr, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                StartProgress(mydays.Resources.AppResources.BackUpingStr);
                GetMydaysFolder();
            }
        }

        //復元ボタンクリックシーン
        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            // Same guard and confirmation as backup; Download starts the restore chain.
            if (App.Session == null)
            {
                MessageBox.Show(mydays.Resources.AppResources.SignInErr);
                return;
            }

            if (MessageBox.Show(mydays.Resources.AppResources.RestoreConfirmStr, mydays.Resources.AppResources.ConfirmQuestionStr, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                StartProgress(mydays.Resources.AppResources.RestoringStr);
                Download();
            }
        }

        #endregion

        #region 入り口メソッド類
        //バージョン情報をセットする
        private void SetVersion()
        {
            AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            Version version = assemblyName.Version;
            String appVersion = String.Format("{0}.{1}", version.Major, version.Minor);
            VersionTextBlock.Text = appVersion;
        }

        //Todoリストの一覧をソートする基準を設定する
        private void SetSortBy()
        {
            // The value on entry is kept for the back key comparison. UpdateDay selects index 1,
            // DoneDay index 0, and any other value, including DaysCount, selects index 2.
            originSortBy = App.sortBy;
            if (App.sortBy.Equals(App.SortOrder.DoneDay.ToString()))
            {
                SortByListPicker.SelectedIndex = 0;
            }
            else if (App.sortBy.Equals(App.SortOrder.UpdateDay.ToString()))
            {
                SortByListPicker.SelectedIndex = 1;
            }
            else
            {
                SortByListPicker.SelectedIndex = 2;
            }
        }

        //Tileスタイルをセットする
        private void SetTileStyle()
        {
            //Tileスタイル取得
            string tileStyle;
            // Reads the stored value rather than App.tileStyle. A missing key or any value other
            // than "0" or "1" selects index 0, and originTileStyle records that normalised "0".
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("tileStyle", out tileStyle))
            {
                if (tileStyle == "0")
                {
                    TileStyleListPicker.SelectedIndex = 0;
                }
                else if (tileStyle == "1")
                {
                    TileStyleListPicker.SelectedIndex = 1;
                }
                else
                {
                    tileStyle = "0";
                    TileStyleListPicker.SelectedIndex = 0;
                }
            }
            else
            {
                tileStyle = "0";
                TileStyleListPicker.SelectedIndex = 0;
            }

            //呼出元設定値を保存
            originTileStyle = tileStyle;
        }

        //リマインドOnOff値をセットする
        private void SetReminderSetting()
        {
            // The switch only mirrors the in-memory flag; the stored reminder setting is not read
            // here.
            RemiderToggleSwitch.IsChecked = App.backgroundTask;
        }
        #endregion

        #region 実働メソッド
        //判定結果をリマインダセッティングに保存する
        private void SaveReminderInfoTileSetting(string reminderInfoTileStatus)
        {
            // Adds or overwrites the key and saves immediately; both toggle handlers go through
            // this one method.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(reminderInfoTileSettingKey))
            {
                IsolatedStorageSettings.ApplicationSettings[reminderInfoTileSettingKey] = reminderInfoTileStatus;
            }
            else
            {
                IsolatedStorageSettings.ApplicationSettings.Add(reminderInfoTileSettingKey, reminderInfoTileStatus);
            }
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        //SkyDriveコントロールのエンビル
        private void StartProgress(String info)
        {
            // Shows the running bar and disables sign-in, backup and restore so a second chain
            // cannot start while one is in flight. The visible bar is also what the back key
            // handler checks.
            infoTextBlock.Text = info;
            customIndeterminateProgressBar.Visibility = Visibility.Visible;
            customIndeterminateProgressBar.IsIndeterminate = true;
            signInButton.IsEnabled = false;
            backUpButton.IsEnabled = false;
            restoreButton.IsEnabled = false;
        }

        //SkyDriveコントロールのディスエンビル
        private void ClearProgress(String info)
        {
            // Ends a chain: the message stays in infoTextBlock, the bar is collapsed and all three
            // buttons become clickable again.
            infoTextBlock.Text = info;
            customIndeterminateProgressBar.Visibility = Visibility.Collapsed;
            customIndeterminateProgressBar.IsIndeterminate = false;
            signInButton.IsEnabled = true;
            backUpButton.IsEnabled = true;
            restoreButton.IsEnabled = true;
        }

        //mydaysデータステータスフォルダーの取得メソッド開始
        private void GetMydaysFolder()
        {
            // On a null session it writes the sign-in error to the info text and returns without
            // sending any request.
            if (App.Session == null)
            {
                infoTextBlock.Text = mydays.Resources.AppResources.SignInErr;
                return;
            }

            LiveConnectClient client = new LiveConnectClient(App.Session);
            client.GetCompleted += new EventHandler<LiveOperationCompletedEventArgs>(clientGetMydaysFolder_GetCompleted);
            // Asks for the folders at the SkyDrive root; the reply's "data" entry is a list of
            // dictionaries with at least "name" and "id".
            client.GetAsync("/me/skydrive/files?filter=folders");
        }

        //mydaysデータステータスフォルダーの取得メソッド終了
        private void clientGetMydaysFolder_GetCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            // The first folder named backUpFolderName is deleted, and its delete handler then
            // creates a fresh one. With no match the folder is created directly, so exactly one
            // CreateBackUpFolder follows a successful lookup.
            if (e.Error == null)
            {
                string backUpFolderId = "";
                List<object> data = (List<object>)e.Result["data"];
                foreach (IDictionary<string, object> item in data)
                {
                    if ((string)item["name"] == backUpFolderName)
                    {
                        backUpFolderId = (string)item["id"];
                        //フォルダー削除
                        DeleteBackUpFolder(backUpFolderId);
                        break;
                    }
                }
                if (backUpFolderId == "")
                {
                    //フォルダー作成
                    CreateBackUpFolder();
                }
            }
            else
            {
                string error = "Error calling API: " + e.Error.ToString();
                // The error text is matched against the LiveConnectException type name: a match
                // shows the interrupted message, anything else the failed message. Every
                // completion handler below classifies errors this way.
                if (error.Contains("Microsoft.Live.LiveConnectException: "))
                {
                    error = mydays.Resources.AppResources.BackUpInterruptErr;
                }
                else
                {
                    error = mydays.Resources.AppResources.BackUpFailedErr;
                }
                ClearProgress(error);
            }
        }

        //バックアップフォルダー作成メソッド開始
        private void CreateBackUpFolder()
        {
            if (App.Session == null)
            {
                infoTextBlock.Text = mydays.Resources.AppResources.SignInErr;
                return;
            }

            Dictionary<string, object> folder = new Dictionary<string, object>();
            folder.Add("name", backUpFolderName);

            LiveConnectClient client = new LiveConnectClient(App.Session);
            client.PostCompleted += new EventHandler<LiveOperationCompletedEventArgs>(clientCreateFolder_PostCompleted);
            // Posting a name to the SkyDrive root creates a folder there; the reply carries the
            // new folder's "id".
            client.PostAsync("me/skydrive", folder);
        }

        //バックアップフォルダー作成メソッド終了
        void clientCreateFolder_PostCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // The new folder's id becomes the upload target, so each backup lands in a freshly
                // created folder.
                string backUpFolderId = e.Result["id"].ToString();
                UploadDataFile(backUpFolderId);
            }
            else
            {
                string error = "Error calling API: " + e.Error.ToString();
                if (error.Contains("Microsoft.Live.LiveConnectException: "))
                {
                    error = mydays.Resources.AppResources.BackUpInterruptErr;
                }
                else
                {
                    error = mydays.Resources.AppResources.BackUpFailedErr;
                }
                ClearProgress(error);
            }
        }

        //バックアップフォルダー削除メソッド開始
        private void DeleteBackUpFolder(string folderId)
        {
            if (App.Session == null)
            {
                infoTextBlock.Text = mydays.Resources.AppResources.SignInErr;
                return;
            }

            LiveConnectClient client = new LiveConnectClient(App.Session);
            client.DeleteCompleted += new EventHandler<LiveOperationCompletedEventArgs>(clientDeleteFoder_DeleteCompleted);
            // Removes the old backup folder by its id; success leads on to CreateBackUpFolder.
            client.DeleteAsync(folderId);
        }

        //バックアップフォルダー削除メソッド終了
        private void clientDeleteFoder_DeleteCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                //バックアップフォルダー作成
                CreateBackUpFolder();
            }
            else
            {
                string error = "Error calling API: " + e.Error.ToString();
                if (error.Contains("Microsoft.Live.LiveConnectException: "))
                {
                    error = mydays.Resources.AppResources.BackUpInterruptErr;
                }
                else
                {
                    error = mydays.Resources.AppResources.BackUpFailedErr;
                }
                ClearProgress(error);
            }
        }

        //データのアップロードメソッド開始（バックアップ時）
        private void UploadDataFile(string folderId)
        {
            //端末内のデータを取得できていない場合、エラーで終了する
            if (App.exceptionFlag && App.totleItemList.Count == 0)
            {
                // Gives up before any upload when loading the local data failed and the list is
                // empty, so an empty list is never uploaded over a backup in that case.
                string error = mydays.Resources.AppResources.BackUpFailedErr;
                ClearProgress(error);
                return;
            }

            try
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string badgeKey;
                    // A missing "badgeKey" leaves badgeKey null. Each item's pin is then set
                    // Visible only when its Key equals badgeKey and Collapsed otherwise, so at
                    // most the items sharing that key stay pinned.
                    IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("badgeKey", out badgeKey);
                    // バッジイベントリスナーに通知するためにプロパティを書き直します。
                    for (int i = 0; i < App.totleItemList.Count; i++)
                    {
                        if (App.totleItemList[i].Key == badgeKey)
                        {
                            App.totleItemList[i].PinVisibility = Visibility.Visible;
                        }
                        else
                        {
                            App.totleItemList[i].PinVisibility = Visibility.Collapsed;
                        }
                    }
                    // The pin changes are saved through App.SaveOrderedItems before Data.xml is
                    // opened for upload. A failure anywhere in this block ends with the backup
                    // failed message.
                    App.SaveOrderedItems();
                    //ストリームを作成する
                    stream = storage.OpenFile("Data.xml", FileMode.Open);
                }
            }
            catch
            {
                string error = mydays.Resources.AppResources.BackUpFailedErr;
                ClearProgress(error);
                return;
            }

            if (App.Session == null)
            {
                infoTextBlock.Text = mydays.Resources.AppResources.SignInErr;
                return;
            }

            //バックアップ
            LiveConnectClient UploadClient = new LiveConnectClient(App.Session);
            UploadClient.UploadCompleted += new EventHandler<LiveOperationCompletedEventArgs>(uploadClient_UploadCompleted);
            // Uploads the opened Data.xml under the name backUpFileName into the given folder. The
            // true flag allows overwriting a file of that name, and the stream is passed both as
            // content and as the user state.
            UploadClient.UploadAsync(folderId, backUpFileName, true, stream, stream);
        }

        //データのアップロードメソッド終了（バックアップ時）
        void uploadClient_UploadCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                ClearProgress(mydays.Resources.AppResources.BackUpedStr);
            }
            else
            {
                string error = "Error calling API: " + e.Error.ToString();
                if (error.Contains("Microsoft.Live.LiveConnectException: "))
                {
                    error = mydays.Resources.AppResources.BackUpInterruptErr;
                }
                else
                {
                    error = mydays.Resources.AppResources.BackUpFailedErr;
                }
                ClearProgress(error);
            }
            // The upload stream is disposed after either outcome, once its result is known.
            stream.Dispose();
        }

        //データダウンロードメソッド開始（復元時）
        private void Download()
        {
            if (App.Session == null)
            {
                infoTextBlock.Text = mydays.Resources.AppResources.SignInErr;
                return;
            }

            LiveConnectClient client = new LiveConnectClient(App.Session);
            client.GetCompleted += new EventHandler<LiveOperationCompletedEventArgs>(clientDownMydaysFolder_GetCompleted);
            // Restore starts with the same root folder listing that backup uses.
            client.GetAsync("/me/skydrive/files?filter=folders");
        }

        //データダウンロードメソッド終了（復元時）
        private void clientDownMydaysFolder_GetCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            // The first folder named backUpFolderName is searched for its files. With no such
            // folder the user is told the data cannot be loaded, and the progress clears with an
            // empty message.
            if (e.Error == null)
            {
                string backUpFolderId = "";
                List<object> data = (List<object>)e.Result["data"];
                foreach (IDictionary<string, object> item in data)
                {
                    if ((string)item["name"] == backUpFolderName)
                    {
                        backUpFolderId = (string)item["id"];
                        //データをダウンロードし、ローカルと置き換え
                        GetBackUpFiles(backUpFolderId);
                        break;
                    }
                }
                if (backUpFolderId == "")
                {
                    MessageBox.Show(mydays.Resources.AppResources.GetTotleItemListErr, "", MessageBoxButton.OK);
                    ClearProgress("");
                }
            }
            else
            {
                string error = "Error calling API: " + e.Error.ToString();
                if (error.Contains("Microsoft.Live.LiveConnectException: "))
                {
                    error = mydays.Resources.AppResources.RestoreInterruptErr;
                }
                else
                {
                    error = mydays.Resources.AppResources.RestoreFailedErr;
                }
                ClearProgress(error);
            }
        }

        //ファイルの取得メソッド開始（復元時）
        private void GetBackUpFiles(string folderId)
        {
            if (App.Session == null)
            {
                infoTextBlock.Text = mydays.Resources.AppResources.SignInErr;
                return;
            }

            LiveConnectClient client = new LiveConnectClient(App.Session);
            client.GetCompleted += new EventHandler<LiveOperationCompletedEventArgs>(getFilesClient_GetCompleted);
            // Appending "/files" to the folder id lists the files inside that folder.
            client.GetAsync(folderId + "/files");
        }

        //ファイルの取得メソッド終了（復元時）
        private void getFilesClient_GetCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            // Only a file named exactly backUpFileName is downloaded; the first match wins.
            if (e.Error == null)
            {
                bool flg = false;
                List<object> data = (List<object>)e.Result["data"];
                foreach (IDictionary<string, object> item in data)
                {
                    if ((string)item["name"] == backUpFileName)
                    {
                        flg = true;
                        string backFileId = (string)item["id"];
                        DownloadDataFile(backFileId);
                        break;
                    }
                }
                if (flg == false)
                {
                    MessageBox.Show(mydays.Resources.AppResources.GetTotleItemListErr, "", MessageBoxButton.OK);
                    ClearProgress("");
                }
            }
            else
            {
                string error = "Error calling API: " + e.Error.ToString();
                if (error.Contains("Microsoft.Live.LiveConnectException: "))
                {
                    error = mydays.Resources.AppResources.RestoreInterruptErr;
                }
                else
                {
                    error = mydays.Resources.AppResources.RestoreFailedErr;
                }
                ClearProgress(error);
            }
        }

        //データの取得メソッド開始（復元時）
        private void DownloadDataFile(string fileId)
        {
            if (App.Session == null)
            {
                infoTextBlock.Text = mydays.Resources.AppResources.SignInErr;
                return;
            }

            LiveConnectClient client = new LiveConnectClient(App.Session);
            client.DownloadCompleted += new EventHandler<LiveDownloadCompletedEventArgs>(downloadClient_DownloadCompleted);
            // Appending "/content" to the file id requests the file's bytes rather than its
            // metadata.
            client.DownloadAsync(fileId + "/content"); 
        }

        //データの取得メソッド終了（復元時）
        private void downloadClient_DownloadCompleted(object sender, LiveDownloadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // The downloaded content is read as a MemoryStream and handed to IsDataIntact for
                // deserialising.
                MemoryStream stream = (MemoryStream)e.Result;
                List<ItemData> list;

                //データチェック
                bool flg = IsDataIntact(stream, out list);

                // Local data is replaced only when the whole downloaded list passes validation;
                // otherwise nothing local is touched.
                if (flg)
                {
                    //データ書き換え
                    string filename = "Data.xml";
                    // The old list object is emptied, then App.totleItemList is pointed at the
                    // list read from the backup.
                    App.totleItemList.Clear();
                    App.totleItemList = list;
                    
                    // ★バッジプロパティの書き直し処理★
                    // flg2:タイル更新済みかどうか
                    // badgeKey:バッジプロパティのKey保存用変数
                    string badgeKey = "";
                    bool flg2 = false;
                    // Only the first item with a Visible pin keeps it: it becomes the badge item
                    // and updates the start tile. Example: if items 2 and 5 are both Visible, item
                    // 2 keeps the pin and item 5 is collapsed.
                    for (int i = 0; i < App.totleItemList.Count; i++)
                    {
                        if (App.totleItemList[i].PinVisibility == Visibility.Visible)
                        {
                            if (flg2)
                            {
                                App.totleItemList[i].PinVisibility = Visibility.Collapsed;
                            }
                            else
                            {
                                flg2 = true;
                                badgeKey = App.totleItemList[i].Key;
                                App.UpdateStartTile(App.totleItemList[i], false);
                            }
                        }
                    }
                    if (!flg2)
                    {
                        // No pinned item: the start tile is updated from an empty ItemData with
                        // the second argument true.
                        App.UpdateStartTile(new ItemData(), true);
                    }
                    // badgeKey:バッジプロパティのKey保存用変数
                    if (IsolatedStorageSettings.ApplicationSettings.Contains("badgeKey"))
                    {
                        // Stores the badge item's key, or an empty string when no item is pinned,
                        // so a later backup pins the same item.
                        IsolatedStorageSettings.ApplicationSettings["badgeKey"] = badgeKey;
                    }
                    else
                    {
                        IsolatedStorageSettings.ApplicationSettings.Add("badgeKey", badgeKey);
                    }

                    IsolatedStorageSettings.ApplicationSettings.Save();
                    //XmlWriterの設定
                    XmlWriterSettings xSettings = new XmlWriterSettings();
                    // Indented output only changes layout; the serialised content is the same.
                    xSettings.Indent = true;

                    using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // The existing Data.xml is removed, then created again, so the file holds
                        // only the restored list.
                        if (store.FileExists(filename))
                        {
                            store.DeleteFile(filename);
                        }
                        using (IsolatedStorageFileStream file = store.OpenFile(filename, FileMode.Create))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(List<ItemData>));
                            using (XmlWriter xWriter = XmlWriter.Create(file, xSettings))
                            {
                                // Written with the same List<ItemData> serializer type that
                                // IsDataIntact reads, so a restored file can be read back in the
                                // same way.
                                serializer.Serialize(xWriter, App.totleItemList);
                            }
                        }
                    }
                    // Tile images are rebuilt only while the information tile is switched on.
                    if (App.appInfoTile)
                    {
                        Common.TileStore(AddItemPage.ChangeList(App.totleItemList));
                        Common.TileBackground();
                    }

                    // Makes the back key handler mark every list for refresh;
                    // PhoneApplicationPage_Loaded resets it to false.
                    App.IsRestored = true;

                    ClearProgress(mydays.Resources.AppResources.RestoredStr);
                }
                else
                {
                    // The backup failed deserialisation or validation; only a message is shown,
                    // and App.totleItemList and Data.xml stay unchanged.
                    MessageBox.Show(mydays.Resources.AppResources.GetTotleItemListErr, "", MessageBoxButton.OK);
                    ClearProgress("");
                }
            }
            else
            {
                string error = "Error calling API: " + e.Error.ToString();
                if (error.Contains("Microsoft.Live.LiveConnectException: "))
                {
                    error = mydays.Resources.AppResources.RestoreInterruptErr;
                }
                else
                {
                    error = mydays.Resources.AppResources.RestoreFailedErr;
                }
                ClearProgress(error);
            }
        }


        //取得したデータをチェックする
        private bool IsDataIntact(MemoryStream checkStream, out List<ItemData> list)
        {
            // Returns false with an empty list when deserialising throws. Otherwise it returns
            // CheckListFormat's verdict, and the list comes back in whatever state that check left
            // it.
            bool flg = false;
            XmlSerializer serializer = new XmlSerializer(typeof(List<ItemData>));
            try
            {
                //デシリアライズ処理
                list = (List<ItemData>)serializer.Deserialize(checkStream);
            }
            catch
            {
                list = new List<ItemData>();
                return flg;
            }

            // The list passed in is checked and may be modified in place, so the caller receives
            // the normalised items.
            flg = CheckListFormat(list);

            return flg;

        }

        //取得したリストをチェックする
        private bool CheckListFormat(List<ItemData> checkList)
        {
            // Checks items in order and returns false at the first failure. Because dates and
            // TileOrder are rewritten as it goes, items before a failing one are already changed.
            DateTime checkDateTime;

            for (int i = 0; i < checkList.Count; i++)
            {
                ItemData checkItem = checkList[i];
                //データの検査次元に入る

                #region Keyに対するチェック
                if (checkItem.Key == null || checkItem.Key == "")
                {
                    return false;
                }
                #endregion

                #region Contentに対するチェック
                if (checkItem.Content == null || checkItem.Content == "")
                {
                    return false;
                }
                #endregion

                #region StartFromに対するチェック
                if (checkItem.StartFrom == null || checkItem.StartFrom == "")
                {
                    return false;
                }
                // StartFrom must be exactly "0" or "1"; any other text, such as " 1" or "2",
                // rejects the whole list.
                if (checkItem.StartFrom != "0" && checkItem.StartFrom != "1")
                {
                    return false;
                }
                #endregion

                #region DoneDateに対するチェック
                if (checkItem.DoneDate == null || checkItem.DoneDate == "")
                {
                    return false;
                }
                else
                {
                    try
                    {
                        // Parsing uses the current culture, and the stored value keeps only the
                        // day. Example: a DoneDate carrying a time of day is rewritten as
                        // yyyy/MM/dd with the time dropped.
                        checkDateTime = DateTime.Parse(checkItem.DoneDate);
                        checkItem.DoneDate = checkDateTime.ToString("yyyy/MM/dd");
                    }
                    catch
                    {
                        return false;
                    }
                }
                #endregion

                #region MakeDateに対するチェック
                if (checkItem.MakeDate == null || checkItem.MakeDate == "")
                {
                    return false;
                }
                else
                {
                    try
                    {
                        // MakeDate gets the same parse and day-only rewrite as DoneDate; an
                        // unparseable value rejects the list.
                        checkDateTime = DateTime.Parse(checkItem.MakeDate);
                        checkItem.MakeDate = checkDateTime.ToString("yyyy/MM/dd");
                    }
                    catch
                    {
                        return false;
                    }
                }
                #endregion

                #region UpdateDateに対するチェック
                if (checkItem.UpdateDate == null || checkItem.UpdateDate == "")
                {
                    return false;
                }
                else
                {
                    try
                    {
                        checkDateTime = DateTime.Parse(checkItem.UpdateDate);
                        // UpdateDate keeps its time of day, in the format "yyyy/MM/dd HH:mm:ss".
                        checkItem.UpdateDate = checkDateTime.ToString("yyyy/MM/dd HH:mm:ss");
                    }
                    catch
                    {
                        return false;
                    }
                }
                #endregion

                #region TileOrderに対するチェック
                // Negative orders reject the list; any other value is replaced by the item's
                // position. Example: orders 5, 2, 9 become 0, 1, 2.
                if (checkItem.TileOrder < 0)
                {
                    return false;
                }
                checkItem.TileOrder = i;
                #endregion

                #region Categoryに対するチェック
                if (checkItem.Category == null || checkItem.Category == "")
                {
                    return false;
                }
                int intCategory;
                try
                {
                    // Category must be numeric text between 1 and 6. Example: "0", "7" and "abc"
                    // all reject the list, the last through the exception int.Parse throws.
                    intCategory = int.Parse(checkItem.Category);
                    if (intCategory < 1 || intCategory > 6)
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                #endregion

                //Todoキーの重複チェック
                for (int j = 0; j < checkList.Count; j++)
                {
                    // Compares this item's Key with every other item's Key; any two equal keys
                    // reject the list. Keys were already checked to be non-empty above.
                    if (j != i)
                    {
                        if (checkList[j].Key == checkItem.Key)
                        {
                            return false;
                        }
                    }
                }
            }
            // Reached only when every item passed. An empty list also returns true, so restoring
            // an empty backup leaves an empty item list.
            return true;
        }

        #endregion

    }
}
