/*
 * Serves as the BepInEx plugin entry point. On Awake it keeps the first instance as the static
 * Instance, creates the log source, builds ConfigManager and applies the Harmony patches declared
 * in Patch.Patches.
 */
using BepInEx;
using BepInEx.Logging;
using ChatBox.Patch;
using HarmonyLib;
using System;

namespace ChatBox;

[BepInPlugin(PluginInfo.Guid, PluginInfo.Name, PluginInfo.Ver)]
public class ChatBox : BaseUnityPlugin
{
    internal static ManualLogSource logger;
    internal static ChatBox Instance;
    internal static ConfigManager ConfigManager;
    private Harmony _harmony;

    public static class PluginInfo
    {
        public const string Guid = "ChatBox-BelsaTec";
        public const string Name = "ChatBox";
        public const string Ver = "2.2.0";
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        logger = BepInEx.Logging.Logger.CreateLogSource(PluginInfo.Guid);
        logger.LogInfo("ChatBox-BelsaTec loaded");

        // Must follow the Instance assignment, because ConfigManager binds its entries through
        // ChatBox.Instance.Config.
        ConfigManager = new();

        _harmony = new Harmony(PluginInfo.Guid);

        _harmony.CreateClassProcessor(typeof(Patch.Patches)).Patch();
    }
}
