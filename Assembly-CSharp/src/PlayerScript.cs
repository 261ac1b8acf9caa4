/*
 * Base for the human and monster players, shared by every peer's copy of a player. Start registers
 * the local player with the manager and HUD and disables the camera on every other copy. Update
 * computes speed and stamina, and ProceedGravity is the movement step for subclasses to call.
 * Health only changes on the server: CallCmdCallHurtPlayer sends a damage amount to
 * CmdCallHurtPlayer, which passes it to NetworkedGameManagerScript.HurtPlayer and then
 * NetworkPlayerHealth, and OnSerialize sends the dirty field to clients. Knockout and death each
 * add to lockStates, revival removes one, and input is ignored while the count is above zero.
 */
using UnityEngine;
using Mirror;

/// <summary>
/// Base of the human and the monster player: health and its hook, movement with gravity, stamina,
/// knockout and revival, death, sounds sent to every peer and the player's settings.
/// </summary>
public class PlayerScript : NetworkBehaviour
{
    [SyncVar(hook = "ApplyHealthChange")]
    public float PlayerHealth = 100f;
    [SyncVar]
    public bool KnockedOut;
    [SyncVar]
    public bool Corrupted;
    [SyncVar]
    public string OperativeName = "Operative";

    public FreelookScript freelookscr;
    public WeaponManager wpnmgr;
    public AudioSource wpnSource;
    public Animator playerANIM;
    public CharacterController charCC;
    public SkinnedMeshRenderer[] meshes;
    public SkinnedMeshRenderer[] materialHead;
    public Material tempMatrlHead;
    public Material tempMatrlBody;
    [SerializeField]
    private AudioClip[] playerSounds;

    public Vector3 hurtSwayVector;
    public Vector3 movement;
    public bool inAirCheckOnceBool;
    public bool isRunning;
    public float DefaultHeight = 2f;
    public float _currentSpeed;
    public float SpeedMultiplier = 1f;
    [SerializeField]
    private float WalkSpeed = 3f;
    /// <summary>
    /// A count rather than a flag, so each lock must be undone separately. Movement, looking and
    /// running all need it at zero or below.
    /// </summary>
    public int lockStates;
    public Transform YRotationCube;
    public Transform[] SyncBones;
    public bool DeathBooleanOnce;
    public float AdrenalinePump;
    public float StaminaLeft = 100f;
    public float StaminaCoolDownTimer;

    public virtual void Start()
    {
        // The controller's height at start is kept as the standing height.
        DefaultHeight = charCC.height;
        if (isLocalPlayer)
        {
            NetworkedGameManagerScript._instance.localGamePlayer = this;
            GameCanvasScript._instance.UpdatePlayerHealthUI((int)PlayerHealth);
            ApplySettings();
        }
        else if (freelookscr != null)
        {
            // Each client sees every player but renders only through its own camera.
            freelookscr.GetComponent<Camera>().enabled = false;
        }
    }

    public virtual void Update()
    {
        // For example, walking at multiplier 1 gives 3 units per second, and running gives 6.
        _currentSpeed = WalkSpeed * SpeedMultiplier * (isRunning ? 2f : 1f);
        // Running drains 10 stamina per second, so full stamina lasts ten seconds. It refills at 5
        // per second, only after the cooldown timer runs out, and is capped at 100.
        if (isRunning) { StaminaLeft -= Time.deltaTime * 10f; }
        if (StaminaCoolDownTimer > 0f) { StaminaCoolDownTimer -= Time.deltaTime; }
        else if (StaminaLeft < 100f) { StaminaLeft = Mathf.Min(100f, StaminaLeft + Time.deltaTime * 5f); }
        if (AdrenalinePump > 0f) { AdrenalinePump -= Time.deltaTime; }
        hurtSwayVector = Vector3.Lerp(hurtSwayVector, Vector3.zero, Time.deltaTime * 5f);
        // Only the local copy reads input; other copies keep whatever isRunning was last set on
        // them.
        if (isLocalPlayer) { isRunning = Input.GetButton("Run") && StaminaLeft > 0f && lockStates <= 0; }
    }

    //Hook of PlayerHealth: runs before the field changes, so PlayerHealth still holds the old value
    public virtual void ApplyHealthChange(float change)
    {
        // On a client the hook writes the new value itself. On the server, the setter writes it
        // after the hook.
        if (!isServer)
        {
            NetworkPlayerHealth = change;
        }
    }

    protected void ProceedGravity()
    {
        if (charCC.isGrounded && movement.y < 0f)
        {
            // While grounded, the fall speed is reset to -1 so it does not keep growing while
            // standing, yet still presses the controller onto the ground.
            movement.y = -1f;
        }
        movement.y += Physics.gravity.y * Time.deltaTime;
        Vector3 walk = Vector3.zero;
        if (!PauseScript._isPaused && lockStates <= 0)
        {
            // Input is applied in the player's own axes and replaces the horizontal motion on each
            // call, so releasing the keys stops the player at once. Paused or locked players still
            // fall.
            walk = (transform.right * Input.GetAxis("Horizontal") + transform.forward * Input.GetAxis("Vertical")) * _currentSpeed;
        }
        movement.x = walk.x;
        movement.z = walk.z;
        charCC.Move(movement * Time.deltaTime);
    }

    public virtual void KnockOutPlayer()
    {
        NetworkKnockedOut = true;
        lockStates++;
        playerANIM.SetBool("knockedOut", true);
    }

    public virtual void RevivePlayer()
    {
        if (!KnockedOut) { return; }
        NetworkKnockedOut = false;
        lockStates--;
        playerANIM.SetBool("knockedOut", false);
        // Sends PlayerHealth - 30 as the damage, so health always becomes exactly 30. From 10, for
        // example, a damage of -20 raises health to 30.
        CallCmdCallHurtPlayer(PlayerHealth - 30f, netId);
    }

    //Death: the player becomes a spectator; with PlayerInfection a monster player takes the human's place
    public virtual void pl_destroy()
    {
        // Marks the player as dead; the manager's round check and EndDoorScript both read this
        // flag.
        DeathBooleanOnce = true;
        lockStates++;
        if (isLocalPlayer)
        {
            GameCanvasScript._instance.SwitchSpectatorText(true);
        }
        if (isServer && NetworkedGameManagerScript._instance.PlayerInfection && GetComponent<PlayerHumanScript>() != null)
        {
            GameObject monster = Instantiate((GameObject)Resources.Load("PlayerMonster"), transform.position, transform.rotation);
            // The connection is moved to the monster before the human object is destroyed, so the
            // client keeps a player object.
            NetworkServer.ReplacePlayerForConnection(connectionToClient, monster);
            NetworkServer.Destroy(gameObject);
        }
    }

    public virtual void StunPlayer()
    {
    }

    public void RequestSendSound(int id)
    {
        // The sound goes to the server and then back out to every client, the sender included, and
        // each client plays it locally.
        CmdSendSound(id);
    }

    [Command]
    private void CmdSendSound(int id)
    {
        RpcSendSound(id);
    }

    [ClientRpc]
    private void RpcSendSound(int id)
    {
        PlaySound(id);
    }

    public virtual void PlaySound(int clip)
    {
        // Ids outside the clip array are ignored.
        if (clip >= 0 && clip < playerSounds.Length)
        {
            wpnSource.PlayOneShot(playerSounds[clip], SettingsManagerScript.maxVolume);
        }
    }

    public void DevVoidKillPlayer()
    {
        // Damage equal to current health brings health to zero.
        CallCmdCallHurtPlayer(PlayerHealth, netId);
    }

    [Command]
    public void CmdCallHurtPlayer(float health, uint player)
    {
        NetworkedGameManagerScript._instance.HurtPlayer(health, player);
    }

    public void ApplySettings()
    {
        if (freelookscr != null)
        {
            freelookscr.GetComponent<Camera>().fieldOfView = SettingsManagerScript.FieldOfView;
        }
        // AudioListener.volume is global, so this sets the volume of all sound.
        AudioListener.volume = SettingsManagerScript.maxVolume;
    }

    private void MirrorProcessed()
    {
    }

    public float NetworkPlayerHealth
    {
        get
        {
            return PlayerHealth;
        }
        set
        {
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                ApplyHealthChange(value);
                base.syncVarHookGuard = false;
            }
            // Bits 1, 2, 4 and 8 mark health, knockout, corruption and name, matching the masks in
            // OnSerialize.
            SetSyncVar(value, ref PlayerHealth, 1uL);
        }
    }

    public bool NetworkKnockedOut
    {
        get
        {
            return KnockedOut;
        }
        set
        {
            SetSyncVar(value, ref KnockedOut, 2uL);
        }
    }

    public bool NetworkCorrupted
    {
        get
        {
            return Corrupted;
        }
        set
        {
            SetSyncVar(value, ref Corrupted, 4uL);
        }
    }

    public string NetworkOperativeName
    {
        get
        {
            return OperativeName;
        }
        set
        {
            SetSyncVar(value, ref OperativeName, 8uL);
        }
    }

    protected static void InvokeCmdCmdCallHurtPlayer(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdCallHurtPlayer called on client.");
        }
        else
        {
            ((PlayerScript)obj).CmdCallHurtPlayer(reader.ReadSingle(), reader.ReadPackedUInt32());
        }
    }

    public void CallCmdCallHurtPlayer(float health, uint player)
    {
        // On the server the command runs directly. A client writes the health and then the net id,
        // the same order InvokeCmdCmdCallHurtPlayer reads them back.
        if (base.isServer)
        {
            CmdCallHurtPlayer(health, player);
            return;
        }
        NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
        networkWriter.Write(health);
        networkWriter.WritePackedUInt32(player);
        SendCommandInternal(typeof(PlayerScript), "CmdCallHurtPlayer", networkWriter, 0);
    }

    static PlayerScript()
    {
        // Registers the command name so an incoming message reaches InvokeCmdCmdCallHurtPlayer.
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerScript), "CmdCallHurtPlayer", InvokeCmdCmdCallHurtPlayer);
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool result = base.OnSerialize(writer, forceAll);
        // A full write sends all four fields with no mask.
        if (forceAll)
        {
            writer.Write(PlayerHealth);
            writer.Write(KnockedOut);
            writer.Write(Corrupted);
            writer.Write(OperativeName);
            return true;
        }
        // Otherwise the dirty mask goes first, followed only by the marked fields in bit order. If
        // health and corruption changed, mask 5 is followed by health and then the Corrupted flag.
        writer.WritePackedUInt64(base.syncVarDirtyBits);
        if ((base.syncVarDirtyBits & 1) != 0L)
        {
            writer.Write(PlayerHealth);
            result = true;
        }
        if ((base.syncVarDirtyBits & 2) != 0L)
        {
            writer.Write(KnockedOut);
            result = true;
        }
        if ((base.syncVarDirtyBits & 4) != 0L)
        {
            writer.Write(Corrupted);
            result = true;
        }
        if ((base.syncVarDirtyBits & 8) != 0L)
        {
            writer.Write(OperativeName);
            result = true;
        }
        return result;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        if (initialState)
        {
            float num = reader.ReadSingle();
            // Calls the hook with the incoming value before the assignment, as the setter does on
            // a host. The reads follow the same order as OnSerialize's writes.
            ApplyHealthChange(num);
            NetworkPlayerHealth = num;
            NetworkKnockedOut = reader.ReadBoolean();
            NetworkCorrupted = reader.ReadBoolean();
            NetworkOperativeName = reader.ReadString();
            return;
        }
        // The mask read first decides which fields follow, in the same bit order they were
        // written.
        long num2 = (long)reader.ReadPackedUInt64();
        if ((num2 & 1L) != 0L)
        {
            float num3 = reader.ReadSingle();
            ApplyHealthChange(num3);
            NetworkPlayerHealth = num3;
        }
        if ((num2 & 2L) != 0L)
        {
            NetworkKnockedOut = reader.ReadBoolean();
        }
        if ((num2 & 4L) != 0L)
        {
            NetworkCorrupted = reader.ReadBoolean();
        }
        if ((num2 & 8L) != 0L)
        {
            NetworkOperativeName = reader.ReadString();
        }
    }
}
