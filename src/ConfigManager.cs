/*
 * Declares each user setting of the mod and binds it to the plugin's BepInEx config file on
 * construction. It then deletes orphaned entries, so keys that are no longer bound are dropped
 * from the saved file. Every setting except EnableConfiguration is created with
 * useEnableConfiguration set. Reading any of them yields its default until EnableConfiguration is
 * true.
 */
using BepInEx.Configuration;
using System.Collections.Generic;

namespace ChatBox;

internal class ConfigManager
{
    public ExtendedConfigEntry<bool> EnableConfiguration;

    public ExtendedConfigEntry<bool> proximityChat;
    public ExtendedConfigEntry<float> proximityRange;
    public ExtendedConfigEntry<bool> outOfRangeMessage;
    public ExtendedConfigEntry<float> lateTargetAlpha;
    public ExtendedConfigEntry<bool> startMessageEnabled;
    public ExtendedConfigEntry<float> fadeDelay;
    public ExtendedConfigEntry<float> startAlpha;
    public ExtendedConfigEntry<int> messageLimit;
    public ExtendedConfigEntry<float> chatBox_X;
    public ExtendedConfigEntry<float> chatBox_Y;
    public ExtendedConfigEntry<bool> deadPlayerTransmitBlock;

    public ConfigManager()
    {
        BindConfigs();

        // Must run after BindConfigs. BepInEx keeps a saved value in OrphanedEntries until its key
        // is bound, so clearing earlier would also discard saved values for current keys.
        ClearUnusedEntries();
    }

    private void BindConfigs()
    {
        // This master switch is the one entry without useEnableConfiguration, so its stored value
        // is always read.
        EnableConfiguration = new("General Settings", "EnableConfiguration", false, "Enable if you want to use custom set config setting values. If disabled, the default config setting values will be used.");

        proximityChat = new("General Settings", "ProximityChat", false, "If enabled, your messages will only send to players that are within the set range of your position.", true);
        proximityRange = new("General Settings", "ProximityRange", 20.0f, "Transmit range of the proximity chat.", true);
        outOfRangeMessage = new("General Settings", "OutOfRangeMessage", false, "If message sender is further than the set range, you will receive an error message in the chat instead of the message being ignored completely.", true);
        lateTargetAlpha = new("General Settings", "AfterFadeVisibility", 0.2f, "How visible the chat box is going to be after fading.", true);
        startMessageEnabled = new("General Settings", "StartMessageEnabled", true, "If enabled, TAXMAN will post 'ChatBox active!' in the chat each time a level starts.", true);
        fadeDelay = new("General Settings", "FadeDelay", 4.0f, "How long the chat box will stay visible before fading.", true);
        startAlpha = new("General Settings", "BeforeFadeVisibility", 1.0f, "How visible the chat box is going to be before fading.", true);
        messageLimit = new("General Settings", "MessageLimit", 4, "How many messages will be shown on the screen.", true);
        chatBox_X = new("General Settings", "ChatBox_X", 107.0f, "ChatBox X position.", true);
        chatBox_Y = new("General Settings", "ChatBox_Y", 100.0f, "ChatBox Y position.", true);
        deadPlayerTransmitBlock = new("General Settings", "DeadPlayerTransmitBlock", false, "If enabled, you won't be able to send messages when dead.", true);

    }

    private void ClearUnusedEntries()
    {
        var configFile = ChatBox.Instance.Config;

        // OrphanedEntries is a non-public property of ConfigFile and is read by reflection. If
        // GetProperty finds no such property it returns null, and the next line throws.
        var orphanedEntriesProp = configFile.GetType().GetProperty("OrphanedEntries", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var orphanedEntries = (Dictionary<ConfigDefinition, string>)orphanedEntriesProp.GetValue(configFile, null);

        orphanedEntries.Clear();

        // Saving rewrites the file without the cleared entries.
        configFile.Save();
    }
}
