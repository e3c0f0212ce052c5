/*
 * Drives the new-music page. On load, it hooks the shared NewMusicViewModel's events from a worker
 * thread, then binds the view model as DataContext on the UI thread and asks it for a page.
 * View-model callbacks may arrive off the UI thread, so the page count and the badge count on the
 * main window are passed through the Dispatcher before any control is touched. Filter popups, the
 * pager and row buttons write query parameters into the view model and run its commands, setting
 * PageIndex first. A hover popup is opened or closed after a delay by a short-lived thread kept in
 * th, which later mouse events cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cloud.ViewModes;
using Cloud.ViewModes.Client;
using Cloud.CustomerControl;
using Cloud.ShowModels;
using System.Threading;
using System.ComponentModel;
namespace Cloud.Views
{
    /// <summary>
    /// NewMusic.xaml 的交互逻辑
    /// </summary>
    public partial class NewMusic : BasePage
    {
        #region Fields
        /// <summary>
        /// Shared view model taken from NewMusicViewModel.Instance in the Loaded handler. Handlers
        /// that run its commands depend on Loaded having already run.
        /// </summary>
        NewMusicViewModel nmvm;
        /// <summary>
        /// 用于标识加载线程
        /// </summary>
        private Thread th;
        #endregion

        #region 构造函数
        public NewMusic()
        {
            this.InitializeComponent();
            // Setup waits for Loaded so the named controls exist. Loaded can fire more than once,
            // which is why AnsyLoad removes each handler before adding it.
            this.Loaded += new RoutedEventHandler(NewMusic_Loaded);
        }
        #endregion
        #region Overrides

        void nmvm_GetCountComplete(object sender, CustomEventArgs<int> e)
        {
            // The view model raises this event, possibly on a worker thread, so the badge update
            // is queued onto the UI thread.
            this.Dispatcher.BeginInvoke(new HelperDelegate<int>(SetLeftCount), e.Result);
        }

        /// <summary>
        /// A count of zero hides the main window's btnNew. Any other count shows the button with
        /// the number as its content, so 5 displays 5. Nothing happens if the main window instance
        /// is not set yet.
        /// </summary>
        void SetLeftCount(int count)
        {
            if (MainWindow.Instance == null)
                return;
            if (count == 0)
            {
                MainWindow.Instance.btnNew.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                MainWindow.Instance.btnNew.Visibility = System.Windows.Visibility.Visible;
                MainWindow.Instance.btnNew.Content=count;
            }
        }
        void NewMusic_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化
            nmvm = NewMusicViewModel.Instance;
            //开启异步加载
            System.Threading.Thread loadThread = new System.Threading.Thread(new ThreadStart(AnsyLoad));
            // As a background thread it cannot keep the process alive once the foreground threads
            // end.
            loadThread.IsBackground = true;
            loadThread.Start();
            // These labels are the defaults and are replaced only when a user name is known. The
            // account type then depends on whether ValidHelper.IsNull reports MealTitile as empty.
            txb_Name.Text = "游客";
            txb_Type.Text = "普通用户";
            if (!string.IsNullOrEmpty(Global.Instance.UserName))
            {
                txb_Name.Text = Global.Instance.UserName;
                txb_Type.Text = (Common.com.ValidHelper.IsNull(Global.Instance.MealTitile)) ? "普通用户" : "付费用户";
            }

        }

        void AnsyLoad()
        {
            //分页结果显示
            nmvm.LoadComplete -= new EventHandler<CustomEventArgs<int>>(nmvm_LoadComplete);
            // Removing before adding keeps exactly one subscription per handler on the shared view
            // model, even when Loaded runs again.
            nmvm.LoadComplete += new EventHandler<CustomEventArgs<int>>(nmvm_LoadComplete);
            //搜索完毕后清除排序状态
            nmvm.SearchComplete -= new EventHandler<EventArgs>(nmvm_SearchComplete);
            nmvm.SearchComplete += new EventHandler<EventArgs>(nmvm_SearchComplete);
            nmvm.GetCountComplete -= new EventHandler<CustomEventArgs<int>>(nmvm_GetCountComplete);
            nmvm.GetCountComplete += new EventHandler<CustomEventArgs<int>>(nmvm_GetCountComplete);
            //显示提示框
            nmvm.OnShowMessageBox -= new EventHandler<Cloud.Foundations.MessageBoxArgs>(OnShowTip);
            nmvm.OnShowMessageBox += new EventHandler<Cloud.Foundations.MessageBoxArgs>(OnShowTip);
            //查询
            nmvm.ShowPage();
            // After the first ShowPage on this worker thread, the DataContext assignment and a
            // second ShowPage are queued to the UI thread, which owns the page.
            this.Dispatcher.BeginInvoke(new LoadDel(AnsyLoadDel));
        }
        void AnsyLoadDel()
        {
            this.DataContext = nmvm;
            nmvm.ShowPage();
        }

        void nmvm_SearchComplete(object sender, EventArgs e)
        {
            // Drops any sort applied in the list view, so a new result set appears in the order
            // the view model supplies.
            SortDescriptionCollection sd = lv_Music.Items.SortDescriptions;
            if (sd.Count > 0)
                sd.Clear();
        }

        void nmvm_LoadComplete(object sender, CustomEventArgs<int> e)
        {
            // e.Result is the page count. PageSize is read here on the raising thread, and both
            // values go to SetPage on the UI thread.
            this.Dispatcher.BeginInvoke(new SetPageCountDelegate(SetPage), e.Result, nmvm.PageSize);
        }

        /// <summary>
        /// 设置分页样式
        /// </summary>
        /// <param name="pageCount"></param>
        /// <param name="pageSize"></param>
        void SetPage(int pageCount, int pageSize)
        {
            // The pager takes size first, then count, then the view model's current page index.
            pager.setPagePara(pageSize, pageCount, nmvm.PageIndex);
        }

        private void pager_EventPaging(object sender, Cloud.CustomerControl.EventPagingArg e)
        {
            // Page requests outside the range 1 to the pager's PageCount are ignored, and no query
            // runs for them.
            if (e.NewPageIndex >= 1 && e.NewPageIndex <= pager.pager.PageCount)
            {
                nmvm.PageIndex = e.NewPageIndex;
                nmvm.QueryCommand.Execute(true);

            }
        }
        #endregion

        private void ListView_Click(object sender, RoutedEventArgs e)
        {

        }

        void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            int tag = Convert.ToInt32((sender as StackPanel).Tag.ToString());
            // Tag holds a 1-based row number across all pages; it is turned into the 0-based row
            // on the current page. With PageSize 10, tag 23 gives 23 % 10 = 3, so index 2. Tag 20
            // gives remainder 0, which maps to the last row, index 9.
            lv_Music.SelectedIndex = (tag % pager.pager.PageSize) == 0 ? pager.pager.PageSize - 1 : ((tag % pager.pager.PageSize) - 1);
            Point aP = e.GetPosition(lv_Music);
            object item = GetElementFromPoint(lv_Music, aP);
            // An open popup is closed at once. It reopens after the delay in SetVis only if the
            // element under the pointer resolves to a ShowMusic.
            if (P.IsOpen)
                P.IsOpen = false;
            if (item != null)
            {
                if (item is ShowMusic)
                {
                    ShowMusic music = (ShowMusic)item;
                    SetPopupVis(true);
                }
            }
        }

        void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            SetPopupVis(false);
        }

        void SetPopupVis(bool res)
        {
            // Aborting the previous timer thread before starting a new one means only the most
            // recent show or hide request reaches the popup.
            if (th != null) th.Abort();
            th = new Thread(new ParameterizedThreadStart(SetVis));
            th.Start(res);
        }

        delegate void SetDel(bool res);
        void SetVis(object param)
        {
            bool res = Convert.ToBoolean(param);
            SetDel del = new SetDel(SetDelMethod);
            if (res)
            {
                // Showing waits 500 ms and hiding waits 1000 ms, which gives the pointer time to
                // move from the row into the popup.
                Thread.Sleep(500);
            }
            else
            {
                Thread.Sleep(1000);
            }
            // P belongs to the UI thread, so the change is applied through a synchronous
            // Dispatcher.Invoke.
            this.Dispatcher.Invoke(del, res);
        }

        void SetDelMethod(bool re)
        {
            P.IsOpen = re;
        }

        void P_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the popup cancels the pending hide scheduled by StackPanel_MouseLeave, so
            // the popup stays open while the pointer is over it.
            if (th != null) th.Abort();
        }

        void P_MouseLeave(object sender, MouseEventArgs e)
        {
            P.IsOpen = false;
        }

        void SingleBtn_Click(object sender, RoutedEventArgs e)
        {
            // If ShowLogin returns false, the click is marked handled and no download command
            // runs.
            if (!ShowLogin())
            {
                e.Handled = true;
                return;
            }
            // The button's content is read as a 1-based row number, so content 3 selects index 2
            // before DownColdMusicCommand executes.
            int tag = Convert.ToInt32(((Button)sender).Content.ToString());
            lv_Music.SelectedIndex = (tag ) - 1 ;
            nmvm.DownColdMusicCommand.Execute(true);
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowLogin())
            {
                e.Handled = true;
                return;
            }
            nmvm.DownColdMusicALLCommand.Execute(true);
        }

        private void Btn_CDownClick(object sender, RoutedEventArgs e)
        {
            nmvm.DownLoad.Execute(true);
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            nmvm.ColdState = Visibility.Hidden;
        }
        public void CustomPop_SelectedChange(object sender, CustonPopArgs e)
        {
            string name = ((CustomPop)sender).Name;
            // The popup's Name picks the filter, and SelectIndex or SelectText is mapped onto a
            // view model property. An unmatched name or index leaves the filters unchanged, but
            // the query below still runs again from page 1.
            switch (name)
            {
                case "mnamepop":
                    switch (e.SelectIndex)
                    {
                        case 0:
                            nmvm.MusicType = 0;
                            break;
                        case 1:
                            nmvm.MusicType = 1;
                            break;
                        default:
                            break;
                    }
                    break;
                case "mlanguagepop":
                    // Choosing the all entry clears the language filter to an empty string. Any
                    // other text is used as it is.
                    nmvm.Lname = e.SelectText == "全部" ? "" : e.SelectText;
                    break;
                case "mdategepop":
                    // Index 0 spans from 1970-01-01 to now, index 1 covers the last 30 days and
                    // index 2 the last 60 days. Each range ends at the current time.
                    switch (e.SelectIndex)
                    {
                        case 0:
                            nmvm.ETime = DateTime.Now;
                            nmvm.BTime = new DateTime(1970, 1, 1);
                            break;
                        case 1:
                            nmvm.ETime = DateTime.Now;
                            nmvm.BTime = DateTime.Now.AddDays(-30);
                            break;
                        case 2:
                            nmvm.ETime = DateTime.Now;
                            nmvm.BTime = DateTime.Now.AddDays(-60);
                            break;
                        default:
                            break;
                    }
                    break;
                case "mthemepop":
                    // Only the text before the first colon is kept, so a choice shown as Pop:12
                    // filters on Pop.
                    nmvm.ThemeName = e.SelectText == "全部" ? "" : e.SelectText.Split(':')[0];
                    break;
                case "mhotpop":
                    nmvm.HotSort = e.SelectIndex ;
                    break;
                case "mtypepop":
                    // Indexes 0 to 3 map in order to Status values -1, 2, 3 and 0.
                    switch (e.SelectIndex)
                    {
                        case 0:
                            nmvm.Status = -1;
                            break;
                        case 1:
                            nmvm.Status = 2;
                            break;
                        case 2:
                            nmvm.Status = 3;
                            break;
                        case 3:
                            nmvm.Status = 0;
                            break;
                        default:
                            break;
                    }

                    break;
                case "msongpop":
                    switch (e.SelectIndex)
                    {
                        case 0:
                            // Indexes 0, 1 and 2 map in order to NewSong values -1, 1 and 0.
                            nmvm.NewSong = -1;
                            break;
                        case 1:
                            nmvm.NewSong = 1;
                            break;
                        case 2:
                            nmvm.NewSong = 0;
                            break;
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }
            //重置页数
            nmvm.PageIndex = 1;
            nmvm.QueryCommand.Execute(true);
        }

        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem m = sender as MenuItem;
                object obj = m.DataContext;
                if (obj is ShowMusic)
                {
                    // The menu item's Tag chooses both the type and the action. Tags up to 2 set
                    // Music_TypeID 1 and higher tags set 2. Odd tags run AddCmd and even tags run
                    // DelCmd, so tag 3 adds with type 2 and tag 4 deletes with type 2.
                    int tag = Convert.ToInt32(m.Tag);
                    ShowMusic sm = obj as ShowMusic;
                    sm.Music_TypeID = tag <= 2 ? 1 : 2;
                    Cloud.ViewModes.Client.BlackListViewModel.Instance.SelectedItem = sm;
                    if (tag % 2 != 0)
                    {
                        Cloud.ViewModes.Client.BlackListViewModel.Instance.AddCmd.Execute(true);
                    }
                    else
                    {
                        Cloud.ViewModes.Client.BlackListViewModel.Instance.DelCmd.Execute(true);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including one from a sender that is not a MenuItem, is caught
                // here, and the click then does nothing.
                ;
            }
        }
    }

}
