using System;
using Microsoft.Win32;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.CommonAndInterfaces.Utility
{
    /// <summary>
    /// Class for common utility functions
    /// </summary>
    public class RegistryAccess
    {

        /// <summary>
        /// Enum used to signal where the register entry is kept
        /// </summary>
        public enum RegistryType
        {
	        /// <summary>
	        /// State register entries
	        /// </summary>
	        State = 0,
	        /// <summary>
	        /// Configuration register entries
	        /// </summary>
	        Configuration = 1,
        };

        /// <summary>
        /// Get the given string value from registry
        /// </summary>
        /// <param name="type">Configuration or state</param>
        /// <param name="regPath">The path inside configuration or state</param>
        /// <param name="key">The key to read from</param>
        /// <param name="defaultValue">Default value to return if not found in registry</param>
        /// <returns>The string value</returns>
        public static string GetStringRegistryValue(RegistryType type, string regPath, string key, string defaultValue)
        {

            string returnValue = null;
            
            if (regPath == null) throw new System.ArgumentNullException("regPath");
            if (key == null) throw new System.ArgumentNullException("key");

            
            // Configuration entries are read from the machine hive and State entries from the
            // current user hive, so the two types never share a value.
            RegistryKey hive = type == RegistryType.Configuration ? Registry.LocalMachine : Registry.CurrentUser;
            // Opened read-only; a missing path yields null rather than an exception and falls
            // through to the default.
            RegistryKey subKey = hive.OpenSubKey(regPath, false);

            if (subKey != null)
            {
                // The cast throws InvalidCastException if the stored value is not a string, for
                // example a DWORD.
                using (subKey)
                    returnValue = (string)subKey.GetValue(key);
            }
            // A missing path and a missing value are treated alike and both return the default.
            if (returnValue == null)
            {
                MsgLog.LogDebugMessage("Could not find registry value: " + regPath + "/" + key);
                return defaultValue;
            }
            return returnValue;
        }


        /// <summary>
        /// Set a string value in the register
        /// </summary>
        /// <param name="type">Configuration or state</param>
        /// <param name="regPath">The path inside configuration or state</param>
        /// <param name="key">The key to set</param>
        /// <param name="stringValue">The string value for the key</param>
        public static void SetStringRegistryValue(RegistryType type, string regPath, string key, string stringValue)
        {
            // Must use the same hive mapping as the getter, or a written value would not be read
            // back.
            RegistryKey hive = type == RegistryType.Configuration ? Registry.LocalMachine : Registry.CurrentUser;

            // CreateSubKey opens the path with write access, creating any missing levels, so
            // writing to the machine hive needs rights to it.
            RegistryKey subKey = hive.CreateSubKey(regPath);

            if (subKey != null)
            {
                using (subKey)
                    subKey.SetValue(key, stringValue);
            }
            
            return;
        }
    }
}
