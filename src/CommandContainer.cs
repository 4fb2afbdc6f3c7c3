/*
 * Holds one chat command: a lowercased keyword, a host-only flag and one action. The constructor
 * used decides whether that action takes no arguments or the remaining words.
 */
using System;

namespace ChatBox;

public class CommandContainer
{
    internal string CommandKeyword;
    internal Action CommandAction;
    internal Action<string[]> CommandActionStringArray;
    internal bool IsHostOnly = false;

    public CommandContainer(string keyword, bool hostOnly, Action action)
    {
        CommandKeyword = keyword.ToLower();
        CommandAction = action;

        IsHostOnly = hostOnly;
    }

    public CommandContainer(string keyword, bool hostOnly, Action<string[]> action)
    {
        CommandKeyword = keyword.ToLower();
        CommandActionStringArray = action;

        IsHostOnly = hostOnly;
    }
}
