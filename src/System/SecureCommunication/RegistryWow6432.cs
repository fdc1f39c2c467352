using Microsoft.Win32;

namespace RENLAVO.SysDev.System.SecureCommunication
{
    /// <summary>
    /// Root keys of the registry.
    /// </summary>
    public enum RegHive
    {
        /// <summary>
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        HkeyLocalMachine
    }

    /// <summary>
    /// Reads registry values from the 64-bit view of the registry, whatever the bitness of the running process
    /// (a 32-bit process would otherwise be redirected to the Wow6432Node keys).
    /// </summary>
    public static class RegistryWow6432
    {
        /// <summary>
        /// Gets a value of the 64-bit registry view as a string.
        /// </summary>
        /// <param name="hive">The root key.</param>
        /// <param name="subKey">The path of the key under the root key.</param>
        /// <param name="valueName">The name of the value.</param>
        /// <returns>The value as a string, or null when the key or the value does not exist.</returns>
        public static string GetRegKey(RegHive hive, string subKey, string valueName)
        {
            // The 64-bit view is requested explicitly so a 32-bit process reads the same keys as a
            // 64-bit one. Both keys are disposed on every return path.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // Opened read-only. A missing subkey gives null rather than an exception, and the
                // check below turns that into a null result.
                using (RegistryKey key = baseKey.OpenSubKey(subKey, false))
                {
                    if (key == null)
                    {
                        return null;
                    }
                    object value = key.GetValue(valueName);
                    // A missing value also yields null. Non-string values, such as a DWORD, come
                    // back in their ToString form.
                    return (value != null) ? value.ToString() : null;
                }
            }
        }
    }
}
