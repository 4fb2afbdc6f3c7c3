/*
 * Exposes the mod's public surface for other plugins: command registration, plus relay methods
 * that forward to NonPatches.Instance. When that instance is null, each relay logs an error and
 * returns a fallback instead of calling it. Registration happens once. Handlers attached to
 * OnCommandRegistration run inside RegisterAllCommands, which then freezes CommandRegistry, and
 * after that RegisterCommand rejects every call. Handlers therefore have to call RegisterCommand
 * from inside that event.
 */
using ChatBox.NonPatch;
using Photon.Realtime;
using System;

namespace ChatBox;

public static class API
{
    /// <summary>
    /// Guards against a second pass. Once it is set, later calls to RegisterAllCommands do nothing,
    /// so handlers attached afterwards never run.
    /// </summary>
    private static bool registered;
    public static event Action OnCommandRegistration;

    internal static void RegisterAllCommands()
    {
        if (!registered)
        {
            OnCommandRegistration?.Invoke();
            registered = true;
            // Freezing comes after the event returns, so RegisterCommand calls made by handlers
            // during the Invoke still succeed.
            CommandRegistry.IsFrozen = true;
        }
    }

    public static string GetLocalPlayerColorSafeRelay()
    {
        if (NonPatches.Instance != null)
        {
            return NonPatches.Instance.GetLocalPlayerColorSafe();
        }
        else
        {
            ChatBox.logger.LogError("Attempted to get local player color while the instance is null... -> Attempt blocked!");
            // Callers get an empty string rather than null when the instance is missing.
            return "";
        }
    }

    public static string GetLobbyPlayerNameSafeRelay(int index)
    {
        if (NonPatches.Instance != null)
        {
            return NonPatches.Instance.GetLobbyPlayerNameSafe(index);
        }
        else
        {
            ChatBox.logger.LogError("Attempted to get lobby player name while the instance is null... -> Attempt blocked!");
            return "";
        }
    }

    public static int ConvertPlayerIdToIndexRelay(string playerId)
    {
        if (NonPatches.Instance != null)
        {
            return NonPatches.Instance.ConvertPlayerIdToIndex(playerId);
        }
        else
        {
            ChatBox.logger.LogError("Attempted to convert player id to an index/replacer while the instance is null... -> Attempt blocked!");
            // 999 is the value returned in place of a converted index when there is no instance.
            return 999;
        }
    }

    public static Player GetLobbyPlayerObjSafeRelay(int index)
    {
        if (NonPatches.Instance != null)
        {
            return NonPatches.Instance.GetLobbyPlayerObjSafe(index);
        }
        else
        {
            ChatBox.logger.LogError("Attempted to get lobby player object while the instance is null... -> Attempt blocked!");
            return null;
        }
    }

    public static void AddChatMessageSystemRelay(string chatMessage, string nameHexColor, string senderName)
    {
        if (NonPatches.Instance != null)
        {
            NonPatches.Instance.AddChatMessageSystem(chatMessage, nameHexColor, senderName);
        }
        else
        {
            ChatBox.logger.LogError("Attempted to add a chat message while the instance is null... -> Attempt blocked!");
        }
    }

    public static void AddChatMessageRelay(string chatMessage, string nameHexColor, string senderName)
    {
        if (NonPatches.Instance != null)
        {
            NonPatches.Instance.AddChatMessage(chatMessage, nameHexColor, senderName);
        }
        else
        {
            ChatBox.logger.LogError("Attempted to add a chat message while the instance is null... -> Attempt blocked!");
        }
    }

    /// <summary>
    /// Checks run in order: frozen registry, blank keyword, leading '!', then duplicate key. The
    /// first failure logs and returns without adding. Keywords arrive already lowercased by
    /// CommandContainer, so 'Foo' collides with 'foo', and the built-in clearchat, printcodes and
    /// whisper are taken from the start.
    /// </summary>
    public static void RegisterCommand(CommandContainer container)
    {
        if (CommandRegistry.IsFrozen)
        {
            ChatBox.logger.LogError("The registry is frozen... Registration attempt blocked!");
            return;
        }

        if (BepInEx.Utility.IsNullOrWhiteSpace(container.CommandKeyword))
        {
            ChatBox.logger.LogError("The command keyword is null!");
            return;
        }

        // CheckForCommand strips every '!' from the typed word before lookup, so a stored key
        // containing a leading '!' could never be matched.
        if (container.CommandKeyword.StartsWith('!'))
        {
            ChatBox.logger.LogError("Invalid command format!");
            return;
        }

        if (CommandRegistry.Registry.ContainsKey(container.CommandKeyword))
        {
            ChatBox.logger.LogError("Attempted to register an already registered command... The attempt has been blocked!");
            return;
        }

        CommandRegistry.Registry.Add(container.CommandKeyword, container);
    }
}
