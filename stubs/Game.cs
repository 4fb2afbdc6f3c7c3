// Stand-in for the game that loads the plug-in: its players, their colours, the level that is
// running and the main menu. Only what the plug-in reads or hooks; which level runs is plain state
// that the host sets.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public static class SemiFunc
{
    /// <summary>The level that is running: "Lobby Menu", "Lobby" (between levels) or any other name for a level.</summary>
    public static string levelCurrent = "Level";

    public static bool RunIsLobbyMenu() => levelCurrent == "Lobby Menu";

    public static bool RunIsLobby() => levelCurrent == "Lobby";

    public static PlayerAvatar PlayerAvatarLocal() => PlayerAvatar.instance;

    public static float PlayerLocalDistance(Vector3 position) => Vector3.Distance(PlayerAvatar.instance.clientPosition, position);
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public List<PlayerAvatar> PlayerList = new();

    private void Awake()
    {
        instance = this;
    }
}

public class PlayerColor
{
    public Color color;
}

public class MetaManager : MonoBehaviour
{
    public static MetaManager instance;

    /// <summary>The colours that players choose from; PlayerCosmetics.colorsEquipped holds indexes into it.</summary>
    public List<PlayerColor> colorsUIOrder = new()
    {
        new() { color = new Color(1f, 0.33f, 0.33f) },
        new() { color = new Color(0.33f, 0.8f, 0.33f) },
        new() { color = new Color(0.33f, 0.5f, 1f) },
        new() { color = new Color(1f, 0.85f, 0.2f) },
        new() { color = new Color(0.8f, 0.4f, 1f) },
        new() { color = new Color(0.2f, 0.9f, 0.9f) },
    };

    private void Awake()
    {
        instance = this;
    }
}

public class PlayerCosmetics
{
    public int[] colorsEquipped = new int[9];
}

/// <summary>A player's avatar. Add it to a GameObject whose PhotonView's Controller is already set.</summary>
public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;

    public string playerName;
    public Vector3 clientPosition;
    public bool deadSet;
    public PhotonView photonView;
    public PlayerCosmetics playerCosmetics = new();

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();
        playerName = photonView.Controller.NickName;
        GameDirector.instance.PlayerList.Add(this);
        if (photonView.IsMine)
            instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    /// <summary>The game's own chat: the avatar speaks the message. The stand-in has no voice, so it only keeps it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChatMessageSend(string message)
    {
        lastChatMessage = message;
    }

    public string lastChatMessage;
}

/// <summary>The game's main menu: it opens when the component starts, and its quit button ends the game.</summary>
public class MenuPageMain : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    /// <summary>The stand-in has no application to close.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ButtonEventQuit()
    {
    }
}
