// Stand-in for Photon PUN and Realtime: the players of one room, seen from the local client. An RPC
// runs the named [PunRPC] method on the components of the view's GameObject in this process, for
// every target that includes the local player; remote players have no client here.
using System;
using System.Linq;
using System.Reflection;
using Photon.Realtime;

namespace Photon.Realtime
{
    public class Player
    {
        public string NickName { get; set; }

        public Player(string nickName)
        {
            NickName = nickName;
        }
    }
}

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public enum RpcTarget
    {
        All
    }

    public static class PhotonNetwork
    {
        public static Player LocalPlayer { get; set; }
        public static Player MasterClient { get; set; }
        public static bool IsMasterClient => LocalPlayer != null && LocalPlayer == MasterClient;
    }

    public class PhotonView : UnityEngine.MonoBehaviour
    {
        public Player Controller { get; set; }
        public bool IsMine => Controller == PhotonNetwork.LocalPlayer;

        public void RPC(string methodName, RpcTarget target, params object[] parameters) => RunLocally(methodName, parameters);

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (targetPlayer == PhotonNetwork.LocalPlayer)
                RunLocally(methodName, parameters);
        }

        private void RunLocally(string methodName, object[] parameters)
        {
            foreach (var component in gameObject.Components.ToList())
            {
                var method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null || method.GetCustomAttribute<PunRPC>() == null)
                    continue;
                try
                {
                    method.Invoke(component, parameters);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
        }
    }
}
