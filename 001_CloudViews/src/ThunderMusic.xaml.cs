/*
 * Code-behind for a paged, filterable music list bound to the singleton ThunderMusicViewModel. On
 * load it fills in the user labels, then on a background thread subscribes to the view model's
 * load, search, count and message events before showing the page. Results come back through the
 * dispatcher to drive the pager, clear sorting and update a count badge on the main window. Filter
 * popups, paging, download buttons and context-menu items first write view-model properties or the
 * list selection, then run a command that uses that state. A hover popup is opened and closed
 * after a delay by a worker thread kept in a shared field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cloud.ViewModes;
using Cloud.ViewModes.Client;
using System.Threading;
using Cloud.ShowModels;
using System.ComponentModel;
using Cloud.Foundations;


namespace Cloud.Views
{
    public partial class ThunderMusic : BasePage
    {
        ThunderMusicViewModel nmvm;
        /// <summary>
        /// Holds only the pending popup-delay thread from SetPopupVis; the load thread in
        /// NewMusic_Loaded is a separate local variable.
        /// </summary>
        private Thread th=null;
        public ThunderMusic()
        {
            InitializeComponent();
            this.Loaded+=new RoutedEventHandler(NewMusic_Loaded);
        }

        void nmvm_GetCountComplete(object sender, CustomEventArgs<int> e)
        {
            this.Dispatcher.BeginInvoke(new HelperDelegate<int>(SetLeftCount), e.Result);
        }

        private void SetLeftCount(int count)
        {
            // Nothing is updated if the main window does not exist yet.
            if (MainWindow.Instance == null)
            {
                return;
            }

            // A count of zero hides the badge; any other value is shown as its content, for
            // example 5 shows "5".
            if (count == 0)
            {
                MainWindow.Instance.btnNew.Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                MainWindow.Instance.btnNew.Visibility = Visibility.Visible;
                MainWindow.Instance.btnNew.Content = count;
            }
        }

        private void NewMusic_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is fetched on the UI thread before the worker starts, so AnsyLoad and
            // AnsyLoadDel see the same instance.
            nmvm = ThunderMusicViewModel.Instance;
            Thread th = new Thread(new ThreadStart(AnsyLoad));
            th.IsBackground = true;
            th.Start();
            // Guest defaults apply unless a user name is set; then the type label depends on
            // whether ValidHelper.IsNull reports MealTitile as empty.
            txb_Name.Text = "游客";
            txb_Type.Text = "普通用户";
            if (!string.IsNullOrEmpty(Global.Instance.UserName))
            {
                txb_Name.Text = Global.Instance.UserName;
                txb_Type.Text = Common.com.ValidHelper.IsNull(Global.Instance.MealTitile) ? "普通用户" : "付费用户";
            }
        }


        private void AnsyLoad()
        {
            // Each handler is removed before being added, so reloading the page never stacks
            // duplicate subscriptions on the singleton.
            nmvm.LoadComplete -= new EventHandler<CustomEventArgs<int>>(nmvm_LoadComplete);
            nmvm.LoadComplete += new EventHandler<CustomEventArgs<int>>(nmvm_LoadComplete);
            nmvm.SearchComplete -= new EventHandler<EventArgs>(nmvm_SearchComplete);
            nmvm.SearchComplete += new EventHandler<EventArgs>(nmvm_SearchComplete);
            nmvm.GetCountComplete -= new EventHandler<CustomEventArgs<int>>(nmvm_GetCountComplete);
            nmvm.GetCountComplete += new EventHandler<CustomEventArgs<int>>(nmvm_GetCountComplete);
            nmvm.OnShowMessageBox -= new EventHandler<MessageBoxArgs>(OnShowTip);
            nmvm.OnShowMessageBox+=new EventHandler<MessageBoxArgs>(OnShowTip);
            nmvm.ShowPage();
            this.Dispatcher.BeginInvoke(new LoadDel(AnsyLoadDel));
        }

        private void AnsyLoadDel()
        {
            this.DataContext = nmvm;
            nmvm.ShowPage();
        }

        private void nmvm_SearchComplete(object sender, EventArgs e)
        {
            // Clearing any column sort lets the new search results show in the order the view
            // model supplies.
            SortDescriptionCollection sdc = this.lv_Music.Items.SortDescriptions;
            if (sdc.Count > 0)
            {
                sdc.Clear();
            }
        }

        private void nmvm_LoadComplete(object sender, CustomEventArgs<int> e)
        {
            this.Dispatcher.BeginInvoke(new SetPageCountDelegate(SetPage), e.Result, nmvm.PageSize);
        }

        private void SetPage(int pageCount, int pageSize)
        {
            this.pager.setPagePara(pageSize, pageCount, nmvm.PageIndex);
        }

        private void pager_EventPaging(object sender, Cloud.CustomerControl.EventPagingArg e)
        {
            // Only page numbers from 1 to PageCount are accepted before the query reruns.
            if (e.NewPageIndex >= 1 && e.NewPageIndex <= pager.pager.PageCount)
            {
                nmvm.PageIndex = e.NewPageIndex;
                nmvm.QueryCommand.Execute(true);
            }
        }

        private void ListView_Click(object sender, RoutedEventArgs e)
        {
        }

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // The Tag holds a 1-based overall row number, which is turned into a 0-based row on
            // the current page. With PageSize 20, Tag 23 gives 2, and Tag 40 gives 19 through the
            // zero-remainder branch.
            int _index = Convert.ToInt32((sender as StackPanel).Tag.ToString());
            this.lv_Music.SelectedIndex = _index % this.pager.pager.PageSize == 0 ? this.pager.pager.PageSize - 1 : _index % this.pager.pager.PageSize - 1;
            Point mousePoint = e.GetPosition(this.lv_Music);
            object item = GetElementFromPoint(lv_Music, mousePoint);
            // An already open popup is closed first, so it reopens after the show delay for the
            // new row.
            if (P.IsOpen)
            {
                P.IsOpen = false;
            }
            if (item != null && item is ShowMusic)
            {
                ShowMusic _showMusicModel = (ShowMusic)item;
                SetPopupVis(true);
            }
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            SetPopupVis(false);
        }

        #region popup操作
        private delegate void SetDel(bool res);
        /// <summary>
        /// Aborting the previous delay thread lets only the latest show or hide request take
        /// effect.
        /// </summary>
        private void SetPopupVis(bool res)
        {
            if (th != null)
            {
                th.Abort();
            }
            th = new System.Threading.Thread(new ParameterizedThreadStart(SetVis));
            th.Start(res);
        }

        private void SetVis(object param)
        {
            bool res = Convert.ToBoolean(param);
            SetDel _setDel = new SetDel(SetDelMethod);            
            // Opening waits 500 ms and closing waits 1000 ms, giving the mouse time to move from
            // the row into the popup.
            if (res)
            {
                System.Threading.Thread.Sleep(500);
            }
            else
            {
                System.Threading.Thread.Sleep(1000);
            }
            // P belongs to the UI thread, so the change is sent through the dispatcher.
            this.Dispatcher.Invoke(_setDel, res);
        }

        private void SetDelMethod(bool re)
        {
            P.IsOpen = re;
        }

        private void P_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the popup aborts a pending hide, so the popup stays open while the pointer
            // is over it.
            if (th != null)
            {
                th.Abort();
            }
        }

        private void P_MouseLeave(object sender, MouseEventArgs e)
        {
            P.IsOpen = false;
        }
        #endregion 

        private void SingleBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowLogin())
            {
                e.Handled = true;
                return;
            }

            // The button's Content is the 1-based row number, so "3" selects row 2 before the
            // single-download command runs.
            int _index = Convert.ToInt32((sender as Button).Content.ToString());
            this.lv_Music.SelectedIndex = _index - 1;
            nmvm.DownColdMusicCommand.Execute(true);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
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
            // The popup's name picks which filter to change; an index not listed leaves that
            // filter as it was.
            switch (((CustomPop)sender).Name)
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
                    }
                    break;
                case "mlanguagepop":
                    // The "全部" entry clears the language filter to an empty string.
                    nmvm.Lname = e.SelectText == "全部" ? "" : e.SelectText;
                    break;
                case "mdategepop":
                    switch (e.SelectIndex)
                    {
                        // Index 0 spans from 1970-01-01 to now, while 1 and 2 cover the last 30
                        // and 60 days up to now.
                        case 0:
                            nmvm.ETime = System.DateTime.Now; nmvm.BTime = new DateTime(1970, 1, 1);
                            break;
                        case 1:
                            nmvm.ETime = System.DateTime.Now; nmvm.BTime = System.DateTime.Now.AddDays(-30);
                            break;
                        case 2:
                            nmvm.ETime = System.DateTime.Now; nmvm.BTime = System.DateTime.Now.AddDays(-60);
                            break;
                    }
                    break;
                case "mthemepop":
                    // Only the text before the first colon is kept, so "Rock:12" filters on
                    // "Rock".
                    nmvm.ThemeName = e.SelectText == "全部" ? "" : e.SelectText.Split(':')[0];
                    break;
                case "mhotpop":
                    nmvm.HotSort = e.SelectIndex;
                    break;
                case "mtypepop":
                    switch (e.SelectIndex)
                    {                        
                        // Selector positions 0 to 3 map to Status -1, 2, 3 and 0.
                        case 0:nmvm.Status = -1;
                            break;
                        case 1: nmvm.Status = 2;
                            break;
                        case 2: nmvm.Status = 3;
                            break;
                        case 3: nmvm.Status = 0;
                            break;
                    }
                    break;
                case "msongpop":
                    switch (e.SelectIndex)
                    {
                        // Positions 0, 1 and 2 map to NewSong -1, 1 and 0.
                        case 0: nmvm.NewSong = -1;
                            break;
                        case 1: nmvm.NewSong = 1;
                            break;
                        case 2: nmvm.NewSong = 0;
                            break;
                    }
                    break;
            }
            // Any filter change restarts at page 1 before querying, so the page index never points
            // past the new result set.
            nmvm.PageIndex = 1;
            nmvm.QueryCommand.Execute(true);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                object obj = item.DataContext;
                if (obj is ShowMusic)
                {
                    int tag = Convert.ToInt32(item.Tag);
                    ShowMusic musicModel = obj as ShowMusic;
                    // Tags 1 and 2 set Music_TypeID 1, and higher tags set 2.
                    if (tag <= 2)
                    {
                        musicModel.Music_TypeID = 1;
                    }
                    else
                    {
                        musicModel.Music_TypeID = 2;
                    }
                    // The blacklist commands work on SelectedItem, so the item must be assigned
                    // before either command runs.
                    BlackListViewModel.Instance.SelectedItem = musicModel;
                    // Odd tags add the item and even tags remove it, so tags 1 to 4 mean add type
                    // 1, remove type 1, add type 2 and remove type 2.
                    if (tag % 2 != 0)
                    {
                        BlackListViewModel.Instance.AddCmd.Execute(true);
                    }
                    else
                    {
                        BlackListViewModel.Instance.DelCmd.Execute(true);
                    }
                }
            }
            catch (Exception ex)
            { 
            
            }
        }

    }
}
