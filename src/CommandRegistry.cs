/*
 * Maps command keywords to their containers and runs a command typed into chat. CheckForCommand
 * splits the text on spaces and treats a first word starting with '!' as a command name. It
 * removes every '!' and lowercases that word for lookup. It then passes the remaining words to the
 * array action or calls the parameterless action, setting NonPatches.isCommand first. The
 * dictionary starts with three built-in commands, and API.RegisterCommand adds more until IsFrozen
 * is set.
 */
using ChatBox.NonPatch;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChatBox;

internal static class CommandRegistry
{
    internal static bool CheckForCommand(string keyword)
    {
        string[] data = keyword.Split(' ');

        if (data[0].StartsWith('!'))
        {
            if (Registry.TryGetValue(data[0].Replace("!", "").ToLower(), out var value))
            {
                var temp = data.ToList();
                // Drops the command word so the action only gets arguments. For '!whisper bob hi'
                // the action receives ['bob', 'hi'].
                if (temp.Remove(data[0]))
                {
                    data = temp.ToArray();
                }

                if (value.CommandAction == null && value.CommandActionStringArray != null)
                {
                    // Together with the next branch, this allows every case except a non-host
                    // running a host-only command. That case falls through to return false.
                    if (PhotonNetwork.IsMasterClient == value.IsHostOnly)
                    {
                        NonPatches.isCommand = true;
                        value.CommandActionStringArray.Invoke(data);
                        return true;
                    }
                    else if (PhotonNetwork.IsMasterClient && !value.IsHostOnly)
                    {
                        NonPatches.isCommand = true;
                        value.CommandActionStringArray.Invoke(data);
                        return true;
                    }
                }
                else if (value.CommandAction != null && value.CommandActionStringArray == null)
                {
                    if (PhotonNetwork.IsMasterClient == value.IsHostOnly)
                    {
                        NonPatches.isCommand = true;
                        value.CommandAction.Invoke();
                        return true;
                    }
                    else if (PhotonNetwork.IsMasterClient && !value.IsHostOnly)
                    {
                        NonPatches.isCommand = true;
                        value.CommandAction.Invoke();
                        return true;
                    }
                }
                else
                {
                    // Reached when neither action is set, and the method then returns false.
                    ChatBox.logger.LogError("Command execution denied! -> No action defined!");
                }
            }
            else
            {
                ChatBox.logger.LogError("The requested command does not exist!");
                return false;
            }
        }

        return false;
    }

    internal static Dictionary<string, CommandContainer> Registry = new()
    {
        {
            "clearchat", new CommandContainer("clearchat", true, () =>
            {
                NonPatches.ClearChatRpc();
            })
        },
        {
            "printcodes", new CommandContainer("printcodes", false, () =>
            {
                NonPatches.PrintAndWritePlayerCodes();
            })
        },
        {
            "whisper", new CommandContainer("whisper", false, (data) =>
            {
                NonPatches.DoWhisper(data);
            })
        }
    };


    internal static bool IsFrozen = false;
}
