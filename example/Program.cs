// Example host: does the part of BepInEx and of the game that the chat box plug-in needs, on the
// stand-ins in stubs/. It loads the plug-in, starts a level with the players named on the command
// line (the first is the local player and the host), then sends each line typed on standard input
// as the local player's chat message and prints the chat box after it.
// It begins behind the main menu's client check; --menu opens the main menu first, which runs that
// check (on the Steam stand-in it always fails and ends the process).
using System;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

public static class Host
{
    /// <summary>What BepInEx does: puts the plug-in on a GameObject, which runs its Awake.</summary>
    public static ChatBox.ChatBox LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<ChatBox.ChatBox>();

    /// <summary>What the game does at a level's start: its directors, then an avatar for each player, the local player's first.</summary>
    public static PlayerAvatar[] StartLevel(string level, params string[] names)
    {
        SemiFunc.levelCurrent = level;
        var players = names.Select(name => new Player(name)).ToArray();
        PhotonNetwork.LocalPlayer = PhotonNetwork.MasterClient = players[0];
        new GameObject("GameDirector").AddComponent<GameDirector>();
        new GameObject("MetaManager").AddComponent<MetaManager>();
        return players.Select((player, i) =>
        {
            var view = new GameObject("PlayerAvatar").AddComponent<PhotonView>();
            view.Controller = player;
            var playerAvatar = view.gameObject.AddComponent<PlayerAvatar>();
            playerAvatar.playerCosmetics.colorsEquipped[5] = i % MetaManager.instance.colorsUIOrder.Count;
            return playerAvatar;
        }).ToArray();
    }

    /// <summary>The text of the chat box on the screen: the chat text object created last.</summary>
    public static TextMeshProUGUI ChatText => (TextMeshProUGUI)UnityEngine.Object.FindObjectsOfType(typeof(TextMeshProUGUI)).Last();

    public static void Main(string[] args)
    {
        bool menu = args.Contains("--menu");
        var names = args.Where(a => a != "--menu").ToArray();
        if (names.Length == 0)
        {
            names = new[] { "Alice", "Bob", "Carol" };
        }

        LoadPlugin();
        if (menu)
        {
            new GameObject("MenuPageMain").AddComponent<MenuPageMain>();
        }

        StartLevel("Level", names);
        Console.WriteLine(ChatText.text);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            PlayerAvatar.instance.ChatMessageSend(line);
            Console.WriteLine("--- chat box:" + ChatText.text);
        }
    }
}
