/*
 * Synchronizes a door's open state, health, clearance level, passcode and name from the server,
 * and draws the open state by turning the pivot and toggling the collider. The server flips the
 * state with InteractWithDoor and places the door with NetSetTransform, which moves it on each
 * client through an RPC. Open state and health go through Network properties, whose setters run
 * the hooks on a host and mark one dirty bit per field.
 */
using UnityEngine;
using UnityEngine.AI;
using Mirror;

/// <summary>
/// A generated door: open state, health, name, clearance level and passcode, placed by the server.
/// </summary>
public class DoorScript : NetworkBehaviour
{
    [SyncVar(hook = "OnIsOpenedChange")]
    public bool isOpened;
    [SyncVar(hook = "OnDoorHealthChange")]
    public float DoorHealth = 100f;
    [SyncVar]
    public int ClearanceLevel;
    [SyncVar]
    public int Passcode;
    [SyncVar]
    public string DoorName;

    [SerializeField]
    private Transform doorPivot;
    [SerializeField]
    private Collider doorCollider;
    [SerializeField]
    private NavMeshObstacle navComp;
    [SerializeField]
    private AudioClip doorSound;

    /// <summary>
    /// Draws the synced open state once at start, so a door that is already open when it appears is
    /// shown open.
    /// </summary>
    void Start()
    {
        ShowOpened(isOpened);
    }

    public void NetSetTransform(Vector3 pos, float yRot)
    {
        RpcSetTransform(pos, yRot);
    }

    /// <summary>
    /// Runs on each client. The rotation keeps only the yaw, so the door stays upright.
    /// </summary>
    [ClientRpc]
    private void RpcSetTransform(Vector3 pos, float yRot)
    {
        transform.position = pos;
        transform.rotation = Quaternion.Euler(0f, yRot, 0f);
    }

    //Server: opens a closed door and closes an open one
    public void InteractWithDoor()
    {
        NetworkisOpened = !isOpened;
    }

    /// <summary>
    /// On a client this hook writes the received value itself. Every peer then redraws the door and
    /// plays its sound at half volume, scaled by the game volume.
    /// </summary>
    private void OnIsOpenedChange(bool change)
    {
        if (!base.isServer)
        {
            NetworkisOpened = change;
        }
        ShowOpened(change);
        CustomAudioSourceScript.PlayClipAtPoint(doorSound, transform.position, 0.5f);
    }

    private void OnDoorHealthChange(float change)
    {
        if (!base.isServer)
        {
            NetworkDoorHealth = change;
        }
        // A door at zero health or below is drawn open and passable, but isOpened itself is left
        // unchanged.
        if (change <= 0f)
        {
            ShowOpened(true);
        }
    }

    private void ShowOpened(bool opened)
    {
        // Open means a 90° turn of the pivot and a disabled collider, so nothing collides with the
        // door while it is open.
        doorPivot.localRotation = Quaternion.Euler(0f, opened ? 90f : 0f, 0f);
        doorCollider.enabled = !opened;
    }

    private void MirrorProcessed()
    {
    }

    public bool NetworkisOpened
    {
        get
        {
            return isOpened;
        }
        set
        {
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                OnIsOpenedChange(value);
                base.syncVarHookGuard = false;
            }
            // Bit 1 marks isOpened. The following properties use 2, 4, 8 and 16, one bit per
            // synced field in declaration order.
            SetSyncVar(value, ref isOpened, 1uL);
        }
    }

    public float NetworkDoorHealth
    {
        get
        {
            return DoorHealth;
        }
        set
        {
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                OnDoorHealthChange(value);
                base.syncVarHookGuard = false;
            }
            SetSyncVar(value, ref DoorHealth, 2uL);
        }
    }

    public int NetworkClearanceLevel
    {
        get
        {
            return ClearanceLevel;
        }
        set
        {
            // Clearance level, passcode and name have no hooks, so their setters only store the
            // value and mark their bit.
            SetSyncVar(value, ref ClearanceLevel, 4uL);
        }
    }

    public int NetworkPasscode
    {
        get
        {
            return Passcode;
        }
        set
        {
            SetSyncVar(value, ref Passcode, 8uL);
        }
    }

    public string NetworkDoorName
    {
        get
        {
            return DoorName;
        }
        set
        {
            SetSyncVar(value, ref DoorName, 16uL);
        }
    }
}
