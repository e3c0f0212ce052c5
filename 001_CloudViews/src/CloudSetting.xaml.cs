/*
 * Code-behind for the settings window: a column of menu buttons switches which StackPanel section
 * is visible, while the settings themselves bind to the shared SettingViewModel.Int singleton. The
 * constructor picks the starting section, subscribes to the view model's message and save-complete
 * events, and Closing removes those subscriptions again. Saving goes through Button_Click, which
 * may ask the user to confirm the download hours before calling SaveCommand; a successful
 * SaveComplete then closes the window. The numeric text boxes share key filtering, value clamping
 * and a focus trick that selects all text on the first click.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

using Cloud.Foundations;
using Cloud.ViewModes.Client;
using Cloud.CustomerControl;
using Cloud.ShowModels;
using Cloud.ViewModes;



namespace Cloud.Views
{
    /// <summary>
    /// CloudSetting.xaml 的交互逻辑
    /// </summary>
    public partial class CloudSetting : Window
    {
        /// <summary>
        /// The currently selected menu button; its Tag is "1" while it is selected and is cleared
        /// when another button takes over.
        /// </summary>
        Button bbbtn;
        /// <summary>
        /// The section panel currently shown; SetMenu_Click hides it before making the next panel
        /// visible.
        /// </summary>
        StackPanel spbefore = null;
        public CloudSetting()
            : this(1)
        { }

        /// <summary>
        /// index picks the starting section: 1 bases, 2 down, 3 add, 4 downmusic, 5 about, 6 movie.
        /// The parameterless constructor passes 1.
        /// </summary>
        public CloudSetting(int index /*组件下标*/)
        {
            InitializeComponent();
            // The about panel binds to AppManager.Instance, and the two text blocks below build
            // their captions from its AppName.
            this.about.DataContext = AppManager.Instance;
            this.tbabout.Text = "关于" + AppManager.Instance.AppName;
            this.aboutdesc.Text = "    " + AppManager.Instance.AppName + ",它是示例软件公司为了用户方便歌曲的下载，从而提供了一套供用户下载歌曲的软件";
            switch (index)
            {
                case 1: bbbtn = btna;
                    bases.Visibility = System.Windows.Visibility.Visible;
                    spbefore = bases;
                    break;
                case 2: bbbtn = btnb;
                    down.Visibility = System.Windows.Visibility.Visible;
                    spbefore = down;
                    break;
                case 3: bbbtn = btnm;
                    add.Visibility = System.Windows.Visibility.Visible;
                    spbefore = add;
                    break;
                case 4: bbbtn = btxg;
                    downmusic.Visibility = System.Windows.Visibility.Visible;
                    spbefore = downmusic;
                    break;
                case 5: bbbtn = btnd;
                    about.Visibility = System.Windows.Visibility.Visible;
                    spbefore = about;
                    break;
                case 6: bbbtn = btmoive;
                    movie.Visibility = System.Windows.Visibility.Visible;
                    spbefore = movie;
                    break;
            }
            // Marks the starting button as selected, the same way SetMenu_Click marks a clicked
            // one.
            bbbtn.Tag = "1";
            this.DataContext = SettingViewModel.Int;
            // The view model is a shared singleton, so these handlers stay attached until
            // CloudSetting_Closing detaches them. Each new window adds its own pair.
            SettingViewModel.Int.OnShowMessageBox += new EventHandler<MessageBoxArgs>(svm_OnShowMessageBox);
            SettingViewModel.Int.SaveComplete += new EventHandler<CustomEventArgs<bool>>(svm_SaveComplete);
            this.Closing += new CancelEventHandler(CloudSetting_Closing);
            this.Loaded += new RoutedEventHandler(CloudSetting_Loaded);
        }

        /// <summary>
        /// Path rows depend on the saved settings. With IsAutoPath off, sp_Movieaddpath is shown,
        /// and sp_frompath is shown only when ServerModel equals the literal checked below. With
        /// IsAutoPath on, sp_addpath is hidden instead.
        /// </summary>
        void CloudSetting_Loaded(object sender, RoutedEventArgs e)
        {
            if (!SettingViewModel.Int.Setting.IsAutoPath)
            {
                if (SettingViewModel.Int.Setting.ServerModel == "主从组")
                {
                    sp_frompath.Visibility = Visibility.Visible;
                }
                sp_Movieaddpath.Visibility = Visibility.Visible;
            }
            else
            {
                sp_addpath.Visibility = Visibility.Hidden;
            }

        }
        #region "消息处理"

        void svm_OnShowMessageBox(object sender, MessageBoxArgs e)
        {
            // The view model may raise this event off the UI thread, so TipShow runs through
            // Dispatcher.Invoke. Invoke blocks the raising thread until TipShow returns.
            this.Dispatcher.Invoke(new ShowTipDel(this.TipShow), new object[] { e.Message, e.Title, e.button, e.icon });
        }
        private void TipShow(string Message, string Title, CustomBoxButtons button, CustomBoxIcon icon)
        {
            CustomBox.Show(Message, Title, button, icon, this);
        }
        void svm_SaveComplete(object sender, CustomEventArgs<bool> e)
        {
            // Marshalled to the UI thread like the message box. SetBtn closes the window only when
            // the save reports true, so on false it stays open for corrections.
            this.Dispatcher.Invoke(new HelperDelegate<bool>(this.SetBtn), new object[] { e.Result });
        }

        private void SetBtn(bool obj)
        {
            if (obj)
            {
                this.Close();
            }
        }
        #endregion
        #region "窗口事件"


        void CloudSetting_Closing(object sender, CancelEventArgs e)
        {
            // Detaching from the singleton's events keeps it from calling into a closed window and
            // from holding a reference to it.
            SettingViewModel.Int.OnShowMessageBox -= svm_OnShowMessageBox;
            SettingViewModel.Int.SaveComplete -= svm_SaveComplete;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        #endregion

        private void hyl_Http_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor-site.example");
        }
        /// <summary>
        /// 菜单事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetMenu_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (bbbtn == button)//防止多次点击
            {
                return;
            }
            // The previous button's marker is cleared and its panel hidden before the new ones are
            // set, so the marker and the visible panel move together.
            if (bbbtn != null)
                bbbtn.Tag = "";
            button.Tag = "1";
            bbbtn = button;
            if (spbefore != null)
            {
                spbefore.Visibility = System.Windows.Visibility.Hidden;
            }
            // The clicked button's Name picks the panel. btnc's section, uselike, is the one that
            // the constructor's index cannot open.
            switch (button.Name.ToString())
            {
                case "btna":
                    bases.Visibility = System.Windows.Visibility.Visible;
                    spbefore = bases;
                    break;
                case "btnb":
                    down.Visibility = System.Windows.Visibility.Visible;
                    spbefore = down;
                    break;
                case "btnc":
                    uselike.Visibility = System.Windows.Visibility.Visible;
                    spbefore = uselike;
                    break;
                case "btnd":
                    about.Visibility = System.Windows.Visibility.Visible;
                    spbefore = about;
                    break;
                case "btnm":
                    add.Visibility = System.Windows.Visibility.Visible;
                    spbefore = add;
                    break;
                case "btxg":
                    downmusic.Visibility = System.Windows.Visibility.Visible;
                    spbefore = downmusic;
                    break;
                case "btmoive":
                    movie.Visibility = System.Windows.Visibility.Visible;
                    spbefore = movie;
                    break;
            }

        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            SettingViewModel.Int.SetHostCommand.Execute(true);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus away from the box being edited lets a LostFocus-triggered binding push
            // its value before DownETime is read.
            this.txt_Visable.Focus();
            // Asks for confirmation when the end hour is past 20 or is not after the start hour.
            // For example, start 22 and end 3 prompts because 3 <= 22, while start 1 and end 20
            // saves directly.
            if (SettingViewModel.Int.DownETime > 20 || (SettingViewModel.Int.DownETime <= SettingViewModel.Int.DownBTime))
            {
                if (CustomBox.Show("建议下歌时间1-20点，避免营业高峰时段歌曲下载影响微信点歌等90后相关服务，是否继续？", "提示", CustomBoxButtons.OKCancel, CustomBoxIcon.Question, this) != MessageBoxResult.OK)
                {
                    return;
                }
            }
            // Runs after OK, or when no prompt was needed. The window closes later, and only when
            // SaveComplete reports true.
            SettingViewModel.Int.SaveCommand.Execute(false);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picks the wording from the two combo box positions. Start index 2 and end index 5
            // give the same-day text; equal indexes, or a start after the end, give the next-day
            // text.
            if (cb_start.SelectedIndex < cb_end.SelectedIndex)
            {
                txt_content.Text = "点到";
            }
            else
            {
                txt_content.Text = "点到次日";
            }
        }

        private void ComboBox_DmSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same rule as ComboBox_SelectionChanged, applied to the cb_dm pair and txt_dmcontent.
            if (cb_dmstart.SelectedIndex < cb_dmend.SelectedIndex)
            {
                txt_dmcontent.Text = "点到";
            }
            else
            {
                txt_dmcontent.Text = "点到次日";
            }
        }


        /// <summary>
        /// After each insertion, if the whole text no longer parses as a double, the inserted
        /// characters are removed and the caret goes back to the insertion offset. Each Text
        /// assignment below raises TextChanged again, so the handler re-enters and the nested call
        /// sees the corrected value.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            TextChange[] arr = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(arr, 0);
            // Only the first change in the batch is examined.
            int idx = arr[0].Offset;
            if (arr[0].AddedLength > 0)
            {
                double tmp = 0;
                if (!double.TryParse(textBox.Text, out tmp))
                {
                    textBox.Text = textBox.Text.Remove(idx, arr[0].AddedLength);
                    textBox.Select(idx, 0);
                }
            }
            // txt_speed needs a whole number and falls back to 0 when it is empty or not an
            // integer. A typed 1.5 passes the double check above but still becomes 0.
            if (textBox.Name == "txt_speed")
            {
                if (textBox.Text == string.Empty)
                {
                    textBox.Text = "0";
                }
                int temp = 0;
                if (!int.TryParse(textBox.Text, out temp))
                {
                    textBox.Text = "0";
                }
            }
            else
            {
                // The other boxes fall back to 1 and are clamped to 1..20. For example, 0 becomes
                // 1 and 35 becomes 20.
                if (textBox.Text == string.Empty)
                {
                    textBox.Text = "1";
                    textBox.SelectionStart = 1;
                }
                int number = 0;
                if (!int.TryParse(textBox.Text, out number))
                {
                    textBox.Text = "1";
                }
                if (Convert.ToInt32(textBox.Text) <= 0)
                {
                    textBox.Text = "1";
                }
                if (Convert.ToInt32(textBox.Text) > 20)
                {
                    textBox.Text = "20";
                }
                if (textBox.Name == "datasyn")
                {
                    if (Convert.ToInt32(textBox.Text) > 24)
                    {
                        textBox.Text = "24";
                    }
                }
                // txt_down is capped further at 5. Typing 25 is first clamped to 20 and then set
                // to 5.
                if (textBox.Name == "txt_down")
                {
                    if (Convert.ToInt32(textBox.Text) > 5)
                    {
                        textBox.Text = "5";
                    }
                }
            }

        }

        /// <summary>
        /// Filters keys before the box sees them. Numpad digits, unshifted top-row digits, a single
        /// period, Delete, Backspace, Left and Right pass; any other key, including the numpad
        /// decimal key, is swallowed.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if ((e.Key >= Key.D0 && e.Key <= Key.D9) || e.Key == Key.OemPeriod)
            {
                // With Shift, these keys produce symbols instead of digits, so they are blocked.
                if (e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
                {
                    // A second period is refused, which keeps at most one decimal point in typed
                    // input.
                    if (textBox.Text.Contains(".") && e.Key == Key.OemPeriod)
                    {
                        e.Handled = true;
                        return;
                    }
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Selects all text on focus and removes the mouse interceptor, so later clicks while
        /// focused place the caret normally.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
            (sender as TextBox).PreviewMouseDown -= new MouseButtonEventHandler(TextBox_MouseLeftButtonDown);
        }

        /// <summary>
        /// While the box is unfocused, this focuses it and swallows the mouse press, so the press
        /// cannot clear the selection that GotFocus just made.
        /// </summary>
        void TextBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).Focus();
            e.Handled = true;
        }
        /// <summary>
        /// Re-attaches the interceptor, so the next click into the box selects all its text again.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).PreviewMouseDown += new MouseButtonEventHandler(TextBox_MouseLeftButtonDown);
        }
    }
}
