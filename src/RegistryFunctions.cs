using System;
using Microsoft.Win32;

namespace AVControl
{
    /// <summary>
    /// All methods read and write under HKEY_LOCAL_MACHINE, where writing usually needs
    /// administrator rights.
    /// </summary>
    public class RegistryFunctions
    {
        // Sets a DWORD value.
        // If successful, returns the value written.
        // Returns -1 if the registry key could not be opened or created, or the DWORD could not be written.
        public int SetRegDWORD(string SubKey, string KeyName, int Value)
        {
            try
            {
                RegistryKey SubKeyCreated;
                // CreateSubKey opens the key if it already exists, so repeated calls don't fail on
                // an existing key.
                SubKeyCreated = Registry.LocalMachine.CreateSubKey(SubKey);
                if (SubKeyCreated == null)
                    return -1;
                // An int argument is stored as a REG_DWORD value.
                SubKeyCreated.SetValue(KeyName, Value);
                return Value;
            }
            catch
            {
                return -1;
            }
        } // SetRegDWORD()

        // Returns -1 if the registry key could not be opened, or the value not read.
        public int GetRegDWORD(string SubKey, string KeyName)
        {
            return GetRegDWORD(SubKey, KeyName, -1);
        }

        // Returns the default value if the registry key could not be opened, or the value not read.
        public int GetRegDWORD(string SubKey, string KeyName, int Default)
        {
            RegistryKey SubKeyOpened;
            // This call sits outside the try, so exceptions from opening the key reach the caller
            // instead of returning Default.
            SubKeyOpened = Registry.LocalMachine.OpenSubKey(SubKey);
            if (SubKeyOpened == null)
                return Default;
            try
            {
                Object Value;
                Value = SubKeyOpened.GetValue(KeyName);
                if (Value == null)
                    return Default;
                // A value stored as another type, such as a string, fails this cast and falls
                // through to Default.
                return (int)(Value);
            }
            catch
            {
                return Default;
            }
        } // GetRegDWORD()

        // Sets a string value.
        // If successful, returns 0.
        // Returns -1 if the registry key could not be opened or created, or the string could not be written.
        public int SetRegString(string SubKey, string KeyName, string Value)
        {
            try
            {
                RegistryKey SubKeyCreated;
                SubKeyCreated = Registry.LocalMachine.CreateSubKey(SubKey);
                if (SubKeyCreated == null)
                    return -1;
                SubKeyCreated.SetValue(KeyName, Value);
                return 0;
            }
            catch
            {
                return -1;
            }
        } // SetRegString()

        // Returns null if the registry key could not be opened, or the value not read.
        public string GetRegString(string SubKey, string KeyName)
        {
            return GetRegString(SubKey, KeyName, null);
        }

        // Returns the default value if the registry key could not be opened, or the value not read.
        public string GetRegString(string SubKey, string KeyName, string Default)
        {
            RegistryKey SubKeyOpened;
            SubKeyOpened = Registry.LocalMachine.OpenSubKey(SubKey);
            if (SubKeyOpened == null)
                if (Default == null) return null;
                else return Default;
            try
            {
                string Value;
                // A non-string value, such as a DWORD, makes this cast throw, so Default is
                // returned.
                Value = (string)SubKeyOpened.GetValue(KeyName);
                if (Value == null)
                    return Default;
                return Value;
            }
            catch
            {
                if (Default == null) return null;
                else return Default;
            }
        } // GetRegString()
    } // class RegistryFunctions
}
