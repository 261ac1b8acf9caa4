/*
 * Holds a lobby player's synced ready and escaped flags. The owning client asks the server to
 * change its ready state through a command, and the server then tells the lobby network manager.
 */
using UnityEngine;
using Mirror;

/// <summary>
/// A connection's player while in the lobby: its ready state and whether it escaped the round.
/// </summary>
public class LobbyPlayerScript : NetworkBehaviour
{
    [SyncVar]
    public bool ReadyToBegin;
    [SyncVar]
    public bool Escaped;

    void Start()
    {
        // Only the owning client's copy is registered as the local lobby player.
        if (isLocalPlayer)
        {
            NetworkedGameManagerScript._instance.localLobbyPlayer = this;
        }
    }

    [Command]
    public void CmdChangeReadyState(bool readyState)
    {
        // The flag is set before the manager is told, so the manager's check already sees the new
        // state.
        NetworkReadyToBegin = readyState;
        LobbyNetworkManagerScript._instance.OnPlayerChangedReady();
    }

    private void MirrorProcessed()
    {
    }

    public bool NetworkReadyToBegin
    {
        get
        {
            return ReadyToBegin;
        }
        set
        {
            SetSyncVar(value, ref ReadyToBegin, 1uL);
        }
    }

    public bool NetworkEscaped
    {
        get
        {
            return Escaped;
        }
        set
        {
            // Escaped uses dirty bit 2, after ReadyToBegin's bit 1.
            SetSyncVar(value, ref Escaped, 2uL);
        }
    }
}
