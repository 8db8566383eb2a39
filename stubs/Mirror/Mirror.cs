// Stand-in for the Mirror networking library, host mode only: the server and the local client in one
// process, no remote peers. Commands, RPCs and target RPCs run at once, as a host delivers them to itself.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool ignoreAuthority;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientCallbackAttribute : Attribute
    {
    }

    public abstract class NetworkConnection
    {
        public int connectionId;
        public NetworkIdentity identity;

        public override string ToString()
        {
            return "connection(" + connectionId + ")";
        }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int connectionId)
        {
            this.connectionId = connectionId;
        }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] internal bool isServer;
        [NonSerialized] internal bool isClient;
        [NonSerialized] internal bool isLocalPlayer;
        [NonSerialized] NetworkConnectionToClient owner;

        public NetworkConnectionToClient connectionToClient
        {
            get { return owner; }
        }

        // Only the host's own connection exists, so an owned object is the host client's.
        internal bool hasAuthority
        {
            get { return isClient && owner != null; }
        }

        public bool AssignClientAuthority(NetworkConnection conn)
        {
            if (owner != null)
            {
                Debug.LogError("(NetworkIdentity) AssignClientAuthority: " + name + " already has an owner");
                return false;
            }
            owner = conn as NetworkConnectionToClient;
            if (hasAuthority)
            {
                foreach (NetworkBehaviour b in Behaviours())
                {
                    b.OnStartAuthority();
                }
            }
            return true;
        }

        public void RemoveClientAuthority()
        {
            owner = null;
        }

        internal List<NetworkBehaviour> Behaviours()
        {
            return new List<NetworkBehaviour>(GetComponents<NetworkBehaviour>());
        }

        internal void Spawn(NetworkConnection conn)
        {
            isServer = true;
            isClient = NetworkClient.active;
            owner = conn as NetworkConnectionToClient;
            List<NetworkBehaviour> behaviours = Behaviours();
            foreach (NetworkBehaviour b in behaviours)
            {
                b.OnStartClient();
            }
            foreach (NetworkBehaviour b in behaviours)
            {
                if (hasAuthority)
                {
                    b.OnStartAuthority();
                }
            }
        }

        internal void UnSpawn()
        {
            foreach (NetworkBehaviour b in Behaviours())
            {
                b.OnStopClient();
            }
            isServer = isClient = isLocalPlayer = false;
            owner = null;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        // The identity on this object or the nearest parent, as for a child's behaviour.
        public NetworkIdentity netIdentity
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    NetworkIdentity identity = t.GetComponent<NetworkIdentity>();
                    if (identity != null)
                    {
                        return identity;
                    }
                }
                return null;
            }
        }

        public bool isServer
        {
            get { return netIdentity != null && netIdentity.isServer; }
        }

        public bool isClient
        {
            get { return netIdentity != null && netIdentity.isClient; }
        }

        public bool isClientOnly
        {
            get { return isClient && !isServer; }
        }

        public bool hasAuthority
        {
            get { return netIdentity != null && netIdentity.hasAuthority; }
        }

        public bool isLocalPlayer
        {
            get { return netIdentity != null && netIdentity.isLocalPlayer; }
        }

        public NetworkConnectionToClient connectionToClient
        {
            get { return netIdentity != null ? netIdentity.connectionToClient : null; }
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStopClient()
        {
        }

        public virtual void OnStartAuthority()
        {
        }
    }

    /// <summary>
    /// Empty in this stub, unlike Mirror's NetworkTransform, which keeps an object's transform in
    /// step across the network.
    /// </summary>
    public class NetworkTransform : NetworkBehaviour
    {
    }

    public static class NetworkClient
    {
        public static bool active;
    }

    public static class NetworkServer
    {
        public static bool active;
        public static Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();

        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (!active || identity == null)
            {
                Debug.LogError("(NetworkServer) Spawn: server not active or no NetworkIdentity on " + obj.name);
                return;
            }
            if (!identity.isServer)
            {
                identity.Spawn(ownerConnection);
            }
        }

        public static void UnSpawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null && identity.isServer)
            {
                identity.UnSpawn();
            }
        }

        /// <summary>
        /// Always returns true and checks nothing in this stub. Mirror returns false when the
        /// object has no NetworkIdentity or the connection already has a player.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            conn.identity = identity;
            identity.isLocalPlayer = conn.connectionId == 0;
            Spawn(player, conn);
            return true;
        }

        public static void Shutdown()
        {
            active = false;
            NetworkClient.active = false;
            connections.Clear();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public GameObject playerPrefab;

        public int numPlayers
        {
            get
            {
                int count = 0;
                foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
                {
                    count += conn.identity != null ? 1 : 0;
                }
                return count;
            }
        }

        public virtual void Start()
        {
        }

        /// <summary>
        /// Empty in this stub. Mirror's default instantiates playerPrefab and adds it with
        /// AddPlayerForConnection, so without an override no player is added here.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
        }

        // The network HUD's Host button: server and client start, scene objects are spawned, the host's player is added.
        public void StartHost()
        {
            NetworkServer.active = true;
            NetworkClient.active = true;
            NetworkConnectionToClient host = new NetworkConnectionToClient(0);
            NetworkServer.connections[0] = host;
            foreach (NetworkIdentity identity in FindObjectsOfType<NetworkIdentity>())
            {
                NetworkServer.Spawn(identity.gameObject);
            }
            OnServerAddPlayer(host);
        }
    }

    /// <summary>
    /// Empty in this stub, unlike Mirror's, which draws Host, Client and Server buttons on screen.
    /// </summary>
    public class NetworkManagerHUD : MonoBehaviour
    {
    }
}
