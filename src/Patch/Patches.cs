/*
 * Harmony hooks on the game's avatar start, chat send and main-menu start and quit. The static
 * fields hold the state these hooks share with other code: the two chat objects and the quit flag.
 * For each chat line, the command check runs first. The dead-player block comes next, and only
 * then is the line sent as an RPC.
 */
using ChatBox.NonPatch;
using HarmonyLib;
using Photon.Pun;
using Unity.VisualScripting;
using UnityEngine;

namespace ChatBox.Patch;

/// <summary>
/// Joins the plug-in to the game: every avatar gets a NonPatches, the local avatar's start creates
/// the chat box, the local player's chat goes through the commands and out as "BridgedMessage", and
/// the main menu runs the client check until the game quits.
/// </summary>
internal static class Patches
{
    /// <summary>
    /// Set by the quit prefix. After it is set, the main-menu scan does nothing.
    /// </summary>
    internal static bool didExit;
    internal static GameObject ChatObject;
    internal static GameObject ChatObjectMenu;

    [HarmonyPatch(typeof(PlayerAvatar), "Start")]
    [HarmonyPostfix]
    private static void PlayerAvatarStartPostfix(PlayerAvatar __instance)
    {
        // Runs for every avatar, remote ones too, before the local-only check. Each NonPatches
        // sits on the same object as the PhotonView that BridgedMessage is sent through.
        __instance.gameObject.AddComponent<NonPatches>().photonView = __instance.photonView;

        if (__instance != PlayerAvatar.instance)
        {
            return;
        }

        // The lobby menu gets its own chat object and position, separate from the in-level one.
        if (SemiFunc.RunIsLobbyMenu())
        {
            ChatObjectMenu = Single.ChatObject.Instance.CreateChatObject("ChatObjectMenu");
            NonPatches.SetChatObjectMenuCoords();
        }
        else
        {
            ChatObject = Single.ChatObject.Instance.CreateChatObject("ChatObject");
            NonPatches.SetChatObjectCoords();
        }

        API.RegisterAllCommands();

        if (ChatBox.ConfigManager.startMessageEnabled.Value)
        {
            NonPatches.Instance.AddChatMessageSystem("ChatBox active!", XColor.ToHexString(Color.red), "TAXMAN");
        }
    }

    [HarmonyPatch(typeof(PlayerAvatar), nameof(PlayerAvatar.ChatMessageSend))]
    [HarmonyPrefix]
    private static bool ChatMessageSendPrefix(PlayerAvatar __instance, string message)
    {
        // CheckForCommand raises NonPatches.isCommand for a command line. Clearing the flag here
        // keeps the next plain line from being swallowed. Returning false skips both the RPC and
        // the game's own send.
        CommandRegistry.CheckForCommand(message);
        if (NonPatches.isCommand)
        {
            NonPatches.isCommand = false;
            return false;
        }

        // A dead local player with the block on sends nothing, so the game never records the line
        // either.
        if (ChatBox.ConfigManager.deadPlayerTransmitBlock.Value && __instance.deadSet)
        {
            return false;
        }

        // RpcTarget.All includes the sender, so the local chat box gets the line through this RPC
        // too. Returning true still lets the game's own send run.
        __instance.photonView.RPC("BridgedMessage", RpcTarget.All, message, NonPatches.Instance.GetLocalPlayerColorSafe(), __instance.playerName, __instance.deadSet);
        return true;
    }

    [HarmonyPatch(typeof(MenuPageMain), "Start")]
    [HarmonyPostfix]
    private static void MenuPageMainStartPostfix()
    {
        ClientScanner.ScanGameClient();
    }

    [HarmonyPatch(typeof(MenuPageMain), nameof(MenuPageMain.ButtonEventQuit))]
    [HarmonyPrefix]
    private static void ButtonEventQuitPrefix()
    {
        didExit = true;
    }
}
