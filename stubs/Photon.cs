// Stand-in for the Photon network library (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon):
// an in-process room. Not Photon: no server; RaiseEvent hands the event to the other clients that
// the host put in PhotonNetwork.Room, and the host sets InRoom, OfflineMode and the local player.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public object CustomData;
    }

    public struct SendOptions
    {
        public bool Reliability;

        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
    }
}

namespace Photon.Realtime
{
    using ExitGames.Client.Photon;

    public class Player
    {
        public int ActorNumber;
        public string NickName;
    }

    public enum ReceiverGroup { Others, All }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        public void OnEvent(EventData photonEvent) => EventReceived?.Invoke(photonEvent);
    }
}

namespace Photon.Pun
{
    using ExitGames.Client.Photon;
    using Photon.Realtime;

    public static class PhotonNetwork
    {
        public static LoadBalancingClient NetworkingClient = new LoadBalancingClient();
        public static Photon.Realtime.Player LocalPlayer;
        public static bool IsMasterClient, InRoom, OfflineMode;

        // Host side: the clients in the room, this one among them or not.
        public static readonly List<LoadBalancingClient> Room = new List<LoadBalancingClient>();

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom) return false;
            foreach (var client in Room.ToArray())
                if (client != NetworkingClient || raiseEventOptions.Receivers == ReceiverGroup.All)
                    client.OnEvent(new EventData { Code = eventCode, CustomData = eventContent });
            return true;
        }
    }

    public class PhotonView : UnityEngine.MonoBehaviour
    {
        public int ViewID;
        public Photon.Realtime.Player Owner;
    }
}
