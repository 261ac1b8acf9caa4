/*
 * Drives the game inside the test process. Fresh resets the engine loop, the networking and the
 * static settings, then loads scene 0. Host adds a StartHost on a new port, and Play readies the
 * lobby player until a human is in a generated map. State is static, so the assembly turns off
 * parallel tests, and each test starts by calling one of these methods.
 */
using System;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh player in this process with the start's scenes, stepped 0.02 s a frame.</summary>
static class World
{
    /// <summary>
    /// Each Host uses the next number, so the first host listens on 17701.
    /// </summary>
    static int port = 17700;

    public static void Fresh()
    {
        NetworkManager.Shutdown();
        EngineLoop.Reset();
        Scenes.Register();
        Debug.echo = false;
        // Persistent data goes to a temporary folder named after the process id.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        PauseScript._isPaused = true;
        SettingsManagerScript.selectedPlayerClass = PlayerHumanScript.PlayerClass.Recon;
        SettingsManagerScript.selectedPlayerModel = PlayerHumanScript.PlayerModel.Cat;
        SettingsManagerScript.Sunglasses = SettingsManagerScript.FirstAidsForMedic = SettingsManagerScript.CheatMode = false;
        EndDoorScript.endDoorDict.Clear();
        RandomRoomGenerationScript.inst = null;
        SceneManager.LoadScene(0);
        Step();
    }

    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++) EngineLoop.Step(0.02f);
    }

    public static void Until(Func<bool> done, int maxFrames = 3000)
    {
        // The condition is checked once more after the loop, so a condition reached on the last
        // allowed frame still passes.
        for (int i = 0; i < maxFrames && !done(); i++) Step();
        Assert.True(done(), "condition not reached in " + maxFrames + " frames");
    }

    public static T First<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>A serialized field of a component, private ones too.</summary>
    public static T Field<T>(object target, string name)
    {
        // Searches up the chain of base types with DeclaredOnly, so private fields declared on a
        // base class are also found.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(name);
    }

    public static NetworkedGameManagerScript Manager => NetworkedGameManagerScript._instance;

    /// <summary>A player that hosts: Menu, StartHost, Game with its lobby player.</summary>
    public static LobbyPlayerScript Host()
    {
        Fresh();
        ((TelepathyTransport)Transport.activeTransport).port = ++port;
        LobbyNetworkManagerScript._instance.StartHost();
        // Waits until a lobby player exists and is the local one, then steps one more frame before
        // returning it.
        Until(() => First<LobbyPlayerScript>() != null && First<LobbyPlayerScript>().isLocalPlayer);
        Step();
        return First<LobbyPlayerScript>();
    }

    /// <summary>Hosts, readies the lobby player and waits for the local human in the generated map.</summary>
    public static PlayerHumanScript Play(Action<NetworkedGameManagerScript> settings = null)
    {
        LobbyPlayerScript lobby = Host();
        // The map size and modificators are set before the settings callback runs, so a test can
        // override them.
        Manager.MapSize = 9;
        Manager.GameModificators = false;
        settings?.Invoke(Manager);
        lobby.CmdChangeReadyState(true);
        Until(() => Manager.localGamePlayer is PlayerHumanScript);
        // Steps 40 more frames after the human appears before handing it back.
        Step(40);
        return (PlayerHumanScript)Manager.localGamePlayer;
    }
}
