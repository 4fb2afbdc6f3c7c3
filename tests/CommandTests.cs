/*
 * Sends commands through the chat and checks their effects in Game.Text, Game.Log and the startup
 * log. Every line passes through the send prefix, which gives it to CommandRegistry first. Add-on
 * commands are registered through API until the registry freezes, and host-only commands check
 * PhotonNetwork.LocalPlayer. The API relays forward to NonPatches.Instance and log when it is
 * null. The guard tests check the main-menu client scan and the removal of other owners' patches.
 */
using System.Diagnostics;
using ChatBox.NonPatch;
using HarmonyLib;
using Photon.Pun;
using Xunit;

namespace ChatBox.Tests;

public class CommandTests : GameTest
{
    [Fact]
    public void ClearChat_HostClearsEveryChatBox_OthersCannot()
    {
        Game.Say("before");
        // History and text are emptied, but lastChatMessage stays "before". The prefix returned
        // false for the command, so the game never saw "!clearchat", and it also reset isCommand.
        Game.Say("!clearchat");
        Assert.Empty(NonPatches.Instance.ChatMessageHistory);
        Assert.Equal("", Game.Text);
        Assert.Equal("before", Game.Avatars[0].lastChatMessage);
        Assert.False(NonPatches.isCommand);

        Game.Say("kept");
        // Avatar 1's controller is not the host, so its "!clearchat" leaves "kept" on screen.
        PhotonNetwork.LocalPlayer = Game.Avatars[1].photonView.Controller;
        Game.Say("!clearchat");
        Assert.Contains("kept", Game.Text);
    }

    [Fact]
    public void PrintCodes_ListsEveryCodeWithItsName()
    {
        Game.Say("!PrintCodes");

        // There is one code per slot, from @player1 to @player6, and each entry starts on a new
        // line.
        Assert.Contains("\n'@player1' -> Alice\n'@player2' -> Bob\n'@player3' -> Carol\n'@player4' -> Empty slot\n'@player5' -> Empty slot\n'@player6' -> Empty slot", Game.Text);
    }

    [Fact]
    public void Whisper_ToAPlayer_IsConfirmed_AndToTheLocalPlayerArrives()
    {
        Game.Say("!whisper @player2 meet me");
        // The double space before </color> shows the words are rejoined with a space after each
        // one.
        Assert.EndsWith("System </color>: <color=white>  Sent whisper to Bob => meet me  </color>", Game.Text);

        // Whispering to the local player shows a normal line from Alice instead of a confirmation.
        Game.Say("!whisper @player1 note to self");
        Assert.Contains("<color=#ff5454> Alice </color>: <color=white>  note to self  </color>", Game.Text);
    }

    [Theory]
    [InlineData("!whisper", "Invalid command syntax!")]
    [InlineData("!whisper @player2", "Message content missing!")]
    [InlineData("!whisper @player5 hi", "Invalid player code!")]
    public void Whisper_WithBadArguments_SaysWhy(string line, string error)
    {
        Game.Say(line);

        Assert.EndsWith("<color=white>  " + error + " </color>", Game.Text);
    }

    [Fact]
    public void Whisper_FromADeadPlayer_FailsWhenBlockedOrOutOfRange()
    {
        Game.Avatars[0].deadSet = true;
        // With the dead-player block on, even a whisper from a dead local player is refused.
        Game.Config.deadPlayerTransmitBlock.Value = true;
        Game.Say("!whisper @player2 help");
        Assert.Contains("Comms array offline!", Game.Text);

        Game.Config.deadPlayerTransmitBlock.Value = false;
        // Whispers use the same proximity range as chat, so a target 50 units away is refused.
        Game.Config.proximityChat.Value = true;
        Game.Avatars[1].clientPosition = new UnityEngine.Vector3(50, 0, 0);
        Game.Say("!whisper @player2 help me");
        Assert.Contains("SemiBot out of range!", Game.Text);
    }

    [Fact]
    public void UnknownCommand_IsLogged_AndPlainTextIsNoCommand()
    {
        // A command word later in the line does not count, and no error is logged for it. An
        // unknown "!" word is logged instead.
        Assert.False(CommandRegistry.CheckForCommand("hello !printcodes"));
        Assert.Equal("", Game.Log.ToString());

        Game.Say("!dance");
        Assert.Contains("The requested command does not exist!", Game.Log.ToString());
    }

    [Fact]
    public void AddOnCommand_RunsFromChatWithItsArguments_InAnyCase()
    {
        // The keyword matches regardless of case. The words after it are split into arguments, and
        // the command line itself never reaches the chat.
        Game.Say("!ECHO a b");

        Assert.Equal(new[] { "a", "b" }, Game.EchoArgs);
        Assert.DoesNotContain("ECHO", Game.Text);
    }

    [Fact]
    public void AddOnRegistration_RefusesBadKeywords_AndAnythingAfterTheFreeze()
    {
        // Registration problems from add-ons show up in the startup log, and "bang" never enters
        // the registry.
        Assert.Contains("The command keyword is null!", Game.StartupLog);
        Assert.Contains("Invalid command format!", Game.StartupLog);
        Assert.Contains("Attempted to register an already registered command", Game.StartupLog);
        Assert.DoesNotContain("bang", CommandRegistry.Registry.Keys);

        // The registry froze at the local avatar's start, so this late registration is logged and
        // refused. Calling RegisterAllCommands again leaves Game.Registrations at 1.
        API.RegisterCommand(new CommandContainer("late", false, () => { }));
        Assert.Contains("The registry is frozen... Registration attempt blocked!", Game.Log.ToString());
        Assert.DoesNotContain("late", CommandRegistry.Registry.Keys);

        API.RegisterAllCommands();
        Assert.Equal(1, Game.Registrations);
    }

    [Fact]
    public void HostOnlyCommand_RunsOnlyForTheHost()
    {
        int before = Game.HostPings;
        Game.Say("!hostping");
        Assert.Equal(before + 1, Game.HostPings);

        // Avatar 2's controller is not the host, so the counter does not move.
        PhotonNetwork.LocalPlayer = Game.Avatars[2].photonView.Controller;
        Game.Say("!hostping");
        Assert.Equal(before + 1, Game.HostPings);
    }

    [Fact]
    public void Relays_HandOnToThePlugin_AndWithoutItLogAndFallBack()
    {
        // Player codes are 1-based while indexes are 0-based: "@player3" gives 2. The colour comes
        // back without "#", and AddChatMessageRelay also replaces player codes.
        Assert.Equal("Bob", API.GetLobbyPlayerNameSafeRelay(1));
        Assert.Equal(2, API.ConvertPlayerIdToIndexRelay("@player3"));
        Assert.Equal("ff5454", API.GetLocalPlayerColorSafeRelay());
        Assert.Equal("Carol", API.GetLobbyPlayerObjSafeRelay(2).NickName);
        API.AddChatMessageRelay("relayed @player2", "123456", "AddOn");
        Assert.EndsWith("<color=#123456> AddOn </color>: <color=white>  relayed Bob </color>", Game.Text);

        // The Instance property is set to null through reflection with AccessTools.all, and the
        // finally block puts the plugin back for later tests. Each of the six relays logs one
        // blocked attempt. The getters fall back to "", 999 and null.
        var instance = typeof(NonPatches).GetProperty(nameof(NonPatches.Instance), AccessTools.all);
        var plugin = NonPatches.Instance;
        instance.SetValue(null, null);
        try
        {
            Assert.Equal("", API.GetLocalPlayerColorSafeRelay());
            Assert.Equal("", API.GetLobbyPlayerNameSafeRelay(0));
            Assert.Equal(999, API.ConvertPlayerIdToIndexRelay("@player1"));
            Assert.Null(API.GetLobbyPlayerObjSafeRelay(0));
            API.AddChatMessageRelay("lost", "ffffff", "AddOn");
            API.AddChatMessageSystemRelay("lost", "ffffff", "AddOn");
            Assert.Equal(6, Game.Log.ToString().Split("while the instance is null... -> Attempt blocked!").Length - 1);
        }
        finally
        {
            instance.SetValue(null, plugin);
        }
    }
}

public class GuardTests : GameTest
{
    [Fact]
    public void MainMenu_RunsTheClientCheck_WhichEndsTheProcessOnTheStandIn()
    {
        // The client check ends its own process, so it runs in a separate dotnet process started
        // from Host's assembly with "--menu" and "Alice". The temporary folder is used as the
        // working folder, so the settings file is written there. Standard input is closed, and
        // standard output is read in full before waiting for exit.
        var start = new ProcessStartInfo("dotnet", new[] { typeof(Host).Assembly.Location, "--menu", "Alice" })
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            WorkingDirectory = System.IO.Path.GetTempPath(),
        };
        using var process = Process.Start(start);
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        Assert.Contains("Scanning client...", output);
        // The scan is logged as fatal and the exit code is non-zero. No start message appears, so
        // the process ended before any local avatar started.
        Assert.Contains("[Fatal  :ChatBox-BelsaTec] System.Security.Authentication.InvalidCredentialException: Unknown credentials... Access Denied!", output);
        Assert.DoesNotContain("ChatBox active!", output);
        Assert.NotEqual(0, process.ExitCode);
    }

    [Fact]
    public void MainMenu_AfterTheGameQuit_ScansNothing()
    {
        // The quit button of a menu page that is not on screen: opening one here would run the scan.
        new MenuPageMain().ButtonEventQuit();
        // After quitting, starting a new main-menu page logs no scan.
        new UnityEngine.GameObject("MenuPageMain").AddComponent<MenuPageMain>();

        Assert.DoesNotContain("Scanning client...", Game.Log.ToString());
    }

    /// <summary>
    /// Another owner's postfix that overrides the method's result.
    /// </summary>
    private static void Postfix(ref string __result) => __result = "patched";

    [Fact]
    public void NonPatchesStart_RemovesAnotherOwnersPatchOnThePluginsMethods()
    {
        var method = AccessTools.Method(typeof(NonPatches), nameof(NonPatches.GetPlayerCodes));
        new Harmony("another-owner").Patch(method, postfix: new HarmonyMethod(typeof(GuardTests), nameof(Postfix)));
        Assert.Equal("patched", NonPatches.Instance.GetPlayerCodes());

        // The NonPatches start removes the other owner's patch, so the real codes come back. The
        // plugin's own owner ID still patches PlayerAvatar.Start.
        new UnityEngine.GameObject("Player").AddComponent<NonPatches>();

        Assert.NotEqual("patched", NonPatches.Instance.GetPlayerCodes());
        Assert.Contains("ChatBox-BelsaTec", Harmony.GetPatchInfo(AccessTools.Method(typeof(PlayerAvatar), "Start")).Owners);
    }
}
