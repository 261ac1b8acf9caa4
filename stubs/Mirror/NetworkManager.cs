// Replacement for Mirror's NetworkManager, Transport and TelepathyTransport. The transport speaks
// lines of text over real TCP on 127.0.0.1: "scene <name>" to clients, "ready" and "addplayer" back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static readonly List<Transform> startPositions = new List<Transform>();
        static int startPositionIndex;
        readonly HashSet<NetworkConnection> toldToChangeScene = new HashSet<NetworkConnection>();
        public static string networkSceneName = "";

        public bool dontDestroyOnLoad = true;
        [Scene] public string offlineScene = "";
        [Scene] public string onlineScene = "";
        public string networkAddress = "127.0.0.1";
        public int maxConnections = 4;
        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public Transport transport;
        /// <summary>The scene load a server or client scene change is waiting for.</summary>
        public AsyncOperation loadingSceneAsync;
        bool clientLoadedScene;

        public virtual void Awake() => InitializeSingleton();
        public virtual void Start() { }

        void InitializeSingleton()
        {
            // A second manager is destroyed even when dontDestroyOnLoad is off, unlike Mirror,
            // which then just takes the newer manager as singleton.
            if (singleton != null && singleton != this) { Destroy(gameObject); return; }
            singleton = this;
            if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
            if (transport == null) transport = GetComponent<Transport>();
            Transport.activeTransport = transport;
            transport.OnServerConnected = ServerConnected;
            transport.OnServerDataReceived = ServerData;
            transport.OnServerDisconnected = ServerDisconnected;
            transport.OnClientConnected = ClientConnected;
            transport.OnClientDataReceived = ClientData;
            transport.OnClientDisconnected = ClientDisconnected;
            SceneManager.sceneLoaded -= SceneLoaded;
            SceneManager.sceneLoaded += SceneLoaded;
        }

        void OnDestroy()
        {
            SceneManager.sceneLoaded -= SceneLoaded;
        }

        bool SetupServer()
        {
            InitializeSingleton();
            if (NetworkServer.active) return false;
            NetworkServer.active = true;
            transport.ServerStart();
            OnStartServer();
            return true;
        }

        void ChangeToOnlineSceneOrSpawn()
        {
            if (!string.IsNullOrEmpty(onlineScene) && onlineScene != SceneManager.GetActiveScene().name && onlineScene != offlineScene)
                ServerChangeScene(onlineScene);
            else
            {
                networkSceneName = SceneManager.GetActiveScene().name;
                NetworkServer.SpawnObjects();
            }
        }

        public void StartServer()
        {
            if (SetupServer()) ChangeToOnlineSceneOrSpawn();
        }

        public void StartHost()
        {
            OnStartHost();
            if (!SetupServer()) return;
            ChangeToOnlineSceneOrSpawn();
            NetworkClient.active = true;
            NetworkServer.localClientActive = true;
            var conn = new NetworkConnection(0, true);
            NetworkServer.connections[0] = conn;
            NetworkServer.localConnection = conn;
            NetworkClient.connection = conn;
            OnServerConnect(conn);
            OnStartClient();
            clientLoadedScene = loadingSceneAsync != null;
            OnClientConnect(conn);
        }

        public void StartClient()
        {
            InitializeSingleton();
            NetworkClient.active = true;
            OnStartClient();
            transport.ClientConnect(networkAddress);
        }

        public void StopHost()
        {
            StopServer();
            StopClient();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            transport.ServerStop();
            NetworkServer.Shutdown();
            networkSceneName = "";
            loadingSceneAsync = null;
            if (!string.IsNullOrEmpty(offlineScene)) SceneManager.LoadScene(offlineScene);
        }

        public void StopClient()
        {
            if (!NetworkClient.active) return;
            OnStopClient();
            transport.ClientDisconnect();
            NetworkClient.active = false;
            NetworkClient.connection = null;
            clientLoadedScene = false;
            if (!string.IsNullOrEmpty(offlineScene)) SceneManager.LoadScene(offlineScene);
        }

        public void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrEmpty(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
            networkSceneName = newSceneName;
            // Clients keep their ready flag until this server's own load ends, and no
            // OnServerChangeScene hook is called, unlike Mirror, which sets all clients not ready
            // and calls OnServerChangeScene before the load starts.
            loadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName);
            foreach (NetworkConnection conn in NetworkServer.connections.Values)
                if (!conn.isLocal) { toldToChangeScene.Add(conn); transport.ServerSend(conn.connectionId, "scene " + newSceneName); }
        }

        void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (loadingSceneAsync == null) return;
            loadingSceneAsync = null;
            if (NetworkServer.active)
            {
                // A client told to change scene is not ready until it answers; an answer that came
                // before the server's own load ended stands. The host's own client is readied below.
                foreach (NetworkConnection conn in toldToChangeScene) conn.isReady = false;
                toldToChangeScene.Clear();
                NetworkServer.SpawnObjects();
                OnServerSceneChanged(scene.name);
            }
            if (NetworkClient.active && NetworkClient.connection != null)
            {
                NetworkConnection conn = NetworkClient.connection;
                clientLoadedScene = false;
                OnClientSceneChanged(conn);
            }
        }

        public Transform GetStartPosition()
        {
            startPositions.RemoveAll(t => t == null);
            if (startPositions.Count == 0) return null;
            // Positions are always handed out round-robin, unlike Mirror, which also offers a
            // random choice and uses it by default.
            return startPositions[startPositionIndex++ % startPositions.Count];
        }

        /// <summary>Stops server and client and forgets the manager, as when the player exits.</summary>
        public static void Shutdown()
        {
            if (singleton != null) { singleton.StopHost(); }
            NetworkServer.Shutdown();
            NetworkClient.active = false;
            NetworkClient.connection = null;
            singleton = null;
            startPositions.Clear();
            networkSceneName = "";
        }

        void ClientReady(NetworkConnection conn)
        {
            if (conn.isLocal)
            {
                NetworkServer.SetClientReady(conn);
                if (autoCreatePlayer && conn.identity == null) OnServerAddPlayer(conn, new AddPlayerMessage());
            }
            else
            {
                transport.ClientSend("ready");
                if (autoCreatePlayer) transport.ClientSend("addplayer");
            }
        }

        // Server side of the transport.
        void ServerConnected(int connectionId)
        {
            if (NetworkServer.connections.Count >= maxConnections) { transport.ServerDisconnect(connectionId); return; }
            var conn = new NetworkConnection(connectionId);
            NetworkServer.connections[connectionId] = conn;
            transport.ServerSend(connectionId, "scene " + networkSceneName);
            OnServerConnect(conn);
        }

        void ServerData(int connectionId, string message)
        {
            if (!NetworkServer.connections.TryGetValue(connectionId, out NetworkConnection conn)) return;
            if (message == "ready") { toldToChangeScene.Remove(conn); OnServerReady(conn); }
            else if (message == "addplayer" && conn.identity == null) OnServerAddPlayer(conn, new AddPlayerMessage());
        }

        void ServerDisconnected(int connectionId)
        {
            if (!NetworkServer.connections.TryGetValue(connectionId, out NetworkConnection conn)) return;
            NetworkServer.connections.Remove(connectionId);
            OnServerDisconnect(conn);
        }

        // Client side of the transport.
        void ClientConnected()
        {
            var conn = new NetworkConnection(0);
            NetworkClient.connection = conn;
            clientLoadedScene = true;
            OnClientConnect(conn);
        }

        void ClientData(string message)
        {
            if (!message.StartsWith("scene ") || NetworkClient.connection == null) return;
            string sceneName = message.Substring(6);
            networkSceneName = sceneName;
            if (sceneName == SceneManager.GetActiveScene().name)
            {
                clientLoadedScene = false;
                OnClientSceneChanged(NetworkClient.connection);
            }
            else loadingSceneAsync = SceneManager.LoadSceneAsync(sceneName);
        }

        void ClientDisconnected()
        {
            if (NetworkClient.connection != null) OnClientDisconnect(NetworkClient.connection);
            else if (NetworkClient.active) { Debug.LogError("Client could not connect to " + networkAddress); OnClientDisconnect(new NetworkConnection(0)); }
        }

        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerReady(NetworkConnection conn) => NetworkServer.SetClientReady(conn);
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) => NetworkServer.DestroyPlayerForConnection(conn);
        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();
        /// <summary>
        /// Nothing in this stub calls OnClientError, unlike Mirror, which calls it when the client
        /// gets an error message.
        /// </summary>
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }

        public virtual void OnServerAddPlayer(NetworkConnection conn, AddPlayerMessage extraMessage)
        {
            if (playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
            Transform start = GetStartPosition();
            GameObject player = start != null ? Instantiate(playerPrefab, start.position, start.rotation) : Instantiate(playerPrefab);
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (!clientLoadedScene) ClientReady(conn);
        }

        public virtual void OnClientSceneChanged(NetworkConnection conn) => ClientReady(conn);
    }

    public abstract class Transport : MonoBehaviour
    {
        public static Transport activeTransport;
        public Action<int> OnServerConnected, OnServerDisconnected;
        public Action<int, string> OnServerDataReceived;
        public Action OnClientConnected, OnClientDisconnected;
        public Action<string> OnClientDataReceived;

        public abstract void ServerStart();
        public abstract void ServerStop();
        public abstract void ServerSend(int connectionId, string message);
        public abstract void ServerDisconnect(int connectionId);
        public abstract void ClientConnect(string address);
        public abstract void ClientSend(string message);
        public abstract void ClientDisconnect();
    }

    public class TelepathyTransport : Transport
    {
        public int port = 7777;
        TcpListener listener;
        TcpClient client;
        int nextConnectionId;
        readonly ConcurrentDictionary<int, TcpClient> serverClients = new ConcurrentDictionary<int, TcpClient>();
        readonly ConcurrentQueue<Action> events = new ConcurrentQueue<Action>();

        void Update()
        {
            while (events.TryDequeue(out Action e)) e();
        }

        public override void ServerStart()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Debug.Log("Server: listening on 127.0.0.1:" + port);
            TcpListener l = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient c = l.AcceptTcpClient();
                        int id = Interlocked.Increment(ref nextConnectionId);
                        serverClients[id] = c;
                        events.Enqueue(() => OnServerConnected?.Invoke(id));
                        Read(c, line => events.Enqueue(() => OnServerDataReceived?.Invoke(id, line)),
                            () => events.Enqueue(() => { serverClients.TryRemove(id, out _); OnServerDisconnected?.Invoke(id); }));
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        static void Read(TcpClient c, Action<string> onLine, Action onClose)
        {
            new Thread(() =>
            {
                try
                {
                    var reader = new StreamReader(c.GetStream());
                    string line;
                    while ((line = reader.ReadLine()) != null) onLine(line);
                }
                catch (Exception) { }
                onClose();
            }) { IsBackground = true }.Start();
        }

        static void Send(TcpClient c, string message)
        {
            try
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(message + "\n");
                lock (c) c.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception) { }
        }

        public override void ServerStop()
        {
            listener?.Stop();
            listener = null;
            foreach (TcpClient c in serverClients.Values) c.Close();
            serverClients.Clear();
        }

        public override void ServerSend(int connectionId, string message)
        {
            if (serverClients.TryGetValue(connectionId, out TcpClient c)) Send(c, message);
        }

        public override void ServerDisconnect(int connectionId)
        {
            if (serverClients.TryGetValue(connectionId, out TcpClient c)) c.Close();
        }

        public override void ClientConnect(string address)
        {
            var c = new TcpClient();
            client = c;
            string host = address == "localhost" ? "127.0.0.1" : address;
            new Thread(() =>
            {
                try { c.Connect(host, port); }
                catch (Exception) { events.Enqueue(() => OnClientDisconnected?.Invoke()); return; }
                events.Enqueue(() => OnClientConnected?.Invoke());
                Read(c, line => events.Enqueue(() => OnClientDataReceived?.Invoke(line)), () => events.Enqueue(() => { if (client == c) OnClientDisconnected?.Invoke(); }));
            }) { IsBackground = true }.Start();
        }

        public override void ClientSend(string message)
        {
            if (client != null && client.Connected) Send(client, message);
        }

        public override void ClientDisconnect()
        {
            TcpClient c = client;
            client = null;
            c?.Close();
        }
    }
}
