/*
 * Tests hosting, joining, leaving and starting rounds. World.Host or World.Fresh sets up the
 * scene. A raw TcpClient or TcpListener plays the remote end of the Telepathy transport with
 * newline-separated text commands. Frames are then advanced until the scene, the connection table,
 * the lobby players or the round flags reach the expected state.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LobbyTests
{
    [Fact]
    public void HostGoesToGameWithOneManagerAndEveryConnectionGetsALobbyPlayer()
    {
        World.Host();
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Single(Object.FindObjectsOfType<NetworkedGameManagerScript>());
        World.Step(30);
        // After 30 frames, the chat shows the server's loopback address.
        Assert.Contains("Chat: [Server address: 127.0.0.1:", GUI.ScreenText);

        // A remote client: told the scene, it readies and asks for a player, then leaves.
        var client = new TcpClient("127.0.0.1", ((TelepathyTransport)Transport.activeTransport).port);
        var reader = new StreamReader(client.GetStream());
        var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
        World.Until(() => client.Available > 0);
        Assert.Equal("scene Game", reader.ReadLine());
        writer.WriteLine("ready");
        writer.WriteLine("addplayer");
        // Two lobby players are expected: the host's own and the one made for the remote client's
        // addplayer.
        World.Until(() => Object.FindObjectsOfType<LobbyPlayerScript>().Length == 2);
        Assert.True(NetworkServer.connections.Values.All(c => c.isReady && c.identity != null));
        client.Close();
        // Closing the socket should leave only the host's connection; one more frame lets the chat
        // show the disconnect.
        World.Until(() => NetworkServer.connections.Count == 1);
        World.Step();
        Assert.Contains("Chat: [Player has disconnected.]", GUI.ScreenText);
        Assert.Single(Object.FindObjectsOfType<LobbyPlayerScript>());
    }

    [Fact]
    public void StoppingResetsTheRoundAndReturnsToTheMenuWhereTheKeptManagerStaysUnique()
    {
        World.Host();
        LobbyNetworkManagerScript manager = LobbyNetworkManagerScript._instance;
        World.Manager.GameHasStarted = true;
        NetworkedGameManagerScript round = World.Manager;
        // DisconnectFromServer clears GameHasStarted before any frame runs; three frames later the
        // Menu scene is active and the server has stopped.
        Object.FindObjectOfType<PauseScript>().DisconnectFromServer();
        Assert.False(round.GameHasStarted);
        World.Step(3);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.False(NetworkServer.active);
        // The manager must be the same instance as before and remain the only one.
        Assert.Same(manager, LobbyNetworkManagerScript._instance);
        Assert.Single(Object.FindObjectsOfType<LobbyNetworkManagerScript>());
    }

    [Fact]
    public void AClientWhoseServerGoesAwayIsToldAndReturnsToTheMenu()
    {
        World.Fresh();
        // Port 0 lets the system pick a free port; the client transport is pointed at it, so the
        // listener plays the server by hand.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        ((TelepathyTransport)Transport.activeTransport).port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        LobbyNetworkManagerScript._instance.StartClient();
        TcpClient server = listener.AcceptTcpClient();
        World.Until(() => GUI.ScreenText.Contains("Connected to the server."));
        new StreamWriter(server.GetStream()) { AutoFlush = true }.WriteLine("scene Game");
        World.Until(() => SceneManager.GetActiveScene().name == "Game");
        // Closing the socket and the listener stands in for the server going away; the client must
        // fall back to Menu and stop.
        server.Close();
        listener.Stop();
        World.Until(() => SceneManager.GetActiveScene().name == "Menu" && !NetworkClient.active);
    }

    [Fact]
    public void EveryLobbyPlayerReadyStartsTheGameAndOneUnreadyBlocksIt()
    {
        LobbyPlayerScript first = World.Host();
        // The second lobby player is only instantiated, yet it blocks the start while unready;
        // with modificators off, gamemod stays Nothing.
        var second = Object.Instantiate(LobbyNetworkManagerScript._instance.playerPrefab).GetComponent<LobbyPlayerScript>();
        World.Manager.GameModificators = false;
        first.CmdChangeReadyState(true);
        // With one player unready, 100 frames pass without a start; once both are ready, 60 frames
        // are enough.
        World.Step(100);
        Assert.False(World.Manager.GameHasStarted);
        second.CmdChangeReadyState(true);
        World.Step(60);
        Assert.True(World.Manager.GameHasStarted);
        Assert.Equal(NetworkedGameManagerScript.GameModificator.Nothing, World.Manager.gamemod);
        var round = World.First<GameRoundManager>();
        Assert.All(World.Field<GameObject[]>(round, "lobbycameras"), c => Assert.False(c.activeSelf));
        Assert.True(World.Field<GameObject>(round, "thirdFloor").activeSelf);

        LobbyNetworkManagerScript._instance.PlayersReadyClear();
        Assert.False(first.ReadyToBegin || second.ReadyToBegin);
    }

    [Fact]
    public void HardcoreHidesTheThirdFloorAndModificatorsAreDrawnFromOneToSixteen()
    {
        LobbyPlayerScript lobby = World.Host();
        World.Manager.currentGameMode = NetworkedGameManagerScript.GameMode.Hardcore;
        World.Manager.GameModificators = true;
        lobby.CmdChangeReadyState(true);
        World.Step(60);
        var round = World.First<GameRoundManager>();
        Assert.All(World.Field<GameObject[]>(round, "lobbycameras"), c => Assert.False(c.activeSelf));
        // In Hardcore the third floor stays hidden, and the drawn modificator, read as an int,
        // must lie between 1 and 16 inclusive.
        Assert.False(World.Field<GameObject>(round, "thirdFloor").activeSelf);
        Assert.InRange((int)World.Manager.gamemod, 1, 16);
    }
}
