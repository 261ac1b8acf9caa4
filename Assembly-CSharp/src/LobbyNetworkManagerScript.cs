using Mirror;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class LobbyNetworkManagerScript : NetworkManager
{
    public static LobbyNetworkManagerScript _instance;
    NetworkedGameManagerScript _managerinst;

    [Scene] public string NonGameScene, GameScene;

    [SerializeField] internal GameObject mainPlayerPrefab, gameManagerPrefab;

    public override void Awake()
    {
        // Only the first manager runs base.Awake and registers; later copies destroy themselves,
        // so _instance stays unique.
        if (_instance == null) 
        {
            base.Awake();
            _instance = this; 
        }
        else { Destroy(gameObject); }
    }

    //On connect and disconnect
    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);
    }

    //Return to the lobby scene if started elsewhere
    public override void Start()
    {
        base.Start();
        print(SceneManager.GetActiveScene().name + "~~" + offlineScene);
        // Whatever scene the game starts in, the lobby scene is loaded first.
        if (SceneManager.GetActiveScene().name != NonGameScene) { SceneManager.LoadScene(NonGameScene); }       
    }

    void SetLobbySceneAccordingToCurrentScene()
    {
        // An empty offline scene means no scene change when stopping inside the lobby.
        if (SceneManager.GetActiveScene().name != NonGameScene) { offlineScene = NonGameScene; }
        else { offlineScene = ""; }
    }

    public override void OnStartHost() 
    {
        base.OnStartHost(); 
    }

    //only on server,in both cases it cannot happen after connecting players
    //can be server/host
    public override void OnStartServer()
    {
        //Creating managers
        //Can't be created in the scene, cause players will receive "objectid 0 not exist"
        if (_managerinst == null)
        {
            GameObject manager_go =
            Instantiate(gameManagerPrefab);

            NetworkServer.Spawn(manager_go);
            _managerinst = manager_go.GetComponent<NetworkedGameManagerScript>();
        }

        offlineScene = NonGameScene;
        // The delay lets the chat manager exist before addresses are sent; if none is found
        // nothing is sent.
        Invoke("InvokeSendIps", 0.5f);
        base.OnStartServer();
    }
    void InvokeSendIps()
    {
        FindObjectOfType<ChatManagerScript>()?.SendInfoAboutAddresses();
    }

    public override void OnStopServer()
    {
        // Game state is reset before the base stops the server, while the manager instance may
        // still be reachable.
        NetworkedGameManagerScript._instance?.ResetGameVars();
        base.OnStopServer();
        SetLobbySceneAccordingToCurrentScene();
    }

    //Called only by host(server)
    public void DisconnectFromGame()
    {
        StopHost();
        StopAllCoroutines();
    }

    void InvokeChangeConnectLock()
    {
    }
    void AudioListenerAndServerLockAccordingToScene()
    {
        if (SceneManager.GetActiveScene().name != NonGameScene)
        {
            AudioListener.volume = 0;
            print("AUDIOLISTENERVOLUME = 0");
        }
    }

    //only for client 
    //When client stopped manually from backspace, server does not receive information about it
    public override void OnStopClient()
    {      
        // The menu is told before the base teardown, then the lobby scene is forced, since the
        // server may not report this disconnect.
        FindObjectOfType<MenuCanvasScript>()?.DisconnectionOccured();
        base.OnStopClient();
        print("CLEITN STOPPED!");
        //Kick manually, cause server won't receive information that theres disconnections occoured
        SceneManager.LoadScene(NonGameScene);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
    }
    void SwitchSceneAccordingToCurrentScene()
    {
        if (SceneManager.GetActiveScene().name != NonGameScene)
        {
            SceneManager.LoadScene(NonGameScene);
        }
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        print("Client ENTERED A LOBBY!");
        base.OnClientConnect(conn);
        FindObjectOfType<MenuCanvasScript>()?.SuccesfulConnectionToServer();
        FindObjectOfType<MenuCanvasScript>()?.Invoke("LMCortineStart", 1f);
    }

    public void OnPlayerChangedReady()
    {
        // One unready lobby player cancels the start; with no lobby players at all the game
        // starts.
        foreach (LobbyPlayerScript lp in FindObjectsOfType<LobbyPlayerScript>())
        {           
            if (lp.ReadyToBegin == false) { return; }
        }
        StartGame();
    }

    //called by one of players, when all ready
    public void StartGame()
    {
        NetworkedGameManagerScript._instance.CallRpcPlayersAreReady();
        //Game modificators implementation
        Invoke("GameModChange", 1f);
    }

    void GameModChange()
    {
        if (NetworkedGameManagerScript._instance.GameModificators)
        {
            // Range with ints excludes the upper bound, so values are 1 to 16; 0 is never drawn by
            // chance.
            NetworkedGameManagerScript._instance.Networkgamemod = (NetworkedGameManagerScript.GameModificator)UnityEngine.Random.Range(1, 17);
        }
        else { NetworkedGameManagerScript._instance.Networkgamemod = NetworkedGameManagerScript.GameModificator.Nothing; }
        NetworkedGameManagerScript._instance.OnGameSceneLoaded();
    }

    System.Collections.IEnumerator GameIsStarting()
    {
        //while lobby players exists, wait next frame(if time set to 0 two scene merged)
        //Beginning freezed scene until server tell to unfreeze
        yield return new WaitForSecondsRealtime(2);
        foreach (LobbyPlayerScript lp in FindObjectsOfType<LobbyPlayerScript>())
        {
        }

        ServerChangeScene(NonGameScene);
    }

    //on client failed to connect to server(for example ahead connection lost)
    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        base.OnClientError(conn, errorCode);
    }

    //Called only by server 
    public override void OnServerAddPlayer(NetworkConnection conn, AddPlayerMessage extraMessage)
    {
        base.OnServerAddPlayer(conn, extraMessage);
        // Settings apply only for players joining while the game scene is active.
        if(SceneManager.GetActiveScene().name == GameScene) { Invoke("ApplySettingsInvoke", 0.5f); }

        Invoke("PlayerConnectedInvoke", 1f);
        
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {       
        base.OnServerDisconnect(conn);
        // Assumes a chat manager exists; if none is found this throws.
        FindObjectOfType<ChatManagerScript>().WriteMessage("[Player has disconnected.]");
    }

    void PlayerConnectedInvoke()
    {
    }

    void ApplySettingsInvoke()
    {
        NetworkedGameManagerScript._instance.ApplySettings();
    }

    //Server only
    public void PlayersReadyClear()
    {
        foreach(LobbyPlayerScript lp in FindObjectsOfType<LobbyPlayerScript>())
        {
            // Writing the Network-prefixed setter marks the SyncVar dirty so clients see the
            // reset.
            lp.NetworkReadyToBegin = false;
        }
    }
}
