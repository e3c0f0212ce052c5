using System.Data;
using Common.db;

namespace Common.dal
{
    /// <summary>
    /// KTV 系统设置表 systemsettinginfo (SettingInfo_Name, SettingInfo_Value)
    /// </summary>
    public class SystemSetDal
    {
        public DataTable GetSystemSet()
        {
            return Thunder.Ins.dbhelper.Query("select * from systemsettinginfo").Tables[0];
        }
    }
}
