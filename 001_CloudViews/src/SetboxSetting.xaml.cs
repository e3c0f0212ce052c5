using System.Collections.Generic;
using System.Windows;
using Cloud.DataAccess;
using Cloud.ShowModels;

namespace Cloud.Views
{
    /// <summary>
    /// 加密锁还没有机顶盒设置时 (主窗口打开时 OpenAccess.settings 为空) 弹出: 从机型列表 (getstbtypes) 选一种,
    /// 把 stbtypename/ish265/isdownmp3 存到云平台 (settings, 同 SetViewModel 保存机型)
    /// </summary>
    public partial class SetboxSetting : Window
    {
        private OpenAccess _openaccess = new OpenAccess();

        public SetboxSetting()
        {
            InitializeComponent();
            List<StbType> types = _openaccess.getstbtypes();
            cb_stb.ItemsSource = types;
            if (types == null || types.Count == 0)
                txt_Msg.Text = "取不到机型列表";
            else
                cb_stb.SelectedIndex = 0;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            StbType stb = cb_stb.SelectedItem as StbType;
            if (stb == null)
                return;
            Dictionary<string, object> setting = new Dictionary<string, object>();
            setting.Add("stbtypename", stb.typename);
            setting.Add("ish265", stb.ish265);
            setting.Add("isdownmp3", stb.isdownmp3);
            if (_openaccess.settings(Common.com.Utils.DogName, setting) == null)
            {
                txt_Msg.Text = "保存失败";
                return;
            }
            this.Close();
        }
    }
}
