// Stand-in for Photon PUN and Photon Realtime: a room held in memory, its players with their custom
// properties, and the views that tie a character to its owner. The host sets it up as the game's
// server would; nothing goes over a network.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public sealed class Hashtable : Dictionary<object, object>
    {
    }
}

namespace Photon.Realtime
{
    public sealed class Room
    {
        public Room(params Player[] players) => Players = players.ToList();

        // The host adds and removes players here as they join and leave.
        public List<Player> Players { get; }
    }

    public sealed class Player
    {
        public Player(int actorNumber) => ActorNumber = actorNumber;

        public int ActorNumber { get; }
        public bool IsInactive { get; set; }
        public Hashtable CustomProperties { get; } = new Hashtable();

        // Merges the keys, which the other players then read, as the server would relay them.
        public bool SetCustomProperties(Hashtable properties)
        {
            foreach (KeyValuePair<object, object> pair in properties)
                CustomProperties[pair.Key] = pair.Value;
            return true;
        }
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static Room? CurrentRoom { get; set; }
        public static bool InRoom => CurrentRoom != null;
        public static Player LocalPlayer { get; set; } = null!;
        public static Player[] PlayerListOthers => CurrentRoom?.Players.Where(player => player != LocalPlayer).ToArray() ?? [];
    }

    public sealed class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        private int viewId;

        // Setting an ID registers the view under it for Find, replacing any earlier view with it.
        public int ViewID
        {
            get => viewId;
            set => views[viewId = value] = this;
        }

        public Player? Owner { get; set; }
        public int OwnerActorNr => Owner?.ActorNumber ?? 0;

        public static PhotonView? Find(int viewID) => views.TryGetValue(viewID, out PhotonView? view) && view != null ? view : null;
    }
}
