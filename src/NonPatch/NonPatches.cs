/*
 * Keeps the plug-in's in-game chat log and routes messages between players over Photon. Incoming
 * text goes through one of the AddChatMessage variants. Each variant swaps @player1–@player6 codes
 * for lobby names, wraps the text in TextMeshPro color tags, appends it to ChatMessageHistory and
 * rebuilds the whole chat label from that list. The shared lastChatMessage field lets repeats be
 * dropped. Network entry points (BridgedMessage, DoWhisperRpc, ClearChat) arrive as RPCs on the
 * shared photonView and decide what to show using the proximity and dead-player settings. The
 * single Instance is used by the static helpers, so it must exist before they run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using ChatBox.Patch;
using System;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using Unity.VisualScripting;
using System.Text;
using Photon.Pun;
using Photon.Realtime;
using BepInEx;
using ChatBox.Single;

namespace ChatBox.NonPatch
{
    internal class NonPatches : MonoBehaviour
    {
        //Instance
        internal static NonPatches Instance { get; private set; }

        //Initialize 
        public string lastChatMessage = "";
        /// <summary>
        /// Formatted rich-text lines currently shown, oldest first; the chat label is always
        /// rebuilt from this list, so the list and the label stay in step.
        /// </summary>
        public List<string> ChatMessageHistory = new List<string>();
        internal string MessageText = "";
        internal string MessageTextInserted = "";
        /// <summary>
        /// Holds null until assigned; ClearChatRpc and DoWhisper send their RPCs through it.
        /// </summary>
        internal PhotonView photonView = null;
        internal static bool isCommand;
        // The plug-in's settings: in this namespace the bare name would find the type ConfigManager.
        private static ConfigManager ConfigManager => ChatBox.ConfigManager;

        //Private/internal setup
        private void Awake()
        {
            // The first component to wake becomes the shared instance; later ones leave it
            // unchanged and are not destroyed here.
            if (Instance == null)
            {
                Instance = this;
            }
        }
        /// <summary>
        /// Collects the methods of this class and of several other plug-in types, then asks Harmony
        /// which of them carry patches.
        /// </summary>
        private void Start()
        {
            MethodInfo[] methodInfos;
            List<HarmonyLib.Patches> patches = new List<HarmonyLib.Patches>();
            methodInfos = typeof(NonPatches).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            List<MethodInfo> methods = methodInfos.ToList();
            // Only the method lists are gathered here; methods that have no patch make
            // GetPatchInfo return null and are skipped below.
            methods.AddRange(typeof(HarmonyLib.Patches).GetMethods(BindingFlags.NonPublic | BindingFlags.Static));
            methods.AddRange(typeof(ChatObject).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic));
            methods.AddRange(typeof(ExtendedConfigEntry<>).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public));
            methods.AddRange(typeof(ConfigManager).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public));
            methods.AddRange(typeof(API).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public));
            methods.AddRange(typeof(CommandRegistry).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic));
            methods.AddRange(typeof(ClientScanner).GetMethods(BindingFlags.NonPublic | BindingFlags.Static));
            methodInfos = methods.ToArray();
            for (int i = 0; i < methodInfos.Length; i++)
            {
                // GetPatchInfo is called twice per patched method, once for the test and once for
                // the value added.
                if (HarmonyLib.Harmony.GetPatchInfo(methodInfos[i]) != null)
                {
                    patches.Add(HarmonyLib.Harmony.GetPatchInfo(methodInfos[i]));
                }
            }
            for (int i = 0; i < patches.Count; i++)
            {
                // Owners holds the Harmony IDs that patched the method. UnpatchAll(owner) removes
                // every patch made under that ID anywhere in the game, not just on the scanned
                // methods, and this includes this plug-in's own ID if it is among the owners.
                for (int j = 0; j < patches[i].Owners.Count; j++)
                {
                    if (patches[i] == null) return;
                    new HarmonyLib.Harmony(patches[i].Owners[j]).UnpatchAll(patches[i].Owners[j]);
                }
            }
        }

        /// <summary>
        /// Marked obsolete with error set, so any call to it fails to compile. It detects a
        /// negative limit through the minus sign in its text, resets the setting to its default and
        /// returns 1, else 0.
        /// </summary>
        [Obsolete("Inefficient", true)]
        internal int CheckMessageLimit()
        {
            if (ConfigManager.messageLimit.Value.ToString().Contains("-"))
            {
                ConfigManager.messageLimit.Value = ConfigManager.messageLimit.DefaultValue;
                ChatBox.logger.LogWarning("Negative number detected in MessageLimit variable, reseting to default value to avoid conflicts...");
                return 1;
            }
            return 0;
        }

        //Normal methods
        internal void AddChatMessageSystemNoReplacer(string chatMessage, string hexColorOfPlayerWhoTyped, string nameOfUserWhoTyped = "")
        {
            lastChatMessage = chatMessage;
            // Each new message restarts the fade, so the label goes back to startAlpha and dims
            // again only after fadeDelay of quiet.
            FadeChatTarget(ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>(), ConfigManager.fadeDelay.Value, ConfigManager.startAlpha.Value, ConfigManager.lateTargetAlpha.Value);
            // The limit is clamped to at least 4, so a setting of 2 acts as 4. When the count has
            // reached it, one oldest entry is dropped before the new one is added. With a limit of
            // 10 and 10 shown, the first line goes and the count stays 10.
            if (ChatMessageHistory.Count >= Mathf.Clamp(ConfigManager.messageLimit.Value, 4, float.PositiveInfinity))
            {
                ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text.Remove(0, ChatMessageHistory[0].Length);
                ChatMessageHistory.Remove(ChatMessageHistory[0]);
            }
            // With a sender name, the name takes the sender's hex color and the text is white.
            // Without one, the whole line uses the fixed color #7069ff.
            string formatMessage = !string.IsNullOrEmpty(nameOfUserWhoTyped) ? ("<color=#" + hexColorOfPlayerWhoTyped + "> " + nameOfUserWhoTyped + " </color>: <color=white>  " + chatMessage + " </color>") : ("<color=#7069ff> " + chatMessage + " </color>");
            ChatMessageHistory.Add(formatMessage);
            // The label is cleared and rebuilt from the full history, each entry prefixed with a
            // newline, so the text always starts with an empty line.
            ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text = "";
            for (int i = 0; ChatMessageHistory.Count > i; i++)
            {
                ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text += ("\n" + ChatMessageHistory[i]);
            }
        }

        /// <summary>
        /// Entry point for ordinary player messages; a message equal to the last one recorded is
        /// ignored entirely.
        /// </summary>
        internal void AddChatMessage(string chatMessage, string hexColorOfPlayerWhoTyped, string nameOfUserWhoTyped = "")
        {
            // The comparison uses the raw text before placeholder replacement. Because the system
            // variants also set lastChatMessage, a player message equal to the last system text is
            // dropped too.
            if (lastChatMessage != chatMessage)
            {
                lastChatMessage = chatMessage;
                FadeChatTarget(ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>(), ConfigManager.fadeDelay.Value, ConfigManager.startAlpha.Value, ConfigManager.lateTargetAlpha.Value);
                if (ChatMessageHistory.Count >= Mathf.Clamp(ConfigManager.messageLimit.Value, 4, float.PositiveInfinity))
                {
                    ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text.Remove(0, ChatMessageHistory[0].Length);
                    ChatMessageHistory.Remove(ChatMessageHistory[0]);
                }
                // Each @playerN becomes the name at lobby slot N−1, or "Empty slot" past the end
                // of the list. If the name lookup throws it returns null, and
                // StringBuilder.Replace with a null replacement removes the code instead.
                StringBuilder stringBuilder = new StringBuilder(chatMessage);
                stringBuilder.Replace("@player1", GetLobbyPlayerNameSafe(0));
                stringBuilder.Replace("@player2", GetLobbyPlayerNameSafe(1));
                stringBuilder.Replace("@player3", GetLobbyPlayerNameSafe(2));
                stringBuilder.Replace("@player4", GetLobbyPlayerNameSafe(3));
                stringBuilder.Replace("@player5", GetLobbyPlayerNameSafe(4));
                stringBuilder.Replace("@player6", GetLobbyPlayerNameSafe(5));
                chatMessage = stringBuilder.ToString();
                string formatMessage = !string.IsNullOrEmpty(nameOfUserWhoTyped) ? ("<color=#" + hexColorOfPlayerWhoTyped + "> " + nameOfUserWhoTyped + " </color>: <color=white>  " + chatMessage + " </color>") : ("<color=#7069ff> " + chatMessage + " </color>");
                ChatMessageHistory.Add(formatMessage);
                ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text = "";
                for (int i = 0; ChatMessageHistory.Count > i; i++)
                {
                    ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text += ("\n" + ChatMessageHistory[i]);
                }
            }
        }

        /// <summary>
        /// System variant: unlike AddChatMessage it has no repeat check, so identical notices such
        /// as repeated errors are always shown.
        /// </summary>
        internal void AddChatMessageSystem(string chatMessage, string hexColorOfPlayerWhoTyped, string nameOfUserWhoTyped = "")
        {
            lastChatMessage = chatMessage;
            FadeChatTarget(ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>(), ConfigManager.fadeDelay.Value, ConfigManager.startAlpha.Value, ConfigManager.lateTargetAlpha.Value);
            if (ChatMessageHistory.Count >= Mathf.Clamp(ConfigManager.messageLimit.Value, 4, float.PositiveInfinity))
            {
                ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text.Remove(0, ChatMessageHistory[0].Length);
                ChatMessageHistory.Remove(ChatMessageHistory[0]);
            }
            StringBuilder stringBuilder = new StringBuilder(chatMessage);
            stringBuilder.Replace("@player1", GetLobbyPlayerNameSafe(0));
            stringBuilder.Replace("@player2", GetLobbyPlayerNameSafe(1));
            stringBuilder.Replace("@player3", GetLobbyPlayerNameSafe(2));
            stringBuilder.Replace("@player4", GetLobbyPlayerNameSafe(3));
            stringBuilder.Replace("@player5", GetLobbyPlayerNameSafe(4));
            stringBuilder.Replace("@player6", GetLobbyPlayerNameSafe(5));
            chatMessage = stringBuilder.ToString();
            string formatMessage = !string.IsNullOrEmpty(nameOfUserWhoTyped) ? ("<color=#" + hexColorOfPlayerWhoTyped + "> " + nameOfUserWhoTyped + " </color>: <color=white>  " + chatMessage + " </color>") : ("<color=#7069ff> " + chatMessage + " </color>");
            ChatMessageHistory.Add(formatMessage);
            ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text = "";
            for (int i = 0; ChatMessageHistory.Count > i; i++)
            {
                ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text += ("\n" + ChatMessageHistory[i]);
            }
        }

        /// <summary>
        /// Variant for messages from dead senders: same repeat check and replacement as
        /// AddChatMessage, but the sender name is wrapped in a strikethrough tag.
        /// </summary>
        internal void AddChatMessageDead(string chatMessage, string hexColorOfPlayerWhoTyped, string nameOfUserWhoTyped = "")
        {
            if (lastChatMessage != chatMessage)
            {
                lastChatMessage = chatMessage;
                FadeChatTarget(ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>(), ConfigManager.fadeDelay.Value, ConfigManager.startAlpha.Value, ConfigManager.lateTargetAlpha.Value);
                if (ChatMessageHistory.Count >= Mathf.Clamp(ConfigManager.messageLimit.Value, 4, float.PositiveInfinity))
                {
                    ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text.Remove(0, ChatMessageHistory[0].Length);
                    ChatMessageHistory.Remove(ChatMessageHistory[0]);
                }
                StringBuilder stringBuilder = new StringBuilder(chatMessage);
                stringBuilder.Replace("@player1", GetLobbyPlayerNameSafe(0));
                stringBuilder.Replace("@player2", GetLobbyPlayerNameSafe(1));
                stringBuilder.Replace("@player3", GetLobbyPlayerNameSafe(2));
                stringBuilder.Replace("@player4", GetLobbyPlayerNameSafe(3));
                stringBuilder.Replace("@player5", GetLobbyPlayerNameSafe(4));
                stringBuilder.Replace("@player6", GetLobbyPlayerNameSafe(5));
                chatMessage = stringBuilder.ToString();
                string formatMessage = !string.IsNullOrEmpty(nameOfUserWhoTyped) ? ("<color=#" + hexColorOfPlayerWhoTyped + "><s> " + nameOfUserWhoTyped + " </color></s>: <color=white>  " + chatMessage + " </color>") : ("<color=#7069ff> " + chatMessage + " </color>");
                ChatMessageHistory.Add(formatMessage);
                ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text = "";
                for (int i = 0; ChatMessageHistory.Count > i; i++)
                {
                    ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text += ("\n" + ChatMessageHistory[i]);
                }
            }
        }

        /// <summary>
        /// Older variant that, besides adding the message, clears the whole log when the text is
        /// "/clearchat" and the sender name equals the Photon master client's nickname.
        /// </summary>
        [Obsolete]
        void AddChatMessageGradient(string chatMessage, string hexColorOfPlayerWhoTyped, string nameOfUserWhoTyped = "")
        {
            lastChatMessage = chatMessage;
            FadeChatTarget(ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>(), ConfigManager.fadeDelay.Value, ConfigManager.startAlpha.Value, ConfigManager.lateTargetAlpha.Value);
            if (ChatMessageHistory.Count >= Mathf.Clamp(ConfigManager.messageLimit.Value, 4, float.PositiveInfinity))
            {
                ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text.Remove(0, ChatMessageHistory[0].Length);
                ChatMessageHistory.Remove(ChatMessageHistory[0]);
            }
            StringBuilder stringBuilder = new StringBuilder(chatMessage);
            stringBuilder.Replace("@player1", GetLobbyPlayerNameSafe(0));
            stringBuilder.Replace("@player2", GetLobbyPlayerNameSafe(1));
            stringBuilder.Replace("@player3", GetLobbyPlayerNameSafe(2));
            stringBuilder.Replace("@player4", GetLobbyPlayerNameSafe(3));
            stringBuilder.Replace("@player5", GetLobbyPlayerNameSafe(4));
            stringBuilder.Replace("@player6", GetLobbyPlayerNameSafe(5));
            chatMessage = stringBuilder.ToString();
            string formatMessage = !string.IsNullOrEmpty(nameOfUserWhoTyped) ? ("<color=#" + hexColorOfPlayerWhoTyped + "> " + nameOfUserWhoTyped + " </color>: <color=white>  " + chatMessage + " </color>") : ("<color=#7069ff> " + chatMessage + " </color>");
            ChatMessageHistory.Add(formatMessage);
            ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text = "";
            for (int i = 0; ChatMessageHistory.Count > i; i++)
            {
                ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text += ("\n" + ChatMessageHistory[i]);
            }
            // This test runs after the message has been added and drawn, so the command shows
            // briefly and is then cleared along with everything else. It compares the text after
            // @playerN replacement.
            if (chatMessage == "/clearchat")
            {
                if (PhotonNetwork.MasterClient.NickName == nameOfUserWhoTyped) 
                {
                    ChatMessageHistory.Clear();
                    ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text = "";
                }
            }
        }

        /// <summary>
        /// Receives broadcast chat and picks a display path; the branches are tested in order and
        /// the first match wins.
        /// </summary>
        [PunRPC]
        internal void BridgedMessage(string message, string playerHexColor, string playerName, bool dead = false)
        {
            // In the lobby every message is shown, whatever the proximity or dead-player settings.
            if (SemiFunc.RunIsLobby())
            {
                Instance.AddChatMessage(message, playerHexColor, playerName);
            }
            else if (!ConfigManager.deadPlayerTransmitBlock.Value && dead && ConfigManager.proximityChat.Value && CheckDistanceOnNetworkCall(playerName))
            {
                Instance.AddChatMessageDead(message, playerHexColor, playerName);
            }
            else if (!ConfigManager.deadPlayerTransmitBlock.Value && dead && !ConfigManager.proximityChat.Value)
            {
                Instance.AddChatMessageDead(message, playerHexColor, playerName);
            }
            else if (!ConfigManager.proximityChat.Value || playerName == PlayerAvatar.instance.playerName)
            {
                Instance.AddChatMessage(message, playerHexColor, playerName);
            }
            else if (CheckDistanceOnNetworkCall(playerName))
            {
                Instance.AddChatMessage(message, playerHexColor, playerName);
            }
            else if (!CheckDistanceOnNetworkCall(playerName) && ConfigManager.outOfRangeMessage.Value)
            {
                Instance.AddChatMessageSystem("<decoding failed>", "ff0000", "Unknown");
            }
        }

        /// <summary>
        /// Maps each player name to its avatar. If two players share a name, the later one in
        /// PlayerList wins.
        /// </summary>
        internal Dictionary<string, PlayerAvatar> GenerateNameDictionary()
        {
            Dictionary<string, PlayerAvatar> nameDictionary = new Dictionary<string, PlayerAvatar>();
            for (int i = 0; GameDirector.instance.PlayerList.Count > i; i++)
            {
                nameDictionary[GameDirector.instance.PlayerList[i].playerName] = GameDirector.instance.PlayerList[i];
            }
            return nameDictionary;
        }

        /// <summary>
        /// True only when the named player exists and their clientPosition is strictly closer to
        /// the local player than proximityRange. An unknown name logs an error and counts as out of
        /// range.
        /// </summary>
        internal bool CheckDistanceOnNetworkCall(string playerName)
        {
            if (GenerateNameDictionary().TryGetValue(playerName, out PlayerAvatar value))
            {
                if (SemiFunc.PlayerLocalDistance(value.clientPosition) < ConfigManager.proximityRange.Value)
                {
                    return true;
                }
            }
            else
            {
                ChatBox.logger.LogError("Element not found!");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Runs on every client, including the sender, because ClearChatRpc targets RpcTarget.All;
        /// it empties both the history and the label.
        /// </summary>
        [PunRPC]
        void ClearChat()
        {
            Instance.ChatMessageHistory.Clear();
            ChatObject.ChatObjectInterface.GetComponent<TextMeshProUGUI>().text = "";
        }

        internal static void ClearChatRpc()
        {
            Instance.photonView.RPC("ClearChat", RpcTarget.All);
        }

        /// <summary>
        /// Returns the name at a PlayerList slot, "Empty slot" past the end, or null after logging
        /// if the lookup throws, for instance with no GameDirector instance.
        /// </summary>
        internal string GetLobbyPlayerNameSafe(int index)
        {
            try
            {
                if (GameDirector.instance.PlayerList.Count > index)
                {
                    return GameDirector.instance.PlayerList[index].playerName;
                }
                else
                {
                    return "Empty slot";
                }
            }
            catch (Exception e)
            {
                ChatBox.logger.LogError(e);
                return null;
            }
        }

        internal static void DoWhisper(string[] data)
        {
            string dataFormatted = string.Empty;
            var sb = new StringBuilder(dataFormatted);
            string[] toItterate = null;
            var toItterateAsList = data.ToList();
            // No arguments and a code with no message are rejected separately, so the rest of the
            // method can assume at least two elements.
            if (data.Length < 1)
            {
                Instance.AddChatMessageSystem("Invalid command syntax!", XColor.ToHexString(Color.red), "System");
                return;
            }
            else if (data.Length == 1)
            {
                Instance.AddChatMessageSystem("Message content missing!", XColor.ToHexString(Color.red), "System");
                return;
            }
            string requestedPlayerCode = data[0];
            // Removing data[0] drops the code; the remaining words are joined with a trailing
            // space each, so ["@player2","hi","there"] gives "hi there ".
            if (toItterateAsList.Remove(data[0]))
            {
                toItterate = toItterateAsList.ToArray();
                for (int i = 0; toItterate.Length > i; i++)
                {
                    sb.Append(toItterate[i] + " ");
                }
                dataFormatted = sb.ToString();
            }
            // An unknown code maps to 999, so the name lookup returns "Empty slot" and passes the
            // blank check; it is then caught by the null player-object test below as "Invalid
            // player code!".
            string targetName = Instance.GetLobbyPlayerNameSafe(Instance.ConvertPlayerIdToIndex(requestedPlayerCode));
            var peername = Instance.GetLobbyPlayerNameSafe(0);
            var localPlayerHexColour = Instance.GetLocalPlayerColorSafe();
            // Catches the null name that the lookup returns when it throws.
            if (targetName.IsNullOrWhiteSpace())
            {
                Instance.AddChatMessageSystem("Invalid command syntax!", XColor.ToHexString(Color.red), "System");
                return;
            }
            else if (Instance.GetLobbyPlayerObjSafe(Instance.ConvertPlayerIdToIndex(requestedPlayerCode)) == null)
            {
                Instance.AddChatMessageSystem("Invalid player code!", XColor.ToHexString(Color.red), "System");
                return;
            }
            else
            {
                // Dead senders are refused when the transmit block is on. With it off and
                // proximity chat on, they are refused when the target is out of range.
                if (ConfigManager.deadPlayerTransmitBlock.Value && SemiFunc.PlayerAvatarLocal().deadSet)
                {
                    Instance.AddChatMessageSystem("<transmit failed> \n <color=red>Comms array offline!</color>", "FF0000", "System");
                    return;
                }
                else if (!ConfigManager.deadPlayerTransmitBlock.Value && SemiFunc.PlayerAvatarLocal().deadSet && ConfigManager.proximityChat.Value && !Instance.CheckDistanceOnNetworkCall(targetName))
                {
                    Instance.AddChatMessageSystem("<transmit failed> \n <color=red>SemiBot out of range!</color>", "ff0000", "Unknown");
                    return;
                }
                else if (!ConfigManager.deadPlayerTransmitBlock.Value && SemiFunc.PlayerAvatarLocal().deadSet)
                {
                    // The RPC goes only to the target's Photon controller. The sender's slot-0
                    // name and local hex color are sent along so the receiver can label the line.
                    Instance.photonView.RPC("DoWhisperRpc", Instance.GetLobbyPlayerObjSafe(Instance.ConvertPlayerIdToIndex(requestedPlayerCode)), dataFormatted, localPlayerHexColour, peername, targetName);
                    Instance.AddChatMessageSystem("Sent whisper to " + Instance.GetLobbyPlayerNameSafe(Instance.ConvertPlayerIdToIndex(requestedPlayerCode)) + " => " + dataFormatted, XColor.ToHexString(Color.red), "System");
                    return;
                }
                else
                {
                    // Living senders skip the range check and always send; the local confirmation
                    // echoes the target name and the text.
                    Instance.photonView.RPC("DoWhisperRpc", Instance.GetLobbyPlayerObjSafe(Instance.ConvertPlayerIdToIndex(requestedPlayerCode)), dataFormatted, localPlayerHexColour, peername, targetName);
                    Instance.AddChatMessageSystem("Sent whisper to " + Instance.GetLobbyPlayerNameSafe(Instance.ConvertPlayerIdToIndex(requestedPlayerCode)) + " => " + dataFormatted, XColor.ToHexString(Color.red), "System");
                    return;
                }
            }
        }

        /// <summary>
        /// The receiver shows the whisper only if the target name matches its own slot-0 name. It
        /// goes through AddChatMessage, so a repeat of the last message is dropped.
        /// </summary>
        [PunRPC]
        internal void DoWhisperRpc(string data, string hexColor, string playerName, string target)
        {
            if (target == GetLobbyPlayerNameSafe(0))
            {
                AddChatMessage(data, hexColor, playerName);
            }
        }

        internal int ConvertPlayerIdToIndex(string playerId)
        {
            if (playerId == "@player1")
            {
                return 0;
            }
            else if (playerId == "@player2")
            {
                return 1;
            }
            else if (playerId == "@player3")
            {
                return 2;
            }
            else if (playerId == "@player4")
            {
                return 3;
            }
            else if (playerId == "@player5")
            {
                return 4;
            }
            else if (playerId == "@player6")
            {
                return 5;
            }
            else
            {
                return 999;
            }
        }

        /// <summary>
        /// Returns the Photon player controlling the avatar at that slot, or null past the end of
        /// the list; DoWhisper relies on that null to reject bad codes.
        /// </summary>
        internal Player GetLobbyPlayerObjSafe(int index)
        {
            if (GameDirector.instance.PlayerList.Count > index)
            {
                return GameDirector.instance.PlayerList[index].photonView.Controller;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing until the shared instance exists.
        /// </summary>
        internal static void PrintAndWritePlayerCodes()
        {
            if (Instance != null)
            {
                Instance.AddChatMessageSystemNoReplacer(Instance.GetPlayerCodes(), XColor.ToHexString(Color.red), "System");
            }
        }

        /// <summary>
        /// Builds six lines mapping each code to a slot name, with missing slots shown as "Empty
        /// slot". The leading newline puts the list below the sender label.
        /// </summary>
        internal string GetPlayerCodes()
        {
            var sb = new StringBuilder();
            sb.Append("\n'@player1' -> " + GetLobbyPlayerNameSafe(0) + "\n");
            sb.Append("'@player2' -> " + GetLobbyPlayerNameSafe(1) + "\n");
            sb.Append("'@player3' -> " + GetLobbyPlayerNameSafe(2) + "\n");
            sb.Append("'@player4' -> " + GetLobbyPlayerNameSafe(3) + "\n");
            sb.Append("'@player5' -> " + GetLobbyPlayerNameSafe(4) + "\n");
            sb.Append("'@player6' -> " + GetLobbyPlayerNameSafe(5));
            return sb.ToString();
        }

        /// <summary>
        /// Looks up the avatar's equipped color entry at position 5 in the UI color table; slots
        /// past the end of the list get gray.
        /// </summary>
        internal Color GetLobbyPlayerColorSafe(int index)
        {
            if (GameDirector.instance.PlayerList.Count > index)
            {
                return MetaManager.instance.colorsUIOrder[GameDirector.instance.PlayerList[index].playerCosmetics.colorsEquipped[5]].color;
            }
            else
            {
                return Color.gray;
            }
        }

        /// <summary>
        /// The one running fade coroutine; it is stopped before a new one starts, so only one fade
        /// is ever pending.
        /// </summary>
        private Coroutine coroutine;

        public void FadeChatTarget(TextMeshProUGUI target, float fadeDelay = 2f, float startAlpha = 1f, float lateTargetAlpha = 0.2f)
        {
            // A fade is started here and again in the else branch, each time after the previous
            // one is stopped, so at most one remains running.
            if (coroutine != null) StopCoroutine(coroutine);
            coroutine = StartCoroutine(IFadeChat(target, fadeDelay, lateTargetAlpha));
            // With no delay and equal alphas, the alpha is set straight to the late value.
            // Otherwise the label jumps to startAlpha and a fresh coroutine drops it to the late
            // alpha after fadeDelay seconds.
            if (fadeDelay == 0f && startAlpha == lateTargetAlpha)
            {
                target.color = new Color(1f, 1f, 1f, lateTargetAlpha);
            }
            else
            {
                target.color = new Color(1f, 1f, 1f, startAlpha);
                if (coroutine != null) StopCoroutine(coroutine);
                coroutine = StartCoroutine(IFadeChat(target, fadeDelay, lateTargetAlpha));
            }
        }

        /// <summary>
        /// Waits fadeDelay seconds, then sets the label to white at the target alpha in one step,
        /// with no gradual blend. Any earlier color tint on the label is replaced by white.
        /// </summary>
        private IEnumerator IFadeChat(TextMeshProUGUI target, float fadeDelay, float targetAlpha)
        {
            yield return new WaitForSeconds(fadeDelay);
            target.color = new Color(1f, 1f, 1f, targetAlpha);
        }

        /// <summary>
        /// Places the in-game chat object at the configured X/Y with z fixed at 0.
        /// </summary>
        internal static void SetChatObjectCoords()
        {
            Patches.ChatObject.transform.position = new Vector3(ConfigManager.chatBox_X.Value, ConfigManager.chatBox_Y.Value, 0);
        }

        /// <summary>
        /// The menu chat object always goes to the fixed point (615, 100, 0), with no setting for
        /// it.
        /// </summary>
        internal static void SetChatObjectMenuCoords()
        {
            Patches.ChatObjectMenu.transform.position = new Vector3(615, 100, 0);
        }

        /// <summary>
        /// Finds the local player in PlayerList by name and returns the hex of their color at
        /// position 5. Returns an empty string if no entry matches.
        /// </summary>
        internal string GetLocalPlayerColorSafe()
        {
            for (int i = 0; GameDirector.instance.PlayerList.Count > i; i++)
            {
                if (GameDirector.instance.PlayerList[i].playerName == PlayerAvatar.instance.playerName)
                {
                    return XColor.ToHexString(MetaManager.instance.colorsUIOrder[GameDirector.instance.PlayerList[i].playerCosmetics.colorsEquipped[5]].color);
                }
            }
            return "";
        }

        /// <summary>
        /// Same name match as GetLocalPlayerColorSafe, but builds a vertical gradient from the
        /// equipped colors at positions 5–8, one per corner.
        /// </summary>
        internal TMP_ColorGradient ProccessLocalPlayerColorIntoGradientSafe() // Returns NULL if not found originally from GetLocalPlayerColorSafe()
        {
            for (int i = 0; GameDirector.instance.PlayerList.Count > i; i++)
            {
                if (GameDirector.instance.PlayerList[i].playerName == PlayerAvatar.instance.playerName)
                {
                    TMP_ColorGradient gradient = new TMP_ColorGradient
                    {
                        colorMode = ColorMode.VerticalGradient,
                        topLeft = MetaManager.instance.colorsUIOrder[GameDirector.instance.PlayerList[i].playerCosmetics.colorsEquipped[5]].color,
                        topRight = MetaManager.instance.colorsUIOrder[GameDirector.instance.PlayerList[i].playerCosmetics.colorsEquipped[6]].color,
                        bottomLeft = MetaManager.instance.colorsUIOrder[GameDirector.instance.PlayerList[i].playerCosmetics.colorsEquipped[7]].color,
                        bottomRight = MetaManager.instance.colorsUIOrder[GameDirector.instance.PlayerList[i].playerCosmetics.colorsEquipped[8]].color
                    };
                    return gradient;
                }
            }
            return null;
        }
    }
}
