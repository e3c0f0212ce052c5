/*
 * Holds one user account's values, plus a serializable key record with an expiry time. UserInfo
 * derives from BaseModel, yet none of its setters raises a change notification; each property only
 * reads or writes its protected field. U_Auth and U_ValidateCode are auto-properties with no named
 * field.
 */
using System;
using Cloud.ShowModels.local;
using Common.com;

namespace Cloud.ShowModels
{
    public class UserInfo : BaseModel
    {
        #region 私有字段
        /// <summary>
        /// The fields are protected, so subclasses may write them directly. They start at type
        /// defaults: 0 for ints, null for strings, false for u_Status and DateTime.MinValue for the
        /// three dates.
        /// </summary>
        protected int u_ID;
        protected string u_Name;
        protected string u_Pwd;
        protected int u_Type;
        protected bool u_Status;
        protected string u_CreateIP;
        protected DateTime u_CreateDate;
        protected string u_TrueName;
        protected string u_IDCard;
        protected string u_Email;
        protected string u_Phone;
        protected string u_Address;
        protected DateTime u_LastDate;
        protected string u_LastIP;
        protected DateTime u_Expiration;
        protected int u_DelFlag;
        /// <summary>
        /// A double, so money amounts are binary floating point and sums may pick up rounding
        /// error.
        /// </summary>
        protected double u_Money;
        protected string u_DiskId;
        protected string u_MacId;
        #endregion 私有字段
        #region 构造函数
        /// <summary>
        /// An empty constructor; every field keeps its default until assigned.
        /// </summary>
        public UserInfo() { }
        #endregion 构造函数
        #region 公共属性
        public int U_ID
        {
            set { u_ID = value; }
            get { return u_ID; }
        }
        public string U_Name
        {
            set { u_Name = value; }
            get { return u_Name; }
        }
        public string U_Pwd
        {
            set { u_Pwd = value; }
            get { return u_Pwd; }
        }
        public int U_Type
        {
            set { u_Type = value; }
            get { return u_Type; }
        }
        public bool U_Status
        {
            set { u_Status = value; }
            get { return u_Status; }
        }
        public string U_CreateIP
        {
            set { u_CreateIP = value; }
            get { return u_CreateIP; }
        }
        public DateTime U_CreateDate
        {
            set { u_CreateDate = value; }
            get { return u_CreateDate; }
        }
        public string U_TrueName
        {
            set { u_TrueName = value; }
            get { return u_TrueName; }
        }
        public string U_IDCard
        {
            set { u_IDCard = value; }
            get { return u_IDCard; }
        }
        public string U_Email
        {
            set { u_Email = value; }
            get { return u_Email; }
        }
        public string U_Phone
        {
            set { u_Phone = value; }
            get { return u_Phone; }
        }
        public string U_Address
        {
            set { u_Address = value; }
            get { return u_Address; }
        }
        public DateTime U_LastDate
        {
            set { u_LastDate = value; }
            get { return u_LastDate; }
        }
        public string U_LastIP
        {
            set { u_LastIP = value; }
            get { return u_LastIP; }
        }
        public DateTime U_Expiration
        {
            set { u_Expiration = value; }
            get { return u_Expiration; }
        }
        public int U_DelFlag
        {
            set { u_DelFlag = value; }
            get { return u_DelFlag; }
        }

        public double U_Money
        {
            set { u_Money = value; }
            get { return u_Money; }
        }

        public string U_DiskId
        {
            set { u_DiskId = value; }
            get { return u_DiskId; }
        }

        public string U_MacId
        {
            set { u_MacId = value; }
            get { return u_MacId; }
        }

        public int U_Auth { get; set; }
        public string U_ValidateCode { get; set; }
        #endregion 公共属性

        protected override string[] ValidatedProperties()
        {
            throw new NotImplementedException();
        }

        protected override string GetValidationError(string propertyName)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// [Serializable] opts the public fields into runtime serializers that honour the attribute.
    /// uid is a string here while UserInfo.U_ID is an int, so copying between them needs a
    /// conversion.
    /// </summary>
    [Serializable]
    public class UserValidKey
    {
        public string uid;
        public string storeid;
        public string uname;
        public string validkey;
        /// <summary>
        /// A DateTime; nothing in this class compares it with the current time.
        /// </summary>
        public DateTime expire;
    }
}
