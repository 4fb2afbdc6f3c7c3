using System;
using System.IO;
using ChatBox;
using ChatBox.NonPatch;
using Photon.Pun;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ChatBox.Tests;

/// <summary>
/// One game for all tests, joined as the example host joins it: the settings file is written, an
/// add-on subscribes, the plug-in loads and a level starts with Alice (local, host), Bob and Carol.
/// </summary>
internal static class Game
{
    internal static readonly StringWriter Log = new();
    internal static readonly string ConfigPath = Path.GetFullPath("BepInEx/config/ChatBox-BelsaTec.cfg");
    internal static readonly PlayerAvatar[] Avatars;
    internal static int Registrations;
    internal static string[] EchoArgs;
    internal static int HostPings;
    internal static readonly string StartupLog;

    static Game()
    {
        Console.SetOut(TextWriter.Synchronized(Log));
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, "[General Settings]\nMessageLimit = 7\nEnableConfiguration = False\nUnusedKey = 1\n");

        API.OnCommandRegistration += () =>
        {
            Registrations++;
            API.RegisterCommand(new CommandContainer("Echo", false, args => EchoArgs = args));
            API.RegisterCommand(new CommandContainer("hostping", true, () => HostPings++));
            API.RegisterCommand(new CommandContainer(" ", false, () => { }));
            API.RegisterCommand(new CommandContainer("!bang", false, () => { }));
            API.RegisterCommand(new CommandContainer("WHISPER", false, () => { }));
        };

        Host.LoadPlugin();
        Avatars = Host.StartLevel("Level", "Alice", "Bob", "Carol");
        StartupLog = Log.ToString();
    }

    internal static ConfigManager Config => ChatBox.ConfigManager;
    internal static string Text => Host.ChatText.text;

    /// <summary>Puts the shared state back: settings, the level, the players and an empty chat box.</summary>
    internal static void Reset()
    {
        Config.EnableConfiguration.Value = true;
        Config.fadeDelay.Value = 0f;
        Config.startAlpha.ResetToDefault();
        Config.lateTargetAlpha.ResetToDefault();
        Config.proximityChat.ResetToDefault();
        Config.proximityRange.ResetToDefault();
        Config.outOfRangeMessage.ResetToDefault();
        Config.deadPlayerTransmitBlock.ResetToDefault();
        Config.messageLimit.ResetToDefault();
        SemiFunc.levelCurrent = "Level";
        PhotonNetwork.LocalPlayer = PhotonNetwork.MasterClient = Avatars[0].photonView.Controller;
        foreach (var avatar in Avatars)
        {
            avatar.deadSet = false;
            avatar.clientPosition = default;
            avatar.lastChatMessage = null;
        }
        NonPatches.Instance.ChatMessageHistory.Clear();
        NonPatches.Instance.lastChatMessage = "";
        Host.ChatText.text = "";
        Log.GetStringBuilder().Clear();
    }

    /// <summary>Sends a line as the local player, through the game's send method.</summary>
    internal static void Say(string line) => PlayerAvatar.instance.ChatMessageSend(line);

    /// <summary>Runs BridgedMessage as the RPC that another player's client sends.</summary>
    internal static void From(int player, string message, bool dead = false) =>
        Avatars[player].photonView.RPC("BridgedMessage", RpcTarget.All, message, "00ff00", Avatars[player].playerName, dead);
}

public abstract class GameTest
{
    protected GameTest()
    {
        Game.Reset();
    }
}
