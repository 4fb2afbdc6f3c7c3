/*
 * Wraps a BepInEx ConfigEntry so that reads go through a replaceable getter and writes through a
 * replaceable setter. When UseEnableConfiguration is set and
 * ChatBox.ConfigManager.EnableConfiguration is false, Value returns the bound default instead of
 * the stored value. Writes always go to the underlying entry.
 */
using BepInEx.Configuration;
using System;

namespace ChatBox;

internal class ExtendedConfigEntry<T>
{
    internal ConfigEntry<T> ConfigEntry;
    internal Func<T> GetValue;
    internal Action<T> SetValue;
    internal T DefaultValue => (T)ConfigEntry.DefaultValue;
    internal T Value
    {
        get { return GetValue.Invoke(); }
        set { SetValue.Invoke(value); }
    }
    internal bool UseEnableConfiguration = false;

    internal ExtendedConfigEntry(string section, string key, T defaultValue, string description, bool useEnableConfiguration = false)
    {
        ConfigEntry = ChatBox.Instance.Config.Bind(section, key, defaultValue, description);
        UseEnableConfiguration = useEnableConfiguration;
        Initialize();
    }

    internal ExtendedConfigEntry(string section, string key, T defaultValue, ConfigDescription configDescription = null, bool useEnableConfiguration = false)
    {
        ConfigEntry = ChatBox.Instance.Config.Bind(section, key, defaultValue, configDescription);
        UseEnableConfiguration = useEnableConfiguration;
        Initialize();
    }

    private void Initialize()
    {
        // ??= only fills delegates that are still unassigned. The getter reads
        // ChatBox.ConfigManager at call time, so reading Value on a gated entry before
        // ConfigManager is assigned throws.
        GetValue ??= () =>
        {
            if (UseEnableConfiguration && !ChatBox.ConfigManager.EnableConfiguration.Value)
            {
                return DefaultValue;
            }

            return ConfigEntry.Value;
        };

        SetValue ??= (value) =>
        {
            ConfigEntry.Value = value;
        };
    }

    public void ResetToDefault()
    {
        ConfigEntry.Value = DefaultValue;
    }
}
