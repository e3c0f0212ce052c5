/*
 * Code-behind for a paged music list page that drives the CloudMusicViewModel singleton. When the
 * page loads, a background thread attaches the view model's load, search, count and message events
 * and calls ShowPage, then queues work on the UI thread that sets the DataContext and calls
 * ShowPage again. Completion events from the view model are passed through the Dispatcher to
 * update the pager and a count badge on the main window. Filter popups, the pager and the buttons
 * write query values onto the view model and run its commands, while a shared thread field delays
 * opening and closing of the hover popup P.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Cloud.ViewModes;
using Cloud.ShowModels;
using Common.com;
using Cloud.Foundations;
using Cloud.CustomerControl;
using Cloud.ViewModes.Client;

namespace Cloud.Views
{
    public partial class CloudMusic : BasePage
    {
        /// <summary>
        /// View-model wiring is hooked to Loaded, so it does not run until the page raises that
        /// event.
        /// </summary>
        public CloudMusic()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.Loaded += NewMusic_Loaded;
        }

        /// <summary>
        /// Assigned from the singleton in NewMusic_Loaded, and every handler below reads it, so
        /// none of them may run before Loaded.
        /// </summary>
        CloudMusicViewModel nmvm;

        /// <summary>
        /// The handler does not touch controls itself; it queues SetLeftCount on the page's
        /// Dispatcher so btnNew is changed on the UI thread whatever thread raises the event.
        /// </summary>
        void nmvm_GetCountComplete(object sender, CustomEventArgs<int> e)
        {
            this.Dispatcher.BeginInvoke(
               new HelperDelegate<int>(SetLeftCount),
               new Object[] { e.Result }
               );
        }

        void SetLeftCount(int count)
        {
            // With no main window instance the badge is left as it is.
            if (MainWindow.Instance == null)
            {
                return;
            }

            // A zero count hides the badge, and any other value shows it with the number as
            // content; for example, 5 makes it visible with content 5.
            if (count == 0)
            {
                MainWindow.Instance.btnNew.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                MainWindow.Instance.btnNew.Visibility = System.Windows.Visibility.Visible;
                MainWindow.Instance.btnNew.Content = count;
            }
        }

        void NewMusic_Loaded(object sender, RoutedEventArgs e)
        {
            nmvm = CloudMusicViewModel.Instance;
            // This local thread is separate from the field th that the popup timing uses.
            Thread th = new Thread(AnsyLoad);
            th.IsBackground = true;
            th.Start();

            // These defaults remain unless a user name is set, in which case the name is shown and
            // the type text depends on whether MealTitile is null according to ValidHelper.IsNull.
            txb_Name.Text = "游客";
            txb_Type.Text = "普通用户";

            if (!string.IsNullOrEmpty(Global.Instance.UserName))
            {
                txb_Name.Text = Global.Instance.UserName;
                txb_Type.Text = ValidHelper.IsNull(Global.Instance.MealTitile) ? "普通用户" : "付费用户";
            }
        }

        private void AnsyLoad()
        {
            // Each handler is removed before it is added, so running Loaded again does not attach
            // a second copy; removing a handler that is not attached does nothing.
            nmvm.LoadComplete -= new EventHandler<CustomEventArgs<int>>(nmvm_LoadComplete);
            nmvm.LoadComplete += new EventHandler<CustomEventArgs<int>>(nmvm_LoadComplete);
            nmvm.SearchComplete -= new EventHandler<EventArgs>(nmvm_SearchComplete);
            nmvm.SearchComplete += new EventHandler<EventArgs>(nmvm_SearchComplete);
            nmvm.GetCountComplete -= new EventHandler<CustomEventArgs<int>>(nmvm_GetCountComplete);
            nmvm.GetCountComplete += new EventHandler<CustomEventArgs<int>>(nmvm_GetCountComplete);
            nmvm.OnShowMessageBox -= OnShowTip;
            nmvm.OnShowMessageBox += OnShowTip;
            nmvm.ShowPage();
            // The first ShowPage runs on the background thread, and AnsyLoadDel is then queued so
            // the DataContext is set on the UI thread.
            this.Dispatcher.BeginInvoke(new LoadDel(AnsyLoadDel));
        }

        private void AnsyLoadDel()
        {
            this.DataContext = nmvm;
            nmvm.ShowPage();
        }

        void nmvm_SearchComplete(object sender, EventArgs e)
        {
            // Sort descriptions on the list's view are cleared after a search, so the items keep
            // the order the view model supplies.
            SortDescriptionCollection scecs = lv_Music.Items.SortDescriptions;
            if (scecs.Count > 0)
            {
                scecs.Clear();
            }
        }

        void nmvm_LoadComplete(object sender, CustomEventArgs<int> e)
        {
            // e.Result is the page count, and it is sent to SetPage on the UI thread together with
            // the current PageSize.
            this.Dispatcher.BeginInvoke(
                new SetPageCountDelegate(SetPage),
                new Object[] { e.Result, nmvm.PageSize }
                );
        }

        void SetPage(int pageCount, int pageSize)
        {
            // setPagePara takes the page size first, then the page count, then the current index.
            pager.setPagePara(pageSize, pageCount, nmvm.PageIndex);
        }

        private void pager_EventPaging(object sender, EventPagingArg e)
        {
            // Indexes below 1 or above the pager's page count are ignored, and a valid one is
            // stored before the query runs again.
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
            // Tag is read as a 1-based running number across pages and turned into a row on the
            // current page; with PageSize 20, tag 45 gives 45 % 20 = 5 and index 4, and tag 40
            // gives 0 and so the last row, index 19.
            int tag = int.Parse((sender as StackPanel).Tag.ToString());

            lv_Music.SelectedIndex = tag % pager.pager.PageSize == 0 ? pager.pager.PageSize - 1 : tag % pager.pager.PageSize - 1;

            Point pt = e.GetPosition(lv_Music);
            object obj = this.GetElementFromPoint(lv_Music, pt);

            // Any open popup is closed first, and it is scheduled to open again only when the
            // element under the pointer is a ShowMusic item.
            if (P.IsOpen) P.IsOpen = false;

            if (obj != null && obj is ShowMusic)
            {
                ShowMusic dat = (ShowMusic)obj;
                SetPopupVis(true);
            }
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            SetPopupVis(false);
        }

        /// <summary>
        /// Each call stops the pending timing thread held in the shared field and starts a new one,
        /// so only the latest enter or leave sets the popup state.
        /// </summary>
        private void SetPopupVis(bool res)
        {
            if (th != null) th.Abort();
            th = new Thread(SetVis);
            th.Start(res);
        }

        Thread th;

        /// <summary>
        /// Opening waits 500 ms and closing waits 1000 ms before Dispatcher.Invoke sets IsOpen on
        /// the UI thread, which leaves time to move the pointer into P, whose MouseEnter stops the
        /// pending close.
        /// </summary>
        private void SetVis(object param)
        {
            bool res = Convert.ToBoolean(param);
            SetDel setDel = new SetDel(SetDelMethod);
            if (res) System.Threading.Thread.Sleep(500);
            else System.Threading.Thread.Sleep(1000);
            this.Dispatcher.Invoke(setDel, res);
        }

        private delegate void SetDel(bool res);

        private void SetDelMethod(bool re)
        {
            P.IsOpen = re;
        }

        private void P_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the popup stops the pending thread, so a close scheduled when the pointer
            // left the row never applies.
            if (th != null) th.Abort();
        }

        private void P_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the popup closes it at once, with no delay.
            P.IsOpen = false;
        }

        private void SingleBtn_Click(object sender, RoutedEventArgs e)
        {
            // When ShowLogin returns false the click is marked handled and nothing is downloaded.
            if (!ShowLogin())
            {
                e.Handled = true;
                return;
            }

            // The button content is a 1-based row number, so content 3 selects index 2 and the
            // download command acts on that row.
            int tag = int.Parse((sender as Button).Content.ToString());
            lv_Music.SelectedIndex = tag - 1;
            nmvm.DownColdMusicCommand.Execute(true);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowLogin())
            {
                e.Handled = true;
                return;
            }

            // After the same login check, this runs the command that downloads all items.
            nmvm.DownColdMusicALLCommand.Execute(true);
        }

        private void Btn_CDownClick(object sender, RoutedEventArgs e)
        {
            nmvm.DownLoad.Execute(true); ;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            nmvm.ColdState = Visibility.Collapsed;
        }


        public void CustomPop_SelectedChange(object sender, CustonPopArgs e)
        {
            // The popup is chosen by its Name, and an unmatched name changes no filter but still
            // resets the page and queries again.
            string name = (sender as CustomPop).Name;
            switch (name)
            {
                case "mnamepop":
                    switch (e.SelectIndex)
                    {
                        case 0: nmvm.MusicType = 0;
                            break;
                        case 1: nmvm.MusicType = 1;
                            break;
                        default:
                            break;
                    }
                    break;
                case "mlanguagepop":
                    // Selecting the literal option text clears the language filter to an empty
                    // string, and any other text is used as it is.
                    nmvm.Lname = e.SelectText == "全部" ? "" : e.SelectText;
                    break;
                case "mdategepop":
                    switch (e.SelectIndex)
                    {
                        // Index 0 sets a range from 1970-01-01 to now, and indexes 1 and 2 cover
                        // the last 30 and 60 days; ETime is always now.
                        case 0:
                            nmvm.ETime = DateTime.Now;
                            nmvm.BTime = new DateTime(1970, 1, 1);
                            break;
                        case 1:
                            nmvm.ETime = DateTime.Now;
                            nmvm.BTime = DateTime.Now.AddDays(-30.0);
                            break;
                        case 2:
                            nmvm.ETime = DateTime.Now;
                            nmvm.BTime = DateTime.Now.AddDays(-60.0);
                            break;
                        default:
                            break;
                    }
                    break;
                case "mthemepop":
                    // Only the text before the first colon becomes the theme, so "Rock:12" gives
                    // "Rock".
                    nmvm.ThemeName = e.SelectText == "全部" ? "" : e.SelectText.Split(':')[0];
                    break;
                case "mhotpop":
                    nmvm.HotSort = e.SelectIndex;
                    break;
                case "mtypepop":
                    // List positions map to status codes 0 to -1, 1 to 2, 2 to 3 and 3 to 0, and
                    // other positions leave Status unchanged.
                    switch (e.SelectIndex)
                    {
                        case 0: nmvm.Status = -1;
                            break;
                        case 1: nmvm.Status = 2;
                            break;
                        case 2: nmvm.Status = 3;
                            break;
                        case 3: nmvm.Status = 0;
                            break;
                        default:
                            break;
                    }
                    break;
                case "msongpop":
                    switch (e.SelectIndex)
                    {
                        // Positions 0, 1 and 2 give NewSong the values -1, 1 and 0.
                        case 0: nmvm.NewSong = -1;
                            break;
                        case 1: nmvm.NewSong = 1;
                            break;
                        case 2: nmvm.NewSong = 0;
                            break;
                    }
                    break;
            }
            // Every filter change goes back to page 1 before querying, so the old index cannot
            // fall past the new result's page count.
            nmvm.PageIndex = 1;
            nmvm.QueryCommand.Execute(true);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;
                object tag = menuItem.DataContext;
                if (tag is ShowMusic)
                {
                    // A Tag of 1 or 2 sets type 1, and higher values set type 2; odd tags add to
                    // the black list and even tags remove, so tag 3 adds with type 2 and tag 2
                    // removes with type 1.
                    int index = Convert.ToInt32(menuItem.Tag);
                    ShowMusic et = tag as ShowMusic;
                    et.Music_TypeID = index <= 2 ? 1 : 2;
                    BlackListViewModel.Instance.SelectedItem = et;
                    if (index % 2 != 0)
                    {
                        //加入黑名单
                        BlackListViewModel.Instance.AddCmd.Execute(true);
                    }
                    else
                    {
                        //解除黑名单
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
