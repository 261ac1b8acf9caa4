/*
 * Holds the round's settings and progress and drives a round from start to end. The server sends
 * settings to clients with ApplySettings, then starts generation with OnGameSceneLoaded; every
 * peer expands that seed into the same table of numbers before calling RandomRoomGenerationScript.
 * When generation completes, the server counts documents and swaps each lobby player for a game
 * player. Collected documents or a defused charge open the exits once, and Update sends everyone
 * to the win screen when no living human is left. A scene load after the round has started resets
 * the progress fields.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;

/// <summary>
/// The round's state and rules: settings, the shared generation seed, documents, escapes and the
/// end of the round. Spawned once by the network manager and kept across scene loads.
/// </summary>
public class NetworkedGameManagerScript : NetworkBehaviour
{
    /// <summary>
    /// Set in Awake. The object survives scene loads, so the same instance serves both the lobby
    /// and the game.
    /// </summary>
    public static NetworkedGameManagerScript _instance;

    public enum GameMode { DocumentFetch, DocumentFetchPlus, DemoSquad, Hardcore }
    public enum GameModificator { Nothing, NoStun, LightsOut, LightenUp }

    public GameMode currentGameMode = GameMode.DocumentFetch;
    public bool GameModificators = true;
    public int MapSize = 30;
    public int DocsAmount = 10;
    public bool SelfRevivals = true;
    public bool PlayerInfection = false;
    public bool RandomSpawns = false;
    public bool RandomItems = false;
    public bool RandomClass = false;
    public bool RandomChar = false;
    public bool[] ClassInfo = { true, true, true, true };
    public bool[] PerkInfo = { true, true, true, true, true, true };
    public GameObject[] registeredItems;

    [SyncVar]
    public GameModificator gamemod;
    public bool GameHasStarted;
    public int RandomGenerationSeed;
    /// <summary>
    /// Filled from the round's seed in RpcStartGeneration: 511 entries, each from 0 to 999.
    /// </summary>
    public int[] RandomGenNumbers = new int[511];
    public int DocumentsAmount;
    public int DocumentsCollected;
    /// <summary>
    /// Makes sure the escape RPC is sent only once, whether documents or a defused charge triggered
    /// it.
    /// </summary>
    bool escapeSequenceRpcSent;
    bool playersSpawned;
    bool roundEnded;

    public PlayerScript localGamePlayer;
    public LobbyPlayerScript localLobbyPlayer;

    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnLevelLoaded;
    }

    void OnDestroy()
    {
        // sceneLoaded is a static event, so the handler is removed here; otherwise it would stay
        // registered after this object is gone.
        SceneManager.sceneLoaded -= OnLevelLoaded;
    }

    //A scene loaded after a round (win screen, restart) brings the manager back to the lobby state
    void OnLevelLoaded(Scene scene, LoadSceneMode mode)
    {
        if (GameHasStarted) { ResetGameVars(); }
    }

    public void ResetGameVars()
    {
        GameHasStarted = false;
        DocumentsAmount = 0;
        DocumentsCollected = 0;
        escapeSequenceRpcSent = false;
        playersSpawned = false;
        roundEnded = false;
        localGamePlayer = null;
        // The generation counter is static, so without this reset the next round would continue
        // from the last round's value.
        RandomRoomGenerationScript.currentGenNumber = 0;
        Networkgamemod = GameModificator.Nothing;
    }

    public void ApplySettings()
    {
        // Only singleplayer copies its values from SettingsManagerScript; otherwise the fields
        // already set on this object are sent.
        if (SettingsManagerScript.Singleplayer)
        {
            SelfRevivals = SettingsManagerScript.SP_revivals;
            RandomItems = SettingsManagerScript.SP_randItems;
            RandomSpawns = SettingsManagerScript.SP_randSpawns;
            GameModificators = SettingsManagerScript.SP_gamemods;
            MapSize = SettingsManagerScript.SP_mapSize;
            DocsAmount = SettingsManagerScript.SP_docsAmount;
            currentGameMode = (GameMode)SettingsManagerScript.SP_gamemode;
        }
        //Sent again so a player who joined late has the same settings
        RpcApplySettings((int)currentGameMode, MapSize, DocsAmount, SelfRevivals, PlayerInfection, RandomSpawns, RandomItems);
    }

    [ClientRpc]
    void RpcApplySettings(int mode, int mapSize, int docsAmount, bool revivals, bool infection, bool randSpawns, bool randItems)
    {
        currentGameMode = (GameMode)mode;
        MapSize = mapSize;
        DocsAmount = docsAmount;
        SelfRevivals = revivals;
        PlayerInfection = infection;
        RandomSpawns = randSpawns;
        RandomItems = randItems;
    }

    //Server: the seed and its number table go to every peer, which then builds the same map
    public void OnGameSceneLoaded()
    {
        GameHasStarted = true;
        // Random.Range with int bounds excludes the upper bound, so the seed ranges from 0 to
        // int.MaxValue - 1.
        RpcStartGeneration(Random.Range(0, int.MaxValue));
    }

    [ClientRpc]
    void RpcStartGeneration(int seed)
    {
        GameHasStarted = true;
        RandomGenerationSeed = seed;
        // System.Random gives the same sequence for the same seed, so every peer fills the same
        // numbers, each from 0 to 999.
        System.Random rng = new System.Random(seed);
        for (int i = 0; i < RandomGenNumbers.Length; i++) { RandomGenNumbers[i] = rng.Next(0, 1000); }
        RandomRoomGenerationScript.currentGenNumber = 0;
        RandomRoomGenerationScript.inst.StartRandomGeneration();
    }

    [ClientRpc]
    void RpcPlayersAreReady()
    {
        FindObjectOfType<GameRoundManager>()?.DisableLobbyCamera();
    }

    //Server: documents are counted, then every lobby player's connection gets its game player
    public void MapGenerationCompleted()
    {
        SetDocumentsAmount();
        foreach (LobbyPlayerScript lp in FindObjectsOfType<LobbyPlayerScript>())
        {
            // A lobby player with no client connection gets no game player.
            if (lp.connectionToClient == null) { continue; }
            GameObject gamePlayer = Instantiate(LobbyNetworkManagerScript._instance.mainPlayerPrefab);
            // The new object takes the lobby player's place as the connection's player.
            // PlayerReady is then told whether the mode is Hardcore.
            NetworkServer.ReplacePlayerForConnection(lp.connectionToClient, gamePlayer);
            gamePlayer.GetComponent<GamePlayerScript>().PlayerReady(currentGameMode == GameMode.Hardcore);
        }
        // Update only checks for the end of the round after this point, so the empty map before
        // spawning does not end the round at once.
        playersSpawned = true;
    }

    void SetDocumentsAmount()
    {
        // Counts the document pickups present when generation finishes. If there are none, the
        // first AddDocument already reaches the target.
        DocumentsAmount = FindObjectsOfType<InteractScriptNet>().Count(doc => doc.task == InteractScriptNet.InteractTask.DocumentPickup);
    }

    public void AddDocument()
    {
        DocumentsCollected++;
        RpcSendHQMessage("hqmessages/foldersfound", DocumentsCollected);
        // For example, with 10 documents the 10th pickup sends the escape RPC; an 11th only sends
        // another HQ message.
        if (DocumentsCollected >= DocumentsAmount && !escapeSequenceRpcSent)
        {
            escapeSequenceRpcSent = true;
            CallRpcEscapeSequence();
        }
    }

    public void DS_DefuseCharge()
    {
        if (escapeSequenceRpcSent) { return; }
        escapeSequenceRpcSent = true;
        CallRpcEscapeSequence();
    }

    [ClientRpc]
    void RpcEscapeSequence()
    {
        GameCanvasScript._instance.AddMessageFromHeadquaters("hqmessages/donezo", -1);
        foreach (EndDoorScript exit in FindObjectsOfType<EndDoorScript>())
        {
            // Marks each exit found on this peer as opened; EndDoorScript checks this when
            // something enters its trigger.
            EndDoorScript.endDoorDict[exit.GetInstanceID()] = true;
        }
    }

    [ClientRpc]
    void RpcSendHQMessage(string path, int id)
    {
        GameCanvasScript._instance?.AddMessageFromHeadquaters(path, id);
    }

    //The escaped player leaves the map
    public void PlayerHasEscaped(GameObject player)
    {
        NetworkServer.Destroy(player);
    }

    public void HurtPlayer(float health, uint player)
    {
        // An unknown net id is ignored, as is an object that is neither a player nor a bot.
        if (!NetworkIdentity.spawned.ContainsKey(player)) { return; }
        GameObject target = NetworkIdentity.spawned[player].gameObject;
        PlayerScript ps = target.GetComponent<PlayerScript>();
        if (ps != null)
        {
            // health is the damage: a player at 100 hit by 30 drops to 70. A negative amount
            // raises health, which RevivePlayer relies on.
            ps.NetworkPlayerHealth = ps.PlayerHealth - health;
            return;
        }
        BotScript bot = target.GetComponent<BotScript>();
        if (bot != null) { bot.NetworkBotHealth = bot.BotHealth - health; }
    }

    //Server: once the players are in the map, the round ends when no living human is left in it
    void Update()
    {
        // Runs on the server only, after the players have spawned and until the round has ended.
        if (!isServer || !playersSpawned || roundEnded) { return; }
        // The round also ends when no human object is left at all, for example after every human
        // has escaped and been destroyed.
        if (FindObjectsOfType<PlayerHumanScript>().Any(p => !p.DeathBooleanOnce)) { return; }
        // Set first so the scene change is requested only once.
        roundEnded = true;
        LobbyNetworkManagerScript._instance.ServerChangeScene("WinScreen");
    }

    private void MirrorProcessed()
    {
    }

    public GameModificator Networkgamemod
    {
        get
        {
            return gamemod;
        }
        set
        {
            // gamemod is this class's only SyncVar, so it uses bit 1.
            SetSyncVar(value, ref gamemod, 1uL);
        }
    }

    protected static void InvokeRpcRpcPlayersAreReady(NetworkBehaviour obj, NetworkReader reader)
    {
        // Runs when the message arrives. The RPC body only runs where a client is active;
        // otherwise an error is logged.
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcPlayersAreReady called on server.");
        }
        else
        {
            ((NetworkedGameManagerScript)obj).RpcPlayersAreReady();
        }
    }

    protected static void InvokeRpcRpcEscapeSequence(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcEscapeSequence called on server.");
        }
        else
        {
            ((NetworkedGameManagerScript)obj).RpcEscapeSequence();
        }
    }

    public void CallRpcPlayersAreReady()
    {
        NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
        // The RPC has no arguments, so the pooled writer is sent empty on channel 0.
        SendRPCInternal(typeof(NetworkedGameManagerScript), "RpcPlayersAreReady", networkWriter, 0);
    }

    public void CallRpcEscapeSequence()
    {
        NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
        SendRPCInternal(typeof(NetworkedGameManagerScript), "RpcEscapeSequence", networkWriter, 0);
    }

    static NetworkedGameManagerScript()
    {
        // The static constructor registers both RPC names with their invoke delegates, so incoming
        // messages with those names reach these methods.
        NetworkBehaviour.RegisterRpcDelegate(typeof(NetworkedGameManagerScript), "RpcPlayersAreReady", InvokeRpcRpcPlayersAreReady);
        NetworkBehaviour.RegisterRpcDelegate(typeof(NetworkedGameManagerScript), "RpcEscapeSequence", InvokeRpcRpcEscapeSequence);
    }
}
