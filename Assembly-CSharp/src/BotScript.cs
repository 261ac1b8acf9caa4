/*
 * Keeps a bot's health in sync across peers. The server lowers it by writing NetworkBotHealth, as
 * NetworkedGameManagerScript.HurtPlayer does, and clients receive it through the hook.
 */
using UnityEngine;
using Mirror;

/// <summary>
/// A bot in the map with its health.
/// </summary>
public class BotScript : NetworkBehaviour
{
    [SyncVar(hook = "OnBotHealthChange")]
    public float BotHealth = 100f;

    private void OnBotHealthChange(float change)
    {
        if (!base.isServer)
        {
            NetworkBotHealth = change;
        }
    }

    private void MirrorProcessed()
    {
    }

    public float NetworkBotHealth
    {
        get
        {
            return BotHealth;
        }
        set
        {
            // On a host, runs the hook once with the new value. The guard keeps a write made
            // inside the hook from calling it again.
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                OnBotHealthChange(value);
                base.syncVarHookGuard = false;
            }
            SetSyncVar(value, ref BotHealth, 1uL);
        }
    }
}
