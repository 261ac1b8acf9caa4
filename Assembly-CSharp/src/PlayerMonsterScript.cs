/*
 * Runs a networked monster player built on PlayerScript, with most input and effects limited to
 * the local player. Start picks one of four right-click abilities from the player's starting
 * health, and Update handles left-click attacks that cost stamina plus those abilities, all
 * sharing one cooldown timer. Berserk heals through a server command that enforces its own
 * cooldown. The meat explosion goes from a command to a ClientRpc, so each client spawns it.
 * LateUpdate keeps the camera on the last synced bone.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerMonsterScript : PlayerScript
{
    [SerializeField]
    private GameObject corruptedNightVision;
    private int AttackAnim;

    [SerializeField]
    private float interval_scream = 15f;
    [SerializeField]
    private float interval_pulse = 5f;
    [SerializeField]
    private float interval_berserk = 60f;
    [SerializeField]
    private float interval_explosion = 45f;
    private float SpecialAbilityTimer;
    public static int localPlayerAbility;
    private float BerserkTimer;
    private float NextBerserkHealTime;
    public float CorruptedDamage = 15f;
    private const float BerserkHealAmount = 150f;

    public override void ApplyHealthChange(float change)
    {
        // The sway amount is health minus change, and the sway and hit sound only happen when that
        // difference is above 5.
        float amount = PlayerHealth - change;
        if (PlayerHealth - change > 5f)
        {
            if (freelookscr != null && AdrenalinePump <= 0 && NetworkedGameManagerScript._instance.gamemod != NetworkedGameManagerScript.GameModificator.NoStun && BerserkTimer <= 0)
                freelookscr.HurtSwayAdd(amount);
            if (Corrupted)
                CustomAudioSourceScript.PlayClipAtPoint(Resources.Load("PlayerSounds/playerhit" + Random.Range(1,4)) as AudioClip, transform.position, 0.6f);
        }
        // Only the owning client starts its own death, and DeathBooleanOnce keeps this from
        // running twice.
        if (isLocalPlayer && change <= 0f && !DeathBooleanOnce)
        {
            pl_destroy();
        }
    }

    public override void pl_destroy()
    {
        // Set before the base call so that a reentrant call sees the flag already raised.
        DeathBooleanOnce = true;
        base.pl_destroy();
    }

    public override void Start()
    {
        base.Start();
        if (!isLocalPlayer)
        {
            return;
        }
        GameCanvasScript._instance.SwitchSpectatorText(isOn: true);
        GameCanvasScript._instance.UpdateMonsterText();
        corruptedNightVision.SetActive(value: true);
        // Starting health picks the ability tier. For example, 200 gives 1, which is pulse, and
        // 400 gives 3, which is the explosion.
        if (PlayerHealth < 150f)
        {
            localPlayerAbility = 0;
        }
        else if (PlayerHealth >= 150f && PlayerHealth < 250f)
        {
            localPlayerAbility = 1;
        }
        else if (PlayerHealth >= 250f && PlayerHealth < 350f)
        {
            localPlayerAbility = 2;
        }
        else if (PlayerHealth >= 350f)
        {
            localPlayerAbility = 3;
        }
    }

    public override void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }
        Debug.Log("Player Monster Update " + gameObject.name);
        base.Update();
        ProceedGravity();
        if (Input.GetMouseButtonDown(0) && !PauseScript._isPaused && lockStates <= 0 && Corrupted && StaminaLeft > 20f && StaminaCoolDownTimer <= 0f)
        {
            // Cycles 0, 1, 2, so the animator gets 1 to 3. For example, from 2 it goes to
            // Repeat(3,3) = 0, which sends TypeOfAttack 1.
            AttackAnim = (int)Mathf.Repeat(AttackAnim + 1, 3f);
            playerANIM.SetInteger("TypeOfAttack", AttackAnim + 1);
            // Berserk makes attacks free of stamina, but the 0.4 s attack cooldown still applies.
            if (BerserkTimer <= 0f)
                StaminaLeft -= Random.Range(5, 20);
            StaminaCoolDownTimer = 0.4f;
        }
        if (BerserkTimer > 0f)
            BerserkTimer -= Time.deltaTime;
        // An active cooldown ends the frame early, so no right-click ability can start until it
        // runs out.
        if (SpecialAbilityTimer > 0f)
        {
            SpecialAbilityTimer -= Time.deltaTime;
            return;
        }
        if (Input.GetMouseButtonDown(1) && !PauseScript._isPaused && lockStates <= 0 && Corrupted)
        {
            if (SpecialAbilityTimer > 0f)
            {
                return;
            }
            switch (localPlayerAbility)
            {
                default:
                    return;
                case 0:
                    Spec_Scream();
                    return;
                case 1:
                    Spec_Pulse();
                    return;
                case 2:
                    Spec_Berserk();
                    return;
                case 3:
                    // Only tier 3 gets past the switch and reaches the explosion below.
                    break;
            }
            CmdCreateMeatExpl(transform.position);
            SpecialAbilityTimer = interval_explosion;
        }
    }

    private void Spec_Scream()
    {
        SpecialAbilityTimer = interval_scream;
        RequestSendSound(Random.Range(0,5));
    }

    private void Spec_Pulse()
    {
        SpecialAbilityTimer = interval_pulse;
        GameCanvasScript._instance.MonsterPlayerPulseRefresh(freelookscr.GetComponent<Camera>());
    }

    private void Spec_Berserk()
    {
        SpecialAbilityTimer = interval_berserk;
        GameCanvasScript._instance.MonsterPlayerTriggerBerserk();
        BerserkTimer = 10f;
        // A negative amount raises health by 150 on the server.
        CmdHurtSelf(-BerserkHealAmount);
    }

    [Command]
    private void CmdHurtSelf(float dmg)
    {
        // A heal is the berserk ability, so the server holds it to the ability's cooldown.
        if (float.IsNaN(dmg) || float.IsInfinity(dmg) || dmg < -BerserkHealAmount || (dmg < 0f && Time.time < NextBerserkHealTime))
        {
            return;
        }
        // Only heals arm the cooldown, so plain damage never blocks a later berserk heal.
        if (dmg < 0f)
        {
            NextBerserkHealTime = Time.time + interval_berserk;
        }
        PlayerHealth = PlayerHealth - dmg;
    }

    [Command]
    private void CmdCreateMeatExpl(Vector3 pos)
    {
        // The client's position is passed straight on to the clients.
        RpcCreateMeatExplosion(pos);
    }

    [ClientRpc]
    private void RpcCreateMeatExplosion(Vector3 pos)
    {
        // The prefab is loaded by name from Resources on each client.
        UnityEngine.Object.Instantiate(Resources.Load("MeatExplosion"), pos, Quaternion.identity);
    }

    private void LateUpdate()
    {
        // Places the camera on the last synced bone, pushed 0.25 units along the body's forward
        // direction.
        freelookscr.transform.position = SyncBones[SyncBones.Length - 1].position + transform.forward * 0.25f;
    }
}
