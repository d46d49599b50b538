using Microsoft.Win32;

namespace DriverInstaller.Utilities
{
    /// <summary>
    /// The registry roots a Register works under.
    /// </summary>
    public enum RegDomain
    {
        ClassesRoot,
        CurrentUser,
        LocalMachine
    }

    /// <summary>
    /// Reads and writes the values of one registry key (Windows only).
    /// </summary>
    public class Register
    {
        private readonly string subKey;
        private readonly RegDomain domain;

        public Register(string subKey, RegDomain domain)
        {
            this.subKey = subKey.TrimEnd('\\');
            this.domain = domain;
        }

        private RegistryKey Root()
        {
            switch (domain)
            {
                case RegDomain.ClassesRoot: return Registry.ClassesRoot;
                case RegDomain.LocalMachine: return Registry.LocalMachine;
                default: return Registry.CurrentUser;
            }
        }

        public bool IsSubKeyExist()
        {
            using (RegistryKey key = Root().OpenSubKey(subKey))
            {
                return key != null;
            }
        }

        /// <summary>The named value, or null when the key or value is missing.</summary>
        public object ReadRegeditKey(string name)
        {
            using (RegistryKey key = Root().OpenSubKey(subKey))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>Writes the named value, creating the key when missing.</summary>
        public bool WriteRegeditKey(string name, object value)
        {
            using (RegistryKey key = Root().CreateSubKey(subKey))
            {
                if (key == null)
                {
                    return false;
                }
                key.SetValue(name, value);
                return true;
            }
        }
    }

    /// <summary>
    /// Facts about the Windows the program runs on.
    /// </summary>
    public static class Win32Api
    {
        public static bool Is64Bit()
        {
            return System.Environment.Is64BitOperatingSystem;
        }
    }
}
