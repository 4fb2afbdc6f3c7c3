using TMPro;
using UnityEngine;

namespace ChatBox.Single;

/// <summary>
/// Creates the chat text object. The one that was created last is ChatObjectInterface, which every
/// chat line and every clear goes to.
/// </summary>
internal class ChatObject : Singleton<ChatObject>
{
    internal static GameObject ChatObjectInterface;

    internal GameObject CreateChatObject(string name)
    {
        GameObject chatObject = new(name);
        chatObject.AddComponent<TextMeshProUGUI>();
        ChatObjectInterface = chatObject;
        return chatObject;
    }
}
