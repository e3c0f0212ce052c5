/*
 * Drives a three-step upload wizard whose panels one, two and three are handed to
 * UploadMusicViewModel, which does the uploading. The markers next1, uploadb, next2, complete and
 * choice carry Tag values "1", "0" or empty to show progress. The upload button moves to panel two
 * only when the view model's Flag is set. Its completion event moves to panel three and runs
 * AddUploadMusicCommand, and finishing or cancelling returns to panel one with the markers
 * cleared.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Win32;
using Cloud.ViewModes.Client;
using Cloud.FileTransmit;
using Cloud.ViewModes;
using Cloud.CustomerControl;
using Cloud.Foundations;
namespace Cloud.Views
{
    /// <summary>
    /// UpLoad.xaml 的交互逻辑
    /// </summary>
    public partial class UpLoad : BasePage
    {
        private delegate void UpComplete();

        UploadMusicViewModel umvm;
        public UpLoad()
        {
            InitializeComponent();
            umvm = UploadMusicViewModel.GetInstance(one, two, three);
            // Tips from the view model are shown over panel one, and its completion event drives
            // UploadCom.
            umvm.UploadCompleteEvent += new UpLoadComplete(umvm_UploadCompleteEvent);
            umvm.OnShowTip += new EventHandler<TipArgs>(umvm_OnShowTip);
            this.DataContext = umvm;
            this.Loaded += new RoutedEventHandler(UpLoad_Loaded);
        }

        void UpLoad_Loaded(object sender, RoutedEventArgs e)
        {
            // When the view model is already in its loop-upload state, the markers start with
            // choice done and the upload step under way.
            if (umvm.UState == Cloud.FileTransmit.UpLoad.UpLoadState.循环上传)
            {
                choice.Tag = "1";
                next1.Tag = "0";
                uploadb.Tag = "0";
            }
        }

        void umvm_OnShowTip(object sender, TipArgs e)
        {
            ShowMessage(e.Meg, e.Res, one);
        }

        void umvm_UploadCompleteEvent()
        {
            // Invoke moves UploadCom onto the UI thread, because the panels and their Tags may
            // only be changed there.
            this.Dispatcher.Invoke(new UpComplete(this.UploadCom));
        }

        private void UploadCom()
        {
            next1.Tag = "1";
            uploadb.Tag = "1";
            next2.Tag = "1";
            complete.Tag = "0";
            one.Visibility = Visibility.Hidden;
            two.Visibility = Visibility.Hidden;
            three.Visibility = Visibility.Visible;
            umvm.AddUploadMusicCommand.Execute(true);
        }
        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cancel stops the upload first, then resets to panel one with next1 and uploadb
            // cleared.
            umvm.StopUploadCommand.Execute(true);
            one.Visibility = Visibility.Visible;
            two.Visibility = Visibility.Hidden;
            three.Visibility = Visibility.Hidden;
            next1.Tag = "";
            uploadb.Tag = "";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            umvm.UploadCommand.Execute(true);
            // Flag is read after UploadCommand has run. When it is false, the page stays on panel
            // one.
            if (umvm.Flag)
            {
                next1.Tag = "0";
                uploadb.Tag = "0";
                one.Visibility = Visibility.Hidden;
                two.Visibility = Visibility.Visible;
                three.Visibility = Visibility.Hidden;
            }
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            choice.Tag = "1";
        }
        /// <summary>
        /// 添加歌曲（第六步）

        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            complete.Tag = "1";
            CustomBox.Show("上传歌曲信息保存成功", "提示", CustomBoxButtons.OK, CustomBoxIcon.Success, (Window)ManageHelper.MainWindow);
            // Clearing FilePath and every marker puts the wizard back in its first-step state for
            // the next upload.
            umvm.FilePath = "";
            one.Visibility = Visibility.Visible;
            two.Visibility = Visibility.Hidden;
            three.Visibility = Visibility.Hidden;
            next1.Tag = "";
            uploadb.Tag = "";
            next2.Tag = "";
            complete.Tag = "";
        }

    }
}
