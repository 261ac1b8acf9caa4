// Replacement for Mirror's identities, behaviours, server, client and connections. Commands and
// RPCs run their registered delegates in this process; objects are not replicated to remote clients.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Field)] public class SceneAttribute : Attribute { }

    public class AddPlayerMessage { public byte[] value; }

    public class NetworkConnection
    {
        NetworkIdentity player;
        public readonly int connectionId;
        internal readonly bool isLocal;
        public bool isReady;
        public string address = "127.0.0.1";
        public NetworkConnection(int connectionId, bool isLocal = false) { this.connectionId = connectionId; this.isLocal = isLocal; }
        /// <summary>The connection's player object; null once it is destroyed.</summary>
        public NetworkIdentity identity { get => player ? player : null; internal set => player = value; }
        public void Disconnect()
        {
            if (!isLocal) Transport.activeTransport?.ServerDisconnect(connectionId);
        }
        public override string ToString() => "connection(" + connectionId + ")";
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        public uint netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }
        internal bool sceneObject;

        void OnDestroy()
        {
            if (netId != 0 && spawned.TryGetValue(netId, out NetworkIdentity id) && id == this) spawned.Remove(netId);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);
        static readonly Dictionary<string, CmdDelegate> commands = new Dictionary<string, CmdDelegate>();
        static readonly Dictionary<string, CmdDelegate> rpcs = new Dictionary<string, CmdDelegate>();

        public NetworkIdentity netIdentity => GetComponentInParent<NetworkIdentity>();
        public bool isServer => netIdentity != null && netIdentity.isServer && NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public uint netId => netIdentity != null ? netIdentity.netId : 0;
        public NetworkConnection connectionToClient => netIdentity?.connectionToClient;

        public ulong syncVarDirtyBits { get; private set; }
        protected bool syncVarHookGuard { get; set; }
        public void SetDirtyBit(ulong dirtyBit) => syncVarDirtyBits |= dirtyBit;
        public void ClearAllDirtyBits() => syncVarDirtyBits = 0;

        protected void SetSyncVar<T>(T value, ref T fieldValue, ulong dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
            SetDirtyBit(dirtyBit);
            fieldValue = value;
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

        static string Key(Type type, string name) => type.FullName + ":" + name;
        protected static void RegisterCommandDelegate(Type invokeClass, string cmdName, CmdDelegate func) => commands[Key(invokeClass, cmdName)] = func;
        protected static void RegisterRpcDelegate(Type invokeClass, string rpcName, CmdDelegate func) => rpcs[Key(invokeClass, rpcName)] = func;

        protected void SendCommandInternal(Type invokeClass, string cmdName, NetworkWriter writer, int channelId)
        {
            // The command runs at once on this same object, with no check that a client is active
            // or owns the object, unlike Mirror, which refuses a command without an active client
            // and, by default, without authority.
            if (!commands.TryGetValue(Key(invokeClass, cmdName), out CmdDelegate d)) { Debug.LogError("Command " + cmdName + " is not registered"); return; }
            d(this, new NetworkReader(writer.ToArray()));
        }

        protected void SendRPCInternal(Type invokeClass, string rpcName, NetworkWriter writer, int channelId)
        {
            // Only an active client is needed here, and the RPC runs once on this object, unlike
            // Mirror, which requires an active server and sends the call to each observing client.
            if (!NetworkClient.active) return;
            if (!rpcs.TryGetValue(Key(invokeClass, rpcName), out CmdDelegate d)) { Debug.LogError("RPC " + rpcName + " is not registered"); return; }
            d(this, new NetworkReader(writer.ToArray()));
        }
    }

    public class NetworkAnimator : NetworkBehaviour
    {
        [SerializeField] Animator animatorComponent;
        public Animator animator { get => animatorComponent ? animatorComponent : GetComponentInChildren<Animator>(); set => animatorComponent = value; }
    }

    public class NetworkStartPosition : MonoBehaviour
    {
        void Awake() => NetworkManager.startPositions.Add(transform);
        void OnDestroy() => NetworkManager.startPositions.Remove(transform);
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static NetworkConnection connection { get; internal set; }
        public static bool isConnected => connection != null;
    }

    public static class NetworkServer
    {
        static uint nextNetId = 1;
        public static bool active { get; internal set; }
        public static bool localClientActive { get; internal set; }
        public static readonly Dictionary<int, NetworkConnection> connections = new Dictionary<int, NetworkConnection>();
        public static NetworkConnection localConnection { get; internal set; }

        public static void Spawn(GameObject obj) => Spawn(obj, null);
        public static void Spawn(GameObject obj, NetworkConnection ownerConnection)
        {
            if (!active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj); return; }
            if (ownerConnection != null) identity.connectionToClient = ownerConnection;
            if (identity.netId != 0 && NetworkIdentity.spawned.ContainsKey(identity.netId)) return;
            identity.netId = nextNetId++;
            identity.isServer = true;
            NetworkIdentity.spawned[identity.netId] = identity;
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null) return;
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null) NetworkIdentity.spawned.Remove(identity.netId);
            UnityEngine.Object.Destroy(obj);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player); return false; }
            // A player the connection already has is overwritten here, unlike Mirror, which
            // returns false in that case.
            conn.identity = identity;
            identity.isLocalPlayer = conn.isLocal;
            Spawn(player, conn);
            return true;
        }

        public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player)
        {
            NetworkIdentity previous = conn.identity;
            if (previous != null) previous.isLocalPlayer = false;
            return AddPlayerForConnection(conn, player);
        }

        public static void SetClientReady(NetworkConnection conn) => conn.isReady = true;

        public static void DestroyPlayerForConnection(NetworkConnection conn)
        {
            if (conn.identity != null) Destroy(conn.identity.gameObject);
            conn.identity = null;
        }

        internal static void SpawnObjects()
        {
            // Every active identity with netId 0 counts as a scene object here, including ones
            // instantiated at run time, unlike Mirror, which picks scene objects by scene id,
            // includes disabled ones and activates them.
            foreach (NetworkIdentity identity in UnityEngine.Object.FindObjectsOfType<NetworkIdentity>().Where(i => i.netId == 0))
            {
                identity.sceneObject = true;
                Spawn(identity.gameObject);
            }
        }

        internal static void Shutdown()
        {
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToList())
            {
                if (!identity) continue;
                identity.isServer = false;
                identity.isLocalPlayer = false;
                if (identity.sceneObject) identity.netId = 0;
                else UnityEngine.Object.Destroy(identity.gameObject);
            }
            NetworkIdentity.spawned.Clear();
            connections.Clear();
            localConnection = null;
            active = false;
            localClientActive = false;
        }
    }
}
