using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

/// <summary>
/// Values the program keeps in the current user's registry, under its own key
/// (Software\ + the trademark of the program, else its name). Reads and writes never throw.
/// </summary>
public static class RegistryStore
{
    private const string FreeUsedSizeName = "FreeUsedSize";

    private const string FreeSharedName = "IsFreeShared";

    private static readonly string KeyPath = @"Software\" + ProgramName();

    private static string ProgramName()
    {
        Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(RegistryStore).Assembly;
        string trademark = assembly.GetCustomAttribute<AssemblyTrademarkAttribute>()?.Trademark;
        return string.IsNullOrWhiteSpace(trademark) ? assembly.GetName().Name : trademark;
    }

    public static void WriteValue<T>(T name, object value, RegistryValueKind kind)
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(name.ToString(), value, kind);
            }
        }
        catch
        {
        }
    }

    public static void WriteDwordValue<T>(T name, int value)
    {
        WriteValue(name, value, RegistryValueKind.DWord);
    }

    /// <summary>The stored value, or null when it (or the key) is missing.</summary>
    public static object ReadValue<T>(T name)
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, false))
            {
                return key?.GetValue(name.ToString());
            }
        }
        catch
        {
            return null;
        }
    }

    public static void DeleteValue<T>(T name)
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, true))
            {
                key?.DeleteValue(name.ToString(), false);
            }
        }
        catch
        {
        }
    }

    /// <summary>Names of the stored values that start with the prefix.</summary>
    public static List<string> ListValueNames(string prefix)
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, false))
            {
                if (key == null)
                    return new List<string>();
                return key.GetValueNames().Where(name => name.StartsWith(prefix ?? string.Empty, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }
        catch
        {
            return new List<string>();
        }
    }

    /// <summary>Remembers that a one-time notice was shown.</summary>
    public static void MarkFlag<T>(T flag)
    {
        WriteDwordValue(flag, 1);
    }

    public static bool ReadFlag<T>(T flag)
    {
        return ReadValue(flag) is int value && value == 1;
    }

    /// <summary>Free-edition quota: the size recovered so far and whether the share reward was granted.</summary>
    public static void SaveStoredState(long usedSize, bool shared)
    {
        WriteValue(FreeUsedSizeName, usedSize, RegistryValueKind.QWord);
        WriteDwordValue(FreeSharedName, shared ? 1 : 0);
    }

    public static bool LoadStoredState(out long usedSize, out bool shared)
    {
        object size = ReadValue(FreeUsedSizeName);
        usedSize = size is long value ? value : 0L;
        shared = ReadValue(FreeSharedName) is int flag && flag == 1;
        return size != null;
    }
}
