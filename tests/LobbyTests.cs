using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LobbyTests
{
    [Fact]
    public void HostGoesToGameWithOneManagerAndALobbyPlayer()
    {
        World.Host();
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Single(Object.FindObjectsOfType<NetworkedGameManagerScript>());
        Assert.Single(Object.FindObjectsOfType<LobbyNetworkManagerScript>());
        Assert.True(NetworkServer.connections[0].isReady);
        World.Step(30);
        Assert.Contains("Chat: [Server address: 127.0.0.1:", GUI.ScreenText);
    }
}
