/*
 * Holds one static UserValidKey for the process; SayHello replaces it after a successful handshake
 * and LoginOut resets it to an empty instance.
 */
namespace Cloud.DataAccess
{
    using Cloud.ShowModels;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// 用户登录信息
    /// </summary>
    public class UserValidateInfo
    {
        /// <summary>
        /// 验证码信息
        /// </summary>
        private static UserValidKey _validInfo;

        /// <summary>
        /// 验证信息
        /// </summary>
        public static UserValidKey ValidInfo
        {
            get
            {
                return _validInfo;
            }
            set
            {
                _validInfo = value;
            }
        }
    }
}
