/*
 * Tests the mod end to end by starting the game player and the master server as separate dotnet
 * processes through Proc, sending console lines and waiting for lines in their logs. ModTests only
 * talks to those processes. ModRuleTests loads the AutoRestartMatch plugin into this process and
 * steps it inside World, and one of its tests serves a fixed server list from an in-test
 * HttpListener. Every game port and master URL comes from Proc.FreePort, and each started process
 * is disposed when its using scope ends, which kills it.
 */
using System.Net.Sockets;
using Xunit;

public class ModTests
{
    [Fact]
    public void AutoHostStartsABatchModeServerOnTheGivenPortAndStaysIdleOtherwise()
    {
        int port = Proc.FreePort();
        // No master process is started on this port in this test, so the server runs against a
        // master URL that nothing here serves.
        string master = "http://127.0.0.1:" + Proc.FreePort();
        using (Proc server = Proc.Player("-batchmode", "-port", port.ToString(), "-MasterUrl", master, "-PublicIP", "127.0.0.1"))
        {
            // Waiting for the transport line that carries the chosen port ensures the listener is
            // up before the TcpClient below connects to it.
            server.WaitFor("Active transport: Mirror.TelepathyTransport, Port=" + port);
            server.WaitFor("Server start requested.");
            // The TcpClient constructor connects synchronously and throws if the connection is
            // refused, so reaching the assert already means the port accepted a connection.
            using (var client = new TcpClient("127.0.0.1", port)) Assert.True(client.Connected);
        }
        // A port argument that is not a number is expected to leave the transport on port 7777.
        using (Proc server = Proc.Player("-batchmode", "-port", "seventy", "-MasterUrl", master, "-PublicIP", "127.0.0.1"))
            server.WaitFor("Active transport: Mirror.TelepathyTransport, Port=7777");
        // Without -batchmode the player must reach the main menu and log that AutoHost is idle,
        // without ever requesting a server start.
        using (Proc player = Proc.Player("-MasterUrl", master))
        {
            player.WaitFor("Not in batchmode; AutoHost is idle.");
            player.WaitFor("MAIN MENU");
            Assert.DoesNotContain("Server start requested.", player.Log);
        }
    }

    [Fact]
    public void MasterLinkRegistersTheServerAndThePlayerJoinsItFromTheBrowser()
    {
        // There are two masters: the shared one that the batch server and the browsing player use,
        // and a separate one that only the early host registers with, so its registrations stay
        // out of the shared list.
        int masterPort = Proc.FreePort(), port = Proc.FreePort(), hostMasterPort = Proc.FreePort();
        string master = "http://127.0.0.1:" + masterPort;
        using Proc masterServer = Proc.Master(masterPort);
        // Other processes register only after the master logs that it is listening.
        masterServer.WaitFor("listening");
        using Proc hostMaster = Proc.Master(hostMasterPort);
        using Proc host = Proc.Player("-MasterUrl", "http://127.0.0.1:" + hostMasterPort, "-PublicIP", "127.0.0.1");
        host.WaitFor("MAIN MENU");
        // The host passes no -port, so its registration is expected as the -PublicIP value with
        // port 7777.
        host.Send("call LobbyNetworkManagerScript.StartHost");
        host.WaitFor("Master register ok: 127.0.0.1:7777");
        host.Send("call LobbyNetworkManagerScript.DisconnectFromGame");
        // This measures the time since the host disconnected; the sleep further down uses it to
        // wait a fixed span from that moment.
        var hostStopped = System.Diagnostics.Stopwatch.StartNew();
        using Proc server = Proc.Player("-batchmode", "-port", port.ToString(), "-MasterUrl", master, "-PublicIP", "127.0.0.1", "-ServerName", "Night Shift");
        server.WaitFor("Master register ok: 127.0.0.1:" + port);
        using Proc player = Proc.Player("-MasterUrl", master);
        player.WaitFor("MAIN MENU");
        // Sending F5 must show the batch server as a row made of name, address, players/max and
        // [Join], each field separated by two spaces.
        player.Send("F5");
        player.WaitFor("Night Shift  127.0.0.1:" + port + "  0/8  [Join]");
        // The browser is closed, reopened and refreshed, so a second "[Join]" in the log shows
        // that the list was fetched again.
        player.Send("click Close");
        player.Send("F5");
        player.Send("click Refresh");
        player.WaitFor("[Join]", times: 2);
        player.Send("click Join");
        server.WaitFor("Player joined: connId=1");
        player.WaitFor("Connected to the server.");
        // Three scene changes in a row must keep the joined player connected, and the server must
        // register again: a second "Master register ok" for its port is awaited for up to 30 s.
        server.Send("call LobbyNetworkManagerScript.ServerChangeScene Game", "call LobbyNetworkManagerScript.ServerChangeScene Game", "call LobbyNetworkManagerScript.ServerChangeScene Game");
        server.WaitFor("Master register ok: 127.0.0.1:" + port, 30, 2);
        Assert.DoesNotContain("Player left", server.Log);
        // When its only player quits, the batch server must log the leave and exit on its own
        // within 10 s.
        player.Send("quit");
        server.WaitFor("Player left: connId=1");
        Assert.True(server.Exits(10));

        // This sleeps until 23 s have passed since the host disconnected. For example, if 15000 ms
        // have passed it sleeps 8000 ms, and if more than 23000 ms have passed it sleeps 0. After
        // that the host must still have exactly one registration line.
        System.Threading.Thread.Sleep(System.Math.Max(0, 23000 - (int)hostStopped.ElapsedMilliseconds));
        Assert.Single(host.Log.Split('\n'), l => l.Contains("Master register ok"));
        // Hosting again must produce a second registration.
        host.Send("call LobbyNetworkManagerScript.StartHost");
        host.WaitFor("Master register ok: 127.0.0.1:7777", times: 2);
    }

    /// <summary>
    /// Starts a player whose master URL points at an unserved port, hosts, waits for the local
    /// connection 0 and readies it until the Recon class line appears. The caller owns the returned
    /// process and must dispose it.
    /// </summary>
    static Proc Host()
    {
        Proc host = Proc.Player("-MasterUrl", "http://127.0.0.1:" + Proc.FreePort(), "-PublicIP", "127.0.0.1");
        host.WaitFor("MAIN MENU");
        host.Send("call LobbyNetworkManagerScript.StartHost");
        host.WaitFor("Player joined: connId=0");
        host.Send("call LobbyPlayerScript.CmdChangeReadyState true");
        host.WaitFor("Class: Recon");
        return host;
    }

    [Fact]
    public void AutoRestartMatchRestartsARoundEndedInTheWinScreenAndANewRoundStarts()
    {
        using Proc host = Host();
        // Two void kills end the round on the win screen, and the logged 15 s timer is awaited
        // with a 25 s limit.
        host.Send("call PlayerScript.DevVoidKillPlayer", "call PlayerScript.DevVoidKillPlayer");
        host.WaitFor("Win screen detected; starting 15s restart timer.");
        host.WaitFor("Win timer elapsed; restarting match to 'Game'.", 25);
        host.WaitFor("Restart step 1: ServerChangeScene('Menu')", 10);
        host.WaitFor("Restart step 2: ServerChangeScene('Game')", 10);
        host.WaitFor("Restart completed.", 10);
        host.Send("call LobbyPlayerScript.CmdChangeReadyState true");
        // WaitFor counts matches over the whole log, so generation lines from rounds before the
        // restart count toward the six.
        host.WaitFor("end random generation coroutine", times: 6);
    }

    [Fact]
    public void GameplayFixesGuardsDoorsEscapesAndBots()
    {
        int port = Proc.FreePort();
        string master = "http://127.0.0.1:" + Proc.FreePort();
        using (Proc server = Proc.Player("-batchmode", "-port", port.ToString(), "-MasterUrl", master, "-PublicIP", "127.0.0.1"))
        {
            server.WaitFor("Server start requested.");
            server.Send("call BotScript.get_netId");
            // The bot's netId is the last space-separated word of the returned line.
            string bot = server.WaitFor("BotScript.get_netId returned").Split(' ')[^1];
            // The bot is hit for 130, its health is read, then it is hit for 10 more. Its health
            // must read 0, and the second hit must not lower the bot count again; the 1.5 s pause
            // gives a second death line time to appear before the check for "-1 left".
            server.Send("call NetworkedGameManagerScript.HurtPlayer 130 " + bot, "call BotScript.get_NetworkBotHealth", "call NetworkedGameManagerScript.HurtPlayer 10 " + bot);
            server.WaitFor("Bot died, 0 left.");
            Assert.EndsWith(" returned 0", server.WaitFor("BotScript.get_NetworkBotHealth returned"));
            System.Threading.Thread.Sleep(1500);
            Assert.DoesNotContain("-1 left", server.Log);
            server.Send("call BotScript.get_netId");
            server.WaitFor("no active BotScript");

            using Proc player = Proc.Player("-MasterUrl", master);
            player.WaitFor("MAIN MENU");
            // Before connecting, the client's transport port is set to the batch server's port.
            player.Send("set TelepathyTransport.port " + port, "call LobbyNetworkManagerScript.StartClient");
            server.WaitFor("Player joined: connId=1");
            server.Send("call LobbyPlayerScript.CmdChangeReadyState true");
            server.WaitFor("end random generation coroutine", times: 3);
            server.Send("call NavMeshObstacle.get_enabled", "call DoorScript.InteractWithDoor", "call NavMeshObstacle.get_enabled");
            // The two readings around one door interaction must differ, so the interaction toggled
            // the door's NavMeshObstacle on the server.
            Assert.NotEqual(server.WaitFor("NavMeshObstacle.get_enabled returned"), server.WaitFor("NavMeshObstacle.get_enabled returned", times: 2));
        }
        using Proc host = Host();
        host.WaitFor("GameplayFixes patched.");
        host.Send("call NavMeshObstacle.get_enabled", "call DoorScript.InteractWithDoor", "call NavMeshObstacle.get_enabled");
        string first = host.WaitFor("NavMeshObstacle.get_enabled returned"), second = host.WaitFor("NavMeshObstacle.get_enabled returned", times: 2);
        Assert.NotEqual(first, second);
        // If the toggle left the obstacle off, one more interaction turns it back on, so the next
        // check shows that setting the door's health to 0 is what turns it off.
        if (second.EndsWith("False")) host.Send("call DoorScript.InteractWithDoor");
        host.Send("call DoorScript.set_NetworkDoorHealth 0", "call NavMeshObstacle.get_enabled");
        Assert.EndsWith("False", host.WaitFor("NavMeshObstacle.get_enabled returned", times: 3));

        host.WaitFor("Folders Remaining: 10/10");
        // Seven interactions take the folder count from 10/10 remaining down to 3/10.
        for (int i = 0; i < 7; i++) host.Send("call InteractScriptNet.StartInteraction");
        host.WaitFor("Folders Remaining: 3/10");
        // An escape attempt before the exit opens must get the "not enough folders" reply.
        host.Send("call PlayerHumanScript.PlayerEscaped");
        host.WaitFor("HQ: Not enough folders yet.");
        // One more interaction is expected to open the exit, after which teleporting to the ending
        // point reaches the win screen.
        host.Send("call InteractScriptNet.StartInteraction");
        host.WaitFor("Exit Open");
        host.WaitFor("HQ: That is everything we need.");
        host.Send("call PlayerHumanScript.UselessVoidToTeleportToEndingPoint");
        host.WaitFor("Win screen detected");
    }
}

/// <summary>
/// Runs the AutoRestartMatch plugin inside this process against a World host, calling into it by
/// reflection where it has no public members.
/// </summary>
public class ModRuleTests
{
    [Fact]
    public void AfterARestartAConnectionWithoutAPlayerIsReadiedAndGivenOne()
    {
        World.Host();
        var restart = AutoRestartMatch(out System.Type plugin);
        Mirror.NetworkConnection conn = Mirror.NetworkServer.connections[0];
        // Destroying the connection's player object and clearing its ready flag sets up a
        // connection that has no player after a restart.
        Mirror.NetworkServer.Destroy(conn.identity.gameObject);
        conn.isReady = false;
        World.Step();
        // The private PostRestartSyncRoutine is found by reflection and started as a coroutine on
        // the plugin. After 60 frames the connection must be ready again and own a local lobby
        // player.
        restart.StartCoroutine((System.Collections.IEnumerator)plugin.GetMethod("PostRestartSyncRoutine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(restart, null));
        World.Step(60);
        Assert.True(conn.isReady);
        Assert.NotNull(conn.identity);
        Assert.True(conn.identity.GetComponent<LobbyPlayerScript>().isLocalPlayer);
    }

    static UnityEngine.MonoBehaviour AutoRestartMatch(out System.Type plugin)
    {
        // The plugin is loaded from BepInEx/plugins under the test output directory, and its type
        // is handed back to the caller through the out parameter.
        plugin = System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(System.AppContext.BaseDirectory, "BepInEx", "plugins", "AutoRestartMatch.dll")).GetType("AutoRestartMatch");
        return (UnityEngine.MonoBehaviour)new UnityEngine.GameObject("Plugin").AddComponent(plugin);
    }

    [Fact]
    public void AutoRestartMatchQuitsOnlyWhenEveryoneHasLeftAlsoAfterARestartWithSceneAssetPaths()
    {
        World.Host();
        Mirror.NetworkManager manager = Mirror.NetworkManager.singleton;
        // The offline and online scenes are given as asset paths, so the plugin must still restart
        // into the scene named Game.
        manager.offlineScene = "Assets/Scenes/Menu.unity";
        manager.onlineScene = "Assets/Scenes/Game.unity";
        AutoRestartMatch(out _);
        Mirror.NetworkConnection conn = Mirror.NetworkServer.connections[0];
        World.Step(30);
        // An unready connection that is still present must not make the plugin request a quit.
        conn.isReady = false;
        World.Step(30);
        Assert.False(UnityEngine.EngineLoop.QuitRequested);
        conn.isReady = true;
        manager.ServerChangeScene("WinScreen");
        // At 0.02 s a frame, 1300 frames are 26 s, which leaves room for the restart timer to run
        // out and the match to come back to Game.
        World.Step(1300);
        Assert.Equal("Game", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // Removing the last connection must make the plugin request a quit within 30 frames.
        Mirror.NetworkServer.connections.Remove(0);
        World.Step(30);
        Assert.True(UnityEngine.EngineLoop.QuitRequested);
    }

    [Fact]
    public void TheBrowserSkipsListLinesWithTooFewFieldsOrNoPort()
    {
        int port = Proc.FreePort();
        var master = new System.Net.HttpListener();
        master.Prefixes.Add("http://127.0.0.1:" + port + "/");
        master.Start();
        // BeginGetContext is called once, so this listener answers a single request with the fixed
        // list below.
        master.BeginGetContext(r =>
        {
            var context = master.EndGetContext(r);
            // The list has four lines: one complete, one with three fields, one without a colon
            // and one with a port and a player count that are not numbers.
            byte[] body = System.Text.Encoding.UTF8.GetBytes("127.0.0.1:7001|Good|2|8\n127.0.0.1:7002|Short|2\nnoport|Bad|1|8\n127.0.0.1:x|Odd|y|8\n");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }, null);
        using Proc player = Proc.Player("-MasterUrl", "http://127.0.0.1:" + port);
        player.WaitFor("MAIN MENU");
        player.Send("F5");
        // Two entries are expected. The three-field line and the line with no port are dropped,
        // and the line with non-numeric values is shown with port 0 and 0 players.
        player.WaitFor("2 server(s)");
        player.WaitFor("Good  127.0.0.1:7001  2/8  [Join]");
        player.WaitFor("Odd  127.0.0.1:0  0/8  [Join]");
        Assert.DoesNotContain("Short", player.Log);
        master.Stop();
    }
}
