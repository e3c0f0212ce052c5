using Microsoft.Win32;

namespace Common.com
{
    public enum RegDomain
    {
        ClassesRoot = 0,
        CurrentUser = 1,
        LocalMachine = 2,
        User = 3,
        CurrentConfig = 4,
        LOCAL_MACHINE = LocalMachine
    }

    /// <summary>
    /// 注册表读取
    /// </summary>
    public class Register
    {
        private readonly string subKey;
        private readonly RegDomain domain;

        public Register(string subKey, RegDomain domain)
        {
            this.subKey = subKey;
            this.domain = domain;
        }

        private RegistryKey Root
        {
            get
            {
                switch (domain)
                {
                    case RegDomain.ClassesRoot: return Registry.ClassesRoot;
                    case RegDomain.CurrentUser: return Registry.CurrentUser;
                    case RegDomain.User: return Registry.Users;
                    case RegDomain.CurrentConfig: return Registry.CurrentConfig;
                    default: return Registry.LocalMachine;
                }
            }
        }

        public bool IsSubKeyExist()
        {
            return IsSubKeyExist(subKey);
        }

        public bool IsSubKeyExist(string key)
        {
            using (RegistryKey k = Root.OpenSubKey(key.TrimEnd('\\')))
            {
                return k != null;
            }
        }

        public object ReadRegeditKey(string name)
        {
            using (RegistryKey k = Root.OpenSubKey(subKey.TrimEnd('\\')))
            {
                return k == null ? null : k.GetValue(name);
            }
        }
    }
}
