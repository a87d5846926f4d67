// Stand-in for Photon PUN classic and the Photon cloud: every device's client meets the same rooms
// inside this process. Room changes take effect at once; what a call means for a device, the caller
// included, reaches that device as a callback in its next frame. The cloud never drops a connection.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon {
    public class Hashtable : Dictionary<object, object> {
        public new object this[object key] {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }
}

namespace Photon {
    public class MonoBehaviour : UnityEngine.MonoBehaviour {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class PunBehaviour : MonoBehaviour {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
    }
}

public enum DisconnectCause { }

public enum PhotonTargets { All }

public class PunRPC : System.Attribute { }

public class AuthenticationValues { }

public class TypedLobby {
    public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomOptions {
    public byte MaxPlayers;
    public int PlayerTtl;
    public bool IsOpen = true;
    public bool IsVisible = true;
}

public class PhotonPlayer {
    internal Device device;
    public string NickName;

    public bool IsLocal => device == Device.current;

    /// <summary>Runs a callback message on this player's device in its next frame.</summary>
    internal void Send(string message, params object[] args) {
        var to = device;
        to.Post(() => to.Send(message, args));
    }
}

public struct PhotonMessageInfo {
    public PhotonPlayer sender;
}

public class RoomInfo {
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    public string name;
    public int playerCount => players.Count;
}

public class Room : RoomInfo {
    internal byte maxPlayers;
    public Hashtable customProperties = new Hashtable();
    public bool visible;
    public bool open;

    /// <summary>
    /// expectedValues and webForward are ignored here; in PUN, expectedValues makes the update
    /// conditional on the room's current values.
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false) {
        foreach (var p in propertiesToSet) {
            customProperties[p.Key] = p.Value;
        }
    }
}

public static class PhotonCloud {
    public static readonly List<Room> rooms = new List<Room>();
}

public static class PhotonNetwork {
    class Client {
        public PhotonPlayer player;
        public Room room;
        public bool insideLobby;
    }

    static readonly Dictionary<Device, Client> clients = new Dictionary<Device, Client>();

    static Client me {
        get {
            if (!clients.TryGetValue(Device.current, out var client)) {
                clients[Device.current] = client = new Client { player = new PhotonPlayer { device = Device.current } };
            }
            return client;
        }
    }

    public static AuthenticationValues AuthValues;
    public static bool autoJoinLobby;

    public static string playerName {
        get => player.NickName;
        set => player.NickName = value;
    }

    public static PhotonPlayer player => me.player;
    public static bool insideLobby => me.insideLobby;
    public static Room room => me.room;
    public static PhotonPlayer[] otherPlayers => room == null ? new PhotonPlayer[0] : room.players.Where(p => p != player).ToArray();

    /// <summary>The first player left in the room is its master.</summary>
    public static bool isMasterClient => room != null && room.players[0] == player;

    /// <summary>
    /// gameVersion is ignored here, while PUN keeps clients of different versions apart.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion) {
        var client = me;
        Device.current.Post(() => {
            Device.current.Send("OnConnectedToMaster");
            JoinLobby(client);
        });
        return true;
    }

    static void JoinLobby(Client client) {
        if (autoJoinLobby) {
            client.insideLobby = true;
            Device.current.Send("OnJoinedLobby");
        }
    }

    /// <summary>
    /// PUN lists the rooms it received while in the lobby; this stub lists every visible room,
    /// whether the client is in the lobby or not.
    /// </summary>
    public static RoomInfo[] GetRoomList() {
        return PhotonCloud.rooms.Where(r => r.visible).ToArray<RoomInfo>();
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
        if (me.room != null || PhotonCloud.rooms.Any(r => r.name == roomName)) {
            player.Send("OnPhotonCreateRoomFailed", (object)new object[] { (short)32766, "A room with this name exists already." });
            return false;
        }
        var created = new Room { name = roomName, maxPlayers = roomOptions.MaxPlayers, visible = roomOptions.IsVisible, open = roomOptions.IsOpen };
        PhotonCloud.rooms.Add(created);
        Enter(created);
        return true;
    }

    public static bool JoinRoom(string roomName) {
        var found = PhotonCloud.rooms.FirstOrDefault(r => r.name == roomName);
        if (me.room != null || found == null || !found.open || found.playerCount >= found.maxPlayers) {
            player.Send("OnPhotonJoinRoomFailed", (object)new object[] { (short)32758, "The room is missing, closed or full, or the client is in a room." });
            return false;
        }
        Enter(found);
        return true;
    }

    static void Enter(Room target) {
        foreach (var other in target.players) {
            other.Send("OnPhotonPlayerConnected", player);
        }
        target.players.Add(player);
        me.room = target;
        me.insideLobby = false;
        player.Send("OnJoinedRoom");
    }

    /// <summary>
    /// becomeInactive is ignored: the player is removed every time, where PUN can keep it in the
    /// room as inactive.
    /// </summary>
    public static bool LeaveRoom(bool becomeInactive = true) {
        var left = me.room;
        if (left == null) {
            return false;
        }
        left.players.Remove(player);
        me.room = null;
        if (left.playerCount == 0) {
            PhotonCloud.rooms.Remove(left);
        }
        foreach (var other in left.players) {
            other.Send("OnPhotonPlayerDisconnected", player);
        }
        var client = me;
        Device.current.Post(() => {
            Device.current.Send("OnLeftRoom");
            JoinLobby(client);
        });
        return true;
    }

    /// <summary>The game instantiates nothing over the network, so there is nothing to destroy.</summary>
    public static void DestroyAll() {
    }
}

public static class PhotonHandler {
    /// <summary>There is no background thread to stop.</summary>
    public static void StopFallbackSendAckThread() {
    }
}

public class PhotonView : UnityEngine.MonoBehaviour {
    public int viewID;

    /// <summary>
    /// Calls the method on the view of the same viewID on each device in the room (the caller's
    /// too), in that device's next frame; a last PhotonMessageInfo parameter gets the sender.
    /// </summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
        var sender = PhotonNetwork.player;
        var id = viewID;
        // PUN runs an RPC for All on the caller at once; here the caller's own call waits for its
        // next frame, as the others do.
        foreach (var p in PhotonNetwork.room?.players.ToArray() ?? new[] { sender }) {
            p.device.Post(() => {
                var view = Device.current.behaviours.OfType<PhotonView>().FirstOrDefault(v => v.viewID == id);
                foreach (var b in Device.current.behaviours.Where(b => b.gameObject == view?.gameObject).ToArray()) {
                    var method = Device.Method(b, methodName);
                    method?.Invoke(b, method.GetParameters().Length > parameters.Length ? parameters.Append(new PhotonMessageInfo { sender = sender }).ToArray() : parameters);
                }
            });
        }
    }
}
