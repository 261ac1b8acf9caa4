/*
 * Runs a networked human player on top of PlayerScript, using Mirror commands, client RPCs and
 * synchronized variables. The owning client sends a command, the server sets a synced value, and
 * each peer reacts in an On...Changed hook that swaps meshes, textures, lights or held-item
 * objects. On a host the Network... setters call the same hooks at once. In Start the local client
 * sends its chosen model, class and sunglasses through CmdHumanPlayerReady; the server settles any
 * random choice, and the class hook then builds the local loadout. Damage, mental health,
 * knock-out and death are handled on the local player, which relays corpses, item drops and
 * effects to the other peers.
 */
using System;
using System.Collections;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;

public class PlayerHumanScript : PlayerScript
{
	/// <summary>
	/// The order of these values is used as an index: a model value times two gives its pair of
	/// head renderers in materialHead, values 0 to 5 index PerkInfo during random selection, and
	/// RevealTexturePathByModel maps each value to a Resources folder.
	/// </summary>
	public enum PlayerModel
	{
		Cat,
		Dog,
		Bunny,
		Fox,
		Mouse,
		Raccoon,
		Hazard
	}

	/// <summary>
	/// Undefined (0) means no class has been applied yet. Random selection draws 1 to 4, and the
	/// ClassInfo index for a class is its value minus one, so Recon checks ClassInfo[0] and
	/// Commando checks ClassInfo[3].
	/// </summary>
	public enum PlayerClass
	{
		Undefined,
		Recon,
		Assault,
		Medic,
		Commando
	}

	/// <summary>
	/// Lowered by TakeMentalHealth. Update starts a meltdown when it reaches zero, and
	/// KnockOutPlayer and SuicidalInfluenceOvercame reset it to 100.
	/// </summary>
	public float MentalHealth = 100f;

	/// <summary>
	/// Set by the server in CmdHumanPlayerReady. On the owning client the hook hands out the class
	/// loadout.
	/// </summary>
	[HideInInspector]
	[SyncVar(hook = "OnIntClassChange")]
	public PlayerClass currentClass;

	/// <summary>
	/// -1 means no model has been chosen yet; the hook then leaves the head renderers alone. Other
	/// values are PlayerModel values, checked against materialHead in CmdHumanPlayerReady.
	/// </summary>
	[HideInInspector]
	[SyncVar(hook = "OnModelSkinChanged")]
	public int ModelSkin = -1;

	/// <summary>
	/// Index into the textures loaded from the model's Resources folder. -1 means none yet, and the
	/// hook then skips loading.
	/// </summary>
	[HideInInspector]
	[SyncVar(hook = "OnTextureSkinChanged")]
	private int TextureSkin = -1;

	/// <summary>
	/// Index into both IdItemObjects and ItemAttributesId. CmdChangeCurrentItem refuses values
	/// outside either array.
	/// </summary>
	[HideInInspector]
	[SyncVar(hook = "OnSyncCurrentItemIdChange")]
	public int SyncCurrentItemId;
	/// <summary>
	/// Both equipment flags are set only through their commands on the server, and their hooks show
	/// or hide the matching mesh or light on every peer.
	/// </summary>
	[HideInInspector]
	[SyncVar(hook = "OnNightVisionGogglesEquipedChange")]
	private bool nightVisionGogglesEquiped;

	[HideInInspector]
	[SyncVar(hook = "OnHelmetFlashlightEnabledChange")]
	private bool HelmetFlashlightEnabled;

	[SerializeField]
	private GameObject navMapCamera;

	[SerializeField]
	private GameObject navMapMark;

	/// <summary>
	/// Written into movement.y when a jump starts, so it is the upward speed of the jump.
	/// </summary>
	public float jumpstr = 6f;

	private bool isCrouching;

	/// <summary>
	/// Seconds until the next jump is allowed. It is set to 0.2 on landing and only counts down
	/// while grounded.
	/// </summary>
	private float JumpCooldown;

	[SerializeField]
	private float CrouchSpeed = 1f;

	[SerializeField]
	private float CrouchHeight = 1f;

	/// <summary>
	/// Lowest health this peer has seen for the player. It picks the blood decal and only goes
	/// down, so the decal stays after healing.
	/// </summary>
	private float PlayerLowestHealthLocal = 100f;

	/// <summary>
	/// Self-revivals left. RevivePlayer takes one away; the model hook sets 2 for Bunny and 4 for
	/// Mouse, and other models keep 3.
	/// </summary>
	public int selfrevival_lives = 3;

	/// <summary>
	/// Health below this value, but above zero, lets the server's coroutine play the low-health
	/// moan.
	/// </summary>
	private int lowhealthpoint = 25;

	/// <summary>
	/// -1025 is every bit set except 1 &lt;&lt; 10, so bullet-hole raycasts ignore layer 10.
	/// </summary>
	private int PlayerMask = -1025;

	/// <summary>
	/// Indexed by item id. For the item a remote player is holding, its entry is shown on that
	/// player; null entries are skipped.
	/// </summary>
	[SerializeField]
	private GameObject[] ItemAttributesId;

	/// <summary>
	/// Indexed by item id. Only one entry is active at a time, the one in SyncCurrentItemId, and
	/// Start hides them all at first.
	/// </summary>
	[Tooltip("Make sure its the same as the -registered items- in NetworkedGameManagerScript!")]
	[SerializeField]
	private GameObject[] IdItemObjects;

	[SerializeField]
	private GameObject nightVisionGogglesMesh;

	[SerializeField]
	private GameObject HelmetFlashlight;

	[SerializeField]
	private ParticleSystem PlayerMuzzleFlash;

	[SerializeField]
	private GameObject helmetObj;

	[SerializeField]
	private Light AmbientLight;

	[SerializeField]
	private GameObject sunglassesMesh;

	[SyncVar(hook = "OnSunglassesSyncChanged")]
	private bool SunglassesSync;

	[SerializeField]
	private GameObject spookster;

    /// <summary>
    /// True while a meltdown is running. It stops Update from starting MentalHealthDepleted again
    /// each frame.
    /// </summary>
    private bool MentalMeltdown;

	/// <summary>
	/// Hook for ModelSkin. materialHead holds two renderers per model, so model 3 (Fox) turns on
	/// indices 6 and 7 after every head renderer is turned off.
	/// </summary>
	private void OnModelSkinChanged(int change)
	{
		NetworkModelSkin = change;
		// -1 means no model yet, so the meshes stay as they are. The switch below still runs, and
		// since -1 matches no case, the lives stay unchanged.
		if (change != -1)
		{
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in materialHead)
			{
				skinnedMeshRenderer.gameObject.SetActive(false);
			}
			materialHead[change * 2].gameObject.SetActive(true);
			materialHead[change * 2 + 1].gameObject.SetActive(true);
		}
		// Sets the lives each time the model changes, so Bunny and Mouse replace the default count
		// of 3.
		switch (change)
		{
		case (int)PlayerModel.Bunny:
			selfrevival_lives = 2;
			break;
		case (int)PlayerModel.Mouse:
			selfrevival_lives = 4;
			break;
		}
	}

	/// <summary>
	/// Gives the Resources folder for a model. Values outside the enum fall back to the Cat folder,
	/// so a texture lookup never gets an empty path.
	/// </summary>
	private string RevealTexturePathByModel(int model)
	{
		switch (model)
		{
		case (int)PlayerModel.Cat:
			return "Skins/Cats";
		case (int)PlayerModel.Dog:
			return "Skins/Dogs";
		case (int)PlayerModel.Bunny:
			return "Skins/Hares";
		case (int)PlayerModel.Fox:
			return "Skins/Foxes";
		case (int)PlayerModel.Mouse:
			return "Skins/Mice";
		case (int)PlayerModel.Raccoon:
			return "Skins/Raccoons";
		case (int)PlayerModel.Hazard:
			return "Skins/Hazard";
		default:
			return "Skins/Cats";
		}
	}

	/// <summary>
	/// Hook for TextureSkin. The texture is applied on a 0.5 s timer, and InvokeUpdateTexture reads
	/// ModelSkin and TextureSkin when the timer fires, not at hook time.
	/// </summary>
	private void OnTextureSkinChanged(int change)
	{
		NetworkTextureSkin = change;
		if (change != -1)
		{
			Invoke("InvokeUpdateTexture", 0.5f);
		}
	}

	/// <summary>
	/// Loads every asset in the model's folder and uses TextureSkin as the index. The list is in
	/// the same Resources order the server counted when it rolled the index in CmdHumanPlayerReady.
	/// </summary>
	private void InvokeUpdateTexture()
	{
		Texture skin = (Texture)Resources.LoadAll(RevealTexturePathByModel(ModelSkin))[TextureSkin];
		Debug.Log(string.Concat(skin, "/", ModelSkin, "/", TextureSkin));
		// The head material may not exist yet. Then the texture is only loaded and logged.
		if (tempMatrlHead)
		{
			tempMatrlHead.SetTexture("_MainTex", skin);
		}
	}

	/// <summary>
	/// On a pure client the hook writes the value itself, so the field holds it before the mesh is
	/// toggled. On the server the setter has already stored it.
	/// </summary>
	private void OnSunglassesSyncChanged(bool change)
	{
		if (!base.isServer)
		{
			NetworkSunglassesSync = change;
		}
		sunglassesMesh.SetActive(change);
	}

	/// <summary>
	/// Runs on the server; setting the synced property is what sends the change to every client.
	/// </summary>
	[Command]
	public void CmdToggleNightVisionGoggles(bool state)
	{
		NetworknightVisionGogglesEquiped = state;
	}

	/// <summary>
	/// Besides toggling the mesh, Start calls this with false, so every player begins with the
	/// goggles hidden.
	/// </summary>
	private void OnNightVisionGogglesEquipedChange(bool change)
	{
		if (!base.isServer)
		{
			NetworknightVisionGogglesEquiped = change;
		}
		nightVisionGogglesMesh.SetActive(change);
		Debug.Log("NIGHT VISION GOGGLES: " + change);
	}

	[Command]
	public void CmdToggleHelmetFlashlight(bool state)
	{
		NetworkHelmetFlashlightEnabled = state;
	}

	/// <summary>
	/// Plays the switch sound on every peer. Only remote copies toggle HelmetFlashlight here; the
	/// owner's own copy is left to its weapon manager.
	/// </summary>
	private void OnHelmetFlashlightEnabledChange(bool change)
	{
		if (!base.isServer)
		{
			NetworkHelmetFlashlightEnabled = change;
		}
		CustomAudioSourceScript.PlayClipAtPoint((AudioClip)Resources.Load("smallSwitch3"), base.transform.position, 0.2f);
		if (!base.isLocalPlayer)
		{
			HelmetFlashlight.SetActive(change);
		}
	}

	/// <summary>
	/// change is the new health value: it drives the health UI and the death check. PlayerHealth is
	/// read before the base call, so amount is the damage taken. For example, 80 falling to 60
	/// gives amount 20.
	/// </summary>
	public override void ApplyHealthChange(float change)
	{
		float amount = PlayerHealth - change;
		Debug.Log("PlayerHumanScript OnPlayerHealthChange");
		base.ApplyHealthChange(change);
		// Hits of 5 points or less cause no sway, sound, helmet loss or blood.
		if (amount > 5f)
		{
			// Shock scales with damage: 20 damage adds 0.5. It is skipped with adrenaline active,
			// with the NoStun game modifier, or for the Raccoon model.
			if (freelookscr != null && AdrenalinePump <= 0f && NetworkedGameManagerScript._instance.gamemod != NetworkedGameManagerScript.GameModificator.NoStun && ModelSkin != (int)PlayerModel.Raccoon)
			{
				freelookscr.HurtSwayAdd(amount);
				freelookscr.AddShock(amount / 40f);
			}
			CustomAudioSourceScript.PlayClipAtPoint((AudioClip)Resources.Load("PlayerSounds/monsterhit" + UnityEngine.Random.Range(1, 6)), base.transform.position, 0.7f);
			// A hit that leaves the player below 20 health knocks the helmet off, unless the model
			// is Hazard. The owner sees a hint, and other peers switch off the helmet light they
			// show.
			if (change < 20f && helmetObj.activeInHierarchy && ModelSkin != (int)PlayerModel.Hazard)
			{
				if (!base.isLocalPlayer)
				{
					HelmetFlashlight.SetActive(false);
				}
				else
				{
					GameCanvasScript._instance.Hint(UITextLocScript.GetLocalizationText("hints", true)[4]);
				}
				HelmetFlyOff();
			}
			// Each axis gets a random push within half the damage, so 20 damage gives up to ±10
			// per axis.
			hurtSwayVector += new Vector3(UnityEngine.Random.Range(-amount / 2f, amount / 2f), UnityEngine.Random.Range(-amount / 2f, amount / 2f), UnityEngine.Random.Range(-amount / 2f, amount / 2f));
			if (change < PlayerLowestHealthLocal)
			{
				PlayerLowestHealthLocal = change;
			}
			if (tempMatrlBody && tempMatrlHead)
			{
				// Blood level is (100 - lowest) / 100 * 5, clamped to 1..5 and cut to an int.
				// Lowest 40 gives 3, so BloodMask3. Lowest 90 gives 0.5, which clamps to 1. Health
				// below zero clamps to 5.
				Texture bloodMask = (Texture)Resources.Load("DetailMasks/BloodMask" + (int)Mathf.Clamp((100f - PlayerLowestHealthLocal) / 100f * 5f, 1f, 5f));
				tempMatrlBody.SetTexture("_DecalTex", bloodMask);
				tempMatrlHead.SetTexture("_DecalTex", bloodMask);
			}
		}
		// Only the owner updates the HUD and decides on death. DeathBooleanOnce makes sure a
		// second lethal hit does not run the kill path again.
		if (base.isLocalPlayer)
		{
			GameCanvasScript._instance.UpdatePlayerHealthUI((int)change);
			if (change <= 0f && !DeathBooleanOnce)
			{
				CheckPlayer_kill_knock();
			}
		}
	}

	/// <summary>
	/// Without self-revivals the player dies at once. With them, the first lethal hit knocks the
	/// player out, and a lethal hit while already knocked out kills.
	/// </summary>
	public void CheckPlayer_kill_knock()
	{
		if (!NetworkedGameManagerScript._instance.SelfRevivals)
		{
			pl_destroy();
		}
		else if (!KnockedOut)
		{
			KnockOutPlayer();
		}
		else
		{
			pl_destroy();
		}
	}

	/// <summary>
	/// Relays the corpse to all clients, and the server also builds its own copy, since the RPC
	/// only runs on clients.
	/// </summary>
	[Command]
	private void CmdPlayerCreateCorpse(uint sentID)
	{
		CallRpcPlayerCreateCorpse(sentID);
		CreatePlayerCorpse();
	}

	/// <summary>
	/// Every client gets the RPC, and each builds the corpse only when the id matches this object's
	/// netId.
	/// </summary>
	[ClientRpc]
	private void RpcPlayerCreateCorpse(uint sentID)
	{
		if (base.netId == sentID)
		{
			CreatePlayerCorpse();
		}
	}

	/// <summary>
	/// The corpse is a plain local object, not spawned over the network, and it copies the player's
	/// position and rotation.
	/// </summary>
	private void CreatePlayerCorpse()
	{
		GameObject corpse = UnityEngine.Object.Instantiate((GameObject)Resources.Load("PlayerCorpse"));
		corpse.transform.position = base.transform.position;
		corpse.transform.rotation = base.transform.rotation;
	}

	[Command]
	public void CmdPlayerCreateProp(string path, uint playerid)
	{
		// Only a prop in the Resources root is relayed, since every client instantiates the path.
		if (path.IndexOf('/') < 0 && path.EndsWith("Prop"))
		{
			CallRpcPlayerCreateProp(path, playerid);
		}
	}

	/// <summary>
	/// Looks up the player by net id on each client and puts the prop one unit in front of them,
	/// facing the same way.
	/// </summary>
	[ClientRpc]
	private void RpcPlayerCreateProp(string path, uint playerid)
	{
		GameObject prop = UnityEngine.Object.Instantiate((GameObject)Resources.Load(path));
		Transform player = NetworkIdentity.spawned[playerid].transform;
		prop.transform.position = player.position + player.forward;
		prop.transform.rotation = player.rotation;
	}

	/// <summary>
	/// DeathBooleanOnce is set first so the health path cannot start a second death. The corpse is
	/// skipped when PlayerInfection is on. The inventory is sent to the server to drop before the
	/// base class runs its death handling.
	/// </summary>
	public override void pl_destroy()
	{
		DeathBooleanOnce = true;
		spookster.SetActive(false);
		if (!NetworkedGameManagerScript._instance.PlayerInfection)
		{
			CallCmdPlayerCreateCorpse(base.netId);
		}
		CallCmdLoseInventory(wpnmgr.GetInventoryWeapons());
		base.pl_destroy();
	}

	/// <summary>
	/// Starting a knock-out clears any meltdown and refills mental health, so the knocked-out
	/// player begins calm.
	/// </summary>
	public override void KnockOutPlayer()
	{
		base.KnockOutPlayer();
		MentalHealth = 100f;
		MentalMeltdown = false;
	}

	/// <summary>
	/// A meltdown only starts with a reloadable weapon in hand; otherwise nothing happens and
	/// Update will try again next frame.
	/// </summary>
	private void MentalHealthDepleted()
	{
		WeaponScript weaponScript = wpnmgr.getCurrentWeaponScript();
		Debug.Log(weaponScript);
		if (weaponScript && weaponScript.Reloadable)
		{
			GameCanvasScript._instance.SwitchQTEScreen(1);
			MentalMeltdown = true;
			// Raising lockStates stops jumping and crouching, which both require lockStates <= 0.
			lockStates++;
			wpnmgr.SuicidalInfluence();
			weaponScript.GetComponentInChildren<Animator>().SetTrigger("canttakeit");
			freelookscr.Shake(5f);
		}
	}

	/// <summary>
	/// Each revive spends one of the self-revival lives set by the model hook.
	/// </summary>
	public override void RevivePlayer()
	{
		base.RevivePlayer();
		selfrevival_lives--;
	}

	/// <summary>
	/// Ends the meltdown started by MentalHealthDepleted and switches the QTE screen back to 0.
	/// </summary>
	public void SuicidalInfluenceOvercame()
	{
		MentalMeltdown = false;
		MentalHealth = 100f;
		GameCanvasScript._instance.SwitchQTEScreen(0);
	}

	/// <summary>
	/// Runs only on the server (started in Start). Every 35 to 74 seconds (integer Range, max
	/// excluded) it checks health. The Fox model never moans.
	/// </summary>
	private IEnumerator LowHealthCheckCoroutine()
	{
		while (true)
		{
			if (PlayerHealth < lowhealthpoint && PlayerHealth > 0f && ModelSkin != (int)PlayerModel.Fox)
			{
				CallRpcPlayerLowHealthMoanPlay(base.netId);
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(35, 75));
		}
	}

	/// <summary>
	/// Played through the weapon audio source at half volume, with one of clips lowHealth1 to
	/// lowHealth8.
	/// </summary>
	[ClientRpc]
	private void RpcPlayerLowHealthMoanPlay(uint networkId)
	{
		if (base.netId == networkId)
		{
			AudioClip clip = (AudioClip)Resources.Load("PlayerSounds/lowHealth" + UnityEngine.Random.Range(1, 9));
			wpnSource.PlayOneShot(clip, 0.5f);
		}
	}

	/// <summary>
	/// Runs on every peer that applies the hit, so each builds its own physics prop; the helmet is
	/// not spawned over the network.
	/// </summary>
	private void HelmetFlyOff()
	{
		CustomAudioSourceScript.PlayClipAtPoint((AudioClip)Resources.Load("PlayerSounds/helmetBreak"), base.transform.position, 0.7f);
		wpnmgr.HelmetFlashlightEquiped = false;
		wpnmgr.HelmetFlashlight.SetActive(false);
		helmetObj.SetActive(false);
		// The prop gets a random pitch between 0 and -180 and a random yaw and roll. It is thrown
		// along that rotation with an impulse of 265, and the same angles times 135 give the spin.
		Vector3 angles = new Vector3(UnityEngine.Random.Range(0, -180), UnityEngine.Random.Range(0, 359), UnityEngine.Random.Range(0, 359));
		GameObject helmet = UnityEngine.Object.Instantiate((GameObject)Resources.Load("HelmetProp"), base.transform.position + Vector3.up * 0.6f, Quaternion.Euler(angles));
		helmet.GetComponent<Rigidbody>().AddForce(Quaternion.Euler(angles) * Vector3.forward * 265f, ForceMode.Impulse);
		helmet.GetComponent<Rigidbody>().AddTorque(angles * 135f, ForceMode.Impulse);
	}

	/// <summary>
	/// Runs on the server after death. Zero ids are skipped, and each other id is dropped with a
	/// random rotation and no ammo.
	/// </summary>
	[Command]
	private void CmdLoseInventory(int[] wpns)
	{
		foreach (int itemId in wpns)
		{
			if (itemId != 0)
			{
				DropSpecificItem(itemId, Quaternion.LookRotation(UnityEngine.Random.onUnitSphere).eulerAngles, 0);
			}
		}
	}

	/// <summary>
	/// Hook for currentClass. The Commando map mark is hidden on every peer, but the loadout is
	/// only built by the owning client and only for a defined class.
	/// </summary>
	private void OnIntClassChange(PlayerClass change)
	{
		if (!base.isServer)
		{
			NetworkcurrentClass = change;
		}
		if (change == PlayerClass.Commando)
		{
			navMapMark.SetActive(false);
		}
		if (!base.isLocalPlayer || change == PlayerClass.Undefined)
		{
			return;
		}
		// The number of lobby players scales the class ammo. With integer division, 4 players give
		// a Recon pistol 110 / 4 = 27 rounds.
		int playerCount = UnityEngine.Object.FindObjectsOfType<LobbyPlayerScript>().Length;
		// Random spawns always add item 16 in slot 6, whatever the class or item mode.
		if (NetworkedGameManagerScript._instance.RandomSpawns)
		{
			wpnmgr.PresetWeaponAdd(16, 6, 1);
		}
		// Random items replace the class loadout completely: 1 to 4 items with ids from 1 up to
		// the last index of IdItemObjects, in slots 0 upward, each with an amount of 1 to 4.
		if (NetworkedGameManagerScript._instance.RandomItems)
		{
			int itemCount = UnityEngine.Random.Range(1, 5);
			for (int j = 0; j < itemCount; j++)
			{
				wpnmgr.PresetWeaponAdd(UnityEngine.Random.Range(1, IdItemObjects.Length), j, UnityEngine.Random.Range(1, 5));
			}
		}
		else
		{
			// The third argument of PresetWeaponAdd is the amount. Ammo is shared out by player
			// count, while medic supplies grow with it: 4 players give 8 heals, 4 of item 9 and 64
			// / 4 = 16 shotgun rounds.
			switch (change)
			{
			case PlayerClass.Recon:
				wpnmgr.PresetWeaponAdd(1, 0, 8);
				wpnmgr.PresetWeaponAdd(2, 1, 1);
				if (!SettingsManagerScript.RevolverForRecon)
				{
					wpnmgr.PresetWeaponAdd(3, 2, 110 / playerCount);
				}
				else
				{
					wpnmgr.PresetWeaponAdd(17, 2, 70 / playerCount);
				}
				wpnmgr.PresetWeaponAdd(16, 3, 1);
				wpnmgr.PresetWeaponAdd(22, 4, 4);
				break;
			case PlayerClass.Assault:
				if (!SettingsManagerScript.RiflemanLMG)
				{
					// Assault ammo at 4 players: 420 / 4 = 105 for the main weapon and 180 / 4 =
					// 45 for item 3.
					wpnmgr.PresetWeaponAdd(4, 0, 420 / playerCount);
				}
				else
				{
					wpnmgr.PresetWeaponAdd(19, 0, 420 / playerCount);
				}
				wpnmgr.PresetWeaponAdd(3, 1, 180 / playerCount);
				wpnmgr.PresetWeaponAdd(6, 2, 1);
				break;
			case PlayerClass.Medic:
				wpnmgr.PresetWeaponAdd(5, 0, 1);
				if (!SettingsManagerScript.FirstAidsForMedic)
				{
					wpnmgr.PresetWeaponAdd(6, 1, playerCount * 2);
				}
				else
				{
					wpnmgr.PresetWeaponAdd(15, 1, playerCount * 2);
				}
				wpnmgr.PresetWeaponAdd(9, 2, playerCount);
				if (!SettingsManagerScript.MedicShotgunDB)
				{
					wpnmgr.PresetWeaponAdd(8, 3, 64 / playerCount);
				}
				else
				{
					wpnmgr.PresetWeaponAdd(21, 3, 72 / playerCount);
				}
				break;
			case PlayerClass.Commando:
				// Commando amounts are fixed and do not depend on the number of players.
				wpnmgr.PresetWeaponAdd(7, 0, 60);
				wpnmgr.PresetWeaponAdd(20, 1, 30);
				break;
			}
		}
		GameCanvasScript._instance.ShowClassInfo(change);
	}

	/// <summary>
	/// The server starts the low-health coroutine. The owner sends its choices, draws its own body
	/// only into shadows, and hides its own muzzle flash. Remote copies turn off the map camera and
	/// show the item they are holding.
	/// </summary>
	public override void Start()
	{
		base.Start();
		if (base.isServer)
		{
			StartCoroutine(LowHealthCheckCoroutine());
		}
		if (base.isLocalPlayer)
		{
			spookster.SetActive(true);
			CallCmdHumanPlayerReady((int)SettingsManagerScript.selectedPlayerModel, SettingsManagerScript.Sunglasses, (int)SettingsManagerScript.selectedPlayerClass);
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in meshes)
			{
				skinnedMeshRenderer.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
			}
			GameCanvasScript._instance.SwitchSpectatorText(false);
			// At this point ModelSkin may still be -1 if the server has not answered yet; the
			// light is only widened when Cat is already known.
			if (ModelSkin == (int)PlayerModel.Cat)
			{
				AmbientLight.range = 20f;
				AmbientLight.intensity = 0.75f;
			}
			PlayerMuzzleFlash.gameObject.SetActive(false);
		}
		else
		{
			navMapCamera.SetActive(false);
			OnSyncCurrentItemIdChange(SyncCurrentItemId);
		}
		// Every peer starts with the goggles hidden and all held-item objects off, so each item
		// object shows only after it is picked.
		OnNightVisionGogglesEquipedChange(change: false);
		foreach (GameObject itemObject in IdItemObjects)
		{
			if (itemObject != null)
			{
				itemObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Runs on the server. It settles class, model, texture and sunglasses, and every setter sends
	/// the new value to all peers.
	/// </summary>
	[Command]
	private void CmdHumanPlayerReady(int model, bool sunglasses, int cls)
	{
		if (!NetworkedGameManagerScript._instance.RandomClass)
		{
			NetworkcurrentClass = (PlayerClass)cls;
		}
		else
		{
			// Range(1, 5) gives Recon to Commando. A disabled class moves to the next: Commando,
			// Recon, Assault, Medic, then Commando again. Two passes let a move that wraps around
			// be checked again. With every class off, the chain ends on Commando.
			PlayerClass playerClass = (PlayerClass)UnityEngine.Random.Range(1, 5);
			for (int i = 0; i < 2; i++)
			{
				if (playerClass == PlayerClass.Commando && !NetworkedGameManagerScript._instance.ClassInfo[3])
				{
					playerClass = PlayerClass.Recon;
				}
				if (playerClass == PlayerClass.Recon && !NetworkedGameManagerScript._instance.ClassInfo[0])
				{
					playerClass = PlayerClass.Assault;
				}
				if (playerClass == PlayerClass.Assault && !NetworkedGameManagerScript._instance.ClassInfo[1])
				{
					playerClass = PlayerClass.Medic;
				}
				if (playerClass == PlayerClass.Medic && !NetworkedGameManagerScript._instance.ClassInfo[2])
				{
					playerClass = PlayerClass.Commando;
				}
			}
			NetworkcurrentClass = playerClass;
		}
		if (!NetworkedGameManagerScript._instance.RandomChar)
		{
			// Each model owns two head renderers. So 14 renderers allow models 0 to 6, and any
			// other request becomes Cat.
			if (model < 0 || model >= materialHead.Length / 2)
			{
				model = 0;
			}
			NetworkModelSkin = model;
		}
		else
		{
			// Range(0, 6) gives 0 to 5, so Hazard is never rolled. Disabled models move forward
			// through PerkInfo the same way as classes, wrapping from 5 to 0.
			int randomModel = UnityEngine.Random.Range(0, 6);
			for (int j = 0; j < 2; j++)
			{
				if (randomModel == 0 && !NetworkedGameManagerScript._instance.PerkInfo[0])
				{
					randomModel = 1;
				}
				if (randomModel == 1 && !NetworkedGameManagerScript._instance.PerkInfo[1])
				{
					randomModel = 2;
				}
				if (randomModel == 2 && !NetworkedGameManagerScript._instance.PerkInfo[2])
				{
					randomModel = 3;
				}
				if (randomModel == 3 && !NetworkedGameManagerScript._instance.PerkInfo[3])
				{
					randomModel = 4;
				}
				if (randomModel == 4 && !NetworkedGameManagerScript._instance.PerkInfo[4])
				{
					randomModel = 5;
				}
				if (randomModel == 5 && !NetworkedGameManagerScript._instance.PerkInfo[5])
				{
					randomModel = 0;
				}
			}
			NetworkModelSkin = randomModel;
		}
		// Done after the model is set, because the texture folder comes from ModelSkin. The index
		// runs from 0 to the folder's asset count minus one.
		NetworkTextureSkin = UnityEngine.Random.Range(0, Resources.LoadAll(RevealTexturePathByModel(ModelSkin)).Length);
		NetworkSunglassesSync = sunglasses;
	}

	[Command]
	public void CmdRequestDoorOpen(uint door)
	{
		NetworkIdentity.spawned[door].GetComponent<DoorScript>().InteractWithDoor();
	}

	[Command]
	public void CmdUseInteractScript(uint item)
	{
		NetworkIdentity.spawned[item].GetComponent<InteractScriptNet>().StartInteraction();
	}

	/// <summary>
	/// Relayed to all clients. Only the receiver's own client adds the ammo, in
	/// ReceiveAmmoFromPlayer.
	/// </summary>
	[Command]
	public void CmdTransferAmmoToPlayer(uint playerId, string typeOf, int amount)
	{
		CallRpcReceiveAmmoFromPlayer(playerId, typeOf, amount);
	}

	[ClientRpc]
	private void RpcReceiveAmmoFromPlayer(uint playerId, string typeOf, int amount)
	{
		// Runs on the sender's object, so OperativeName is the name of the player who gave the
		// ammo.
		NetworkIdentity.spawned[playerId].GetComponent<PlayerHumanScript>().ReceiveAmmoFromPlayer(typeOf, amount, base.OperativeName);
	}

	/// <summary>
	/// Every client receives the call, but only the owner of the target player adds ammo and sees
	/// the hint. Unknown ammo types add ammo with an empty name.
	/// </summary>
	public void ReceiveAmmoFromPlayer(string typeOf, int amount, string name)
	{
		if (!base.isLocalPlayer)
		{
			return;
		}
		wpnmgr.AddAmmunition(amount, typeOf);
		string ammoName = "";
		switch (typeOf)
		{
		case "9mm":
			ammoName = UITextLocScript.GetLocalizationText("hints", true)[8];
			break;
		case "762x51":
			ammoName = UITextLocScript.GetLocalizationText("hints", true)[9];
			break;
		case "shells":
			ammoName = UITextLocScript.GetLocalizationText("hints", true)[10];
			break;
		case ".50":
			ammoName = UITextLocScript.GetLocalizationText("hints", true)[8];
			break;
		}
		// The hint reads giver name, localized text 7, amount, then ammo name, for example "Name
		// text 12 9mm-name.".
		GameCanvasScript._instance.Hint(string.Format("{2} {3} {1} {0}.", ammoName, amount, name, UITextLocScript.GetLocalizationText("hints", true)[7]));
	}

	/// <summary>
	/// Hook for SyncCurrentItemId. It hides the old item's attributes, stores the new id on pure
	/// clients, then shows exactly one held-item object.
	/// </summary>
	public void OnSyncCurrentItemIdChange(int newitemid)
	{
		// This reads the field before it is overwritten, so it still points at the previous item.
		if (ItemAttributesId[SyncCurrentItemId] != null)
		{
			ItemAttributesId[SyncCurrentItemId].SetActive(false);
		}
		if (!base.isServer)
		{
			NetworkSyncCurrentItemId = newitemid;
		}
		foreach (GameObject itemObject in IdItemObjects)
		{
			if (itemObject != null)
			{
				itemObject.SetActive(false);
			}
		}
		if (IdItemObjects[newitemid] != null)
		{
			IdItemObjects[newitemid].SetActive(true);
		}
		// Attribute objects are shown only on remote copies, never on the owner's own player.
		if (ItemAttributesId[newitemid] != null && !base.isLocalPlayer)
		{
			ItemAttributesId[newitemid].SetActive(true);
		}
	}

	[Command]
	public void CmdDestroyPickedItem(uint item)
	{
		NetworkServer.Destroy(NetworkIdentity.spawned[item].gameObject);
	}

	/// <summary>
	/// Empties the picked-up weapon item on the server and gives it an upward impulse of 40.
	/// </summary>
	[Command]
	public void CmdUnloadWeaponItem(uint item)
	{
		NetworkIdentity.spawned[item].GetComponent<PickupItemScript>().NetworkAmmoIn = 0;
		NetworkIdentity.spawned[item].GetComponent<Rigidbody>().AddForce(Vector3.up * 40f, ForceMode.Impulse);
	}

	/// <summary>
	/// id 0 spawns a Flare and id 1 a Flashbang, half a unit in front of and above the player. A
	/// drop value of 0 throws it with impulse 125 and spin; any other drop lets it fall.
	/// </summary>
	[Command]
	public void CmdSpawnThrowable(Vector3 rot, int drop, int id)
	{
		GameObject throwable = null;
		switch (id)
		{
		case 0:
			throwable = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Flare"));
			break;
		case 1:
			throwable = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Flashbang"));
			break;
		}
		throwable.transform.position = base.transform.position + base.transform.forward * 0.5f + base.transform.up * 0.5f;
		throwable.transform.rotation = Quaternion.Euler(rot);
		if (drop == 0)
		{
			throwable.GetComponent<Rigidbody>().AddForce(Quaternion.Euler(rot) * Vector3.forward * 125f, ForceMode.Impulse);
			throwable.GetComponent<Rigidbody>().AddTorque(rot * 75f, ForceMode.Impulse);
		}
		// Spawned after its forces are applied, so the network copy starts with that state.
		NetworkServer.Spawn(throwable);
	}

	public override void PlaySound(int clip)
	{
		base.PlaySound(clip);
		if (clip == 22 || clip == 6 || clip == 2)
		{
			PlayerMuzzleFlash.Play();
		}
	}

	public void WeaponOnAimToggled(bool isAiming)
	{
		playerANIM.SetBool("isAiming", isAiming);
	}

	/// <summary>
	/// Client entry point for drops; the server does the actual work in DropSpecificItem.
	/// </summary>
	[Command]
	private void CmdDropSpecificItem(int itemId, Vector3 rot, int ammoIn)
	{
		DropSpecificItem(itemId, rot, ammoIn);
	}

	/// <summary>
	/// Server side. Ids outside IdItemObjects are ignored. The item is created from the manager's
	/// registered prefabs, thrown with impulse 175, and gets its ammo before it is spawned, so the
	/// ammo goes out with the new object.
	/// </summary>
	private void DropSpecificItem(int itemId, Vector3 rot, int ammoIn)
	{
		if (itemId < 0 || itemId >= IdItemObjects.Length)
		{
			return;
		}
		GameObject item = UnityEngine.Object.Instantiate(NetworkedGameManagerScript._instance.registeredItems[itemId]);
		item.transform.position = base.transform.position + base.transform.forward * 0.5f + base.transform.up * 0.5f;
		item.transform.rotation = Quaternion.Euler(rot);
		item.GetComponent<Rigidbody>().AddForce(Quaternion.Euler(rot) * Vector3.forward * 175f, ForceMode.Impulse);
		item.GetComponent<Rigidbody>().AddTorque(rot * 75f, ForceMode.Impulse);
		item.GetComponent<PickupItemScript>().NetworkAmmoIn = ammoIn;
		NetworkServer.Spawn(item);
	}

	/// <summary>
	/// Each call takes a random 2.5 to 10 points; the Fox model loses none.
	/// </summary>
	public void TakeMentalHealth()
	{
		if (ModelSkin != (int)PlayerModel.Fox)
		{
			MentalHealth -= UnityEngine.Random.Range(2.5f, 10f);
		}
	}

	/// <summary>
	/// Turns off the object that holds the free-look camera script.
	/// </summary>
	public void UselessVoidToDeactivateCamera()
	{
		freelookscr.gameObject.SetActive(false);
	}

	/// <summary>
	/// Moves the player to a fixed point in the world.
	/// </summary>
	public void UselessVoidToTeleportToEndingPoint()
	{
		base.transform.position = new Vector3(-24.7f, 4.1f, 227.5f);
	}

	/// <summary>
	/// Sends the weapon manager's current animation weapon id as the held item, so other peers show
	/// the same item.
	/// </summary>
	public void WeaponChange()
	{
		WeaponManager objectWeapon = GetComponentInChildren<WeaponManager>();
		CallCmdChangeCurrentItem(objectWeapon.animWeapon);
	}

	/// <summary>
	/// Drops the current item in the direction the player is looking, using the free-look mouse
	/// rotation.
	/// </summary>
	public void WeaponDrop(int ammoIn)
	{
		WeaponManager objectWeapon = GetComponentInChildren<WeaponManager>();
		CallCmdDropSpecificItem(objectWeapon.animWeapon, GetComponentInChildren<FreelookScript>().MouseRotation, ammoIn);
	}

	/// <summary>
	/// Stops ids that would index past either item array in the hook.
	/// </summary>
	[Command]
	private void CmdChangeCurrentItem(int item)
	{
		if (item < 0 || item >= IdItemObjects.Length || item >= ItemAttributesId.Length)
		{
			return;
		}
		NetworkSyncCurrentItemId = item;
	}

	/// <summary>
	/// Sends the local lobby player's net id, not this player's, because the escape flag is stored
	/// on the lobby object.
	/// </summary>
	public void PlayerEscaped()
	{
		CallCmdPlayerEscaped(NetworkedGameManagerScript._instance.localLobbyPlayer.netId);
	}

	/// <summary>
	/// Marks the lobby player as escaped and then tells the game manager, passing this player's
	/// object.
	/// </summary>
	[Command]
	public void CmdPlayerEscaped(uint lobbyId)
	{
		NetworkIdentity.spawned[lobbyId].GetComponent<LobbyPlayerScript>().NetworkEscaped = true;
		NetworkedGameManagerScript._instance.PlayerHasEscaped(base.gameObject);
	}

	/// <summary>
	/// Gravity and input only run for the owner. Jump state runs on every peer, so the grounded
	/// animation stays in step.
	/// </summary>
	public override void Update()
	{
		if (base.isLocalPlayer)
		{
			ProceedGravity();
		}
		ProceedJumpMechanics();
		// The server lets health above 100 fall back toward 100 over time. Starting at 150 at 60
		// fps, t is about 0.00067, so the first frame removes about 0.03. Dog keeps its overheal.
		if (base.isServer && PlayerHealth > 100f && ModelSkin != (int)PlayerModel.Dog)
		{
			NetworkPlayerHealth = Mathf.Lerp(PlayerHealth, 100f, Time.deltaTime * 0.04f);
		}
		// Crouch handling runs after base.Update, so while crouching its speed replaces whatever
		// the base set.
		base.Update();
		if (base.isLocalPlayer)
		{
			if (!PauseScript._isPaused && lockStates <= 0)
			{
				ProceedCrouching();
			}
			playerANIM.SetInteger("TypeOfITemCarrying", GetComponentInChildren<WeaponManager>().animWeapon);
			// MentalMeltdown stops this from starting again while one is running, and a
			// knocked-out player never melts down.
			if (MentalHealth <= 0f && !MentalMeltdown && !KnockedOut)
			{
				MentalHealthDepleted();
			}
			// With CheatMode set, holding F7 and pressing F8 empties mental health at once.
			if (Input.GetKeyDown(KeyCode.F8) && Input.GetKey(KeyCode.F7) && SettingsManagerScript.CheatMode)
			{
				MentalHealth = 0f;
			}
			// Holding J and pressing F8 hides the spookster object.
			if (Input.GetKeyDown(KeyCode.F8) && Input.GetKey(KeyCode.J))
			{
				spookster.SetActive(false);
			}
		}
	}

	/// <summary>
	/// inAirCheckOnceBool marks the player as airborne, so the landing code runs once per fall or
	/// jump.
	/// </summary>
	private void ProceedJumpMechanics()
	{
		if (charCC.isGrounded)
		{
			// Landing. The owner starts the 0.2 s jump cooldown and is damaged for hard falls.
			if (inAirCheckOnceBool)
			{
				inAirCheckOnceBool = false;
				playerANIM.SetBool("isGrounded", true);
				if (base.isLocalPlayer)
				{
					JumpCooldown = 0.2f;
					// Falls faster than 9.8 cause damage of 3.8 times the speed: landing at -12
					// sends 45.6.
					if (movement.y < -9.8f)
					{
						CallCmdCallHurtPlayer(movement.y * -3.8f, base.netId);
					}
				}
			}
			// Jumps need the owner, no cooldown, no pause and no lock. The airborne flag is set
			// here, so the next grounded frame counts as a landing.
			if (Input.GetButtonDown("Jump") && base.isLocalPlayer && JumpCooldown <= 0f && !PauseScript._isPaused && lockStates <= 0)
			{
				movement.y = jumpstr;
				playerANIM.SetBool("isGrounded", false);
				inAirCheckOnceBool = true;
			}
			if (JumpCooldown > 0f)
			{
				JumpCooldown -= Time.deltaTime;
			}
		}
		else if (!inAirCheckOnceBool && movement.y < -4f)
		{
			// Only a fall faster than 4 counts as airborne, so small steps off ledges do not
			// trigger the landing code.
			inAirCheckOnceBool = true;
			playerANIM.SetBool("isGrounded", false);
		}
	}

	/// <summary>
	/// Crouching lasts while the button is held: press lowers the controller and stops running,
	/// release restores DefaultHeight.
	/// </summary>
	private void ProceedCrouching()
	{
		if (Input.GetButtonDown("Crouch"))
		{
			isRunning = false;
			isCrouching = true;
			charCC.height = CrouchHeight;
			playerANIM.SetBool("Crouching", true);
		}
		if (Input.GetButtonUp("Crouch"))
		{
			isCrouching = false;
			charCC.height = DefaultHeight;
			playerANIM.SetBool("Crouching", false);
		}
		// Crouch speed is set again every frame, with SpeedMultiplier applied.
		if (isCrouching)
		{
			_currentSpeed = CrouchSpeed * SpeedMultiplier;
		}
	}

	/// <summary>
	/// Mouse players are fully shocked and stunned with extra sway. All other models get a quarter
	/// of that.
	/// </summary>
	public override void StunPlayer()
	{
		if (ModelSkin == (int)PlayerModel.Mouse)
		{
			freelookscr.ShockValue = 1f;
			freelookscr.StunValue = 1f;
			freelookscr.HurtSwayAdd(60f);
		}
		else
		{
			freelookscr.AddShock(0.25f);
			freelookscr.StunValue = 0.25f;
		}
	}

	/// <summary>
	/// Relayed to all clients so that peers other than the shooter draw the holes.
	/// </summary>
	[Command]
	public void CmdCreateBulletHoles(int amount, float spread)
	{
		CallRpcCreateBulletHoles(amount, spread);
	}

	/// <summary>
	/// The shooter's own client returns at once. Each pellet is cast up to 50 units from the last
	/// synced bone, starting 0.2 ahead of it. Hits on bots or players make no hole.
	/// </summary>
	[ClientRpc]
	private void RpcCreateBulletHoles(int amount, float spread)
	{
		if (base.isLocalPlayer)
		{
			return;
		}
		RaycastHit hitInfo;
		// Spread is scaled down by 65. For example, a spread of 13 lets each pellet stray up to
		// 0.2 along the up and right axes.
		float deviation = spread / 65f;
		for (int i = 0; i < amount; i++)
		{
			Vector3 direction = YRotationCube.forward + YRotationCube.up * UnityEngine.Random.Range(-deviation, deviation) + YRotationCube.right * UnityEngine.Random.Range(-deviation, deviation);
			if (Physics.Raycast(SyncBones[SyncBones.Length - 1].position + SyncBones[SyncBones.Length - 1].forward * 0.2f, direction, out hitInfo, 50f, PlayerMask) && !hitInfo.collider.GetComponent<BotScript>() && !hitInfo.collider.GetComponent<PlayerScript>())
			{
				GameObject bulletHole = UnityEngine.Object.Instantiate((GameObject)Resources.Load("Bullethole"));
				bulletHole.transform.parent = hitInfo.collider.transform;
				bulletHole.transform.position = hitInfo.point;
				bulletHole.transform.rotation = Quaternion.LookRotation(-hitInfo.normal);
				// The hole faces into the surface, so a local move of -0.08 along z pulls it back
				// out of the surface. It is attached to the hit collider and removed after 20
				// seconds.
				bulletHole.transform.Translate(0f, 0f, -0.08f, Space.Self);
				UnityEngine.Object.Destroy(bulletHole, 20f);
			}
		}
	}

	private void MirrorProcessed()
	{
	}

	/// <summary>
	/// The synced setters share one pattern: on a host, the hook runs at once under
	/// syncVarHookGuard, so a hook that writes the property does not run again, and SetSyncVar then
	/// stores the value and marks its dirty bit. Each bit must match the mask tested in OnSerialize
	/// and OnDeserialize.
	/// </summary>
	public PlayerClass NetworkcurrentClass
	{
		get
		{
			return currentClass;
		}
		set
		{
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				OnIntClassChange(value);
				base.syncVarHookGuard = false;
			}
			SetSyncVar(value, ref currentClass, 16uL);
		}
	}

	public int NetworkSyncCurrentItemId
	{
		get
		{
			return SyncCurrentItemId;
		}
		set
		{
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				OnSyncCurrentItemIdChange(value);
				base.syncVarHookGuard = false;
			}
			SetSyncVar(value, ref SyncCurrentItemId, 32uL);
		}
	}

	public bool NetworknightVisionGogglesEquiped
	{
		get
		{
			return nightVisionGogglesEquiped;
		}
		set
		{
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				OnNightVisionGogglesEquipedChange(value);
				base.syncVarHookGuard = false;
			}
			SetSyncVar(value, ref nightVisionGogglesEquiped, 64uL);
		}
	}

	public bool NetworkHelmetFlashlightEnabled
	{
		get
		{
			return HelmetFlashlightEnabled;
		}
		set
		{
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				OnHelmetFlashlightEnabledChange(value);
				base.syncVarHookGuard = false;
			}
			SetSyncVar(value, ref HelmetFlashlightEnabled, 128uL);
		}
	}

	public int NetworkModelSkin
	{
		get
		{
			return ModelSkin;
		}
		set
		{
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				OnModelSkinChanged(value);
				base.syncVarHookGuard = false;
			}
			SetSyncVar(value, ref ModelSkin, 256uL);
		}
	}

	public int NetworkTextureSkin
	{
		get
		{
			return TextureSkin;
		}
		set
		{
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				OnTextureSkinChanged(value);
				base.syncVarHookGuard = false;
			}
			SetSyncVar(value, ref TextureSkin, 512uL);
		}
	}

	public bool NetworkSunglassesSync
	{
		get
		{
			return SunglassesSync;
		}
		set
		{
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				OnSunglassesSyncChanged(value);
				base.syncVarHookGuard = false;
			}
			SetSyncVar(value, ref SunglassesSync, 1024uL);
		}
	}

	/// <summary>
	/// Each Invoke... method unpacks a command's arguments in the order its Call... method wrote
	/// them, and refuses to run when no server is active.
	/// </summary>
	protected static void InvokeCmdCmdToggleNightVisionGoggles(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdToggleNightVisionGoggles called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdToggleNightVisionGoggles(reader.ReadBoolean());
		}
	}

	protected static void InvokeCmdCmdToggleHelmetFlashlight(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdToggleHelmetFlashlight called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdToggleHelmetFlashlight(reader.ReadBoolean());
		}
	}

	protected static void InvokeCmdCmdPlayerCreateCorpse(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdPlayerCreateCorpse called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdPlayerCreateCorpse(reader.ReadPackedUInt32());
		}
	}

	protected static void InvokeCmdCmdPlayerCreateProp(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdPlayerCreateProp called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdPlayerCreateProp(reader.ReadString(), reader.ReadPackedUInt32());
		}
	}

	protected static void InvokeCmdCmdLoseInventory(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdLoseInventory called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdLoseInventory(GeneratedNetworkCode._ReadArrayInt32_None(reader));
		}
	}

	protected static void InvokeCmdCmdHumanPlayerReady(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdHumanPlayerReady called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdHumanPlayerReady(reader.ReadPackedInt32(), reader.ReadBoolean(), reader.ReadPackedInt32());
		}
	}

	protected static void InvokeCmdCmdRequestDoorOpen(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdRequestDoorOpen called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdRequestDoorOpen(reader.ReadPackedUInt32());
		}
	}

	protected static void InvokeCmdCmdUseInteractScript(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdUseInteractScript called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdUseInteractScript(reader.ReadPackedUInt32());
		}
	}

	protected static void InvokeCmdCmdTransferAmmoToPlayer(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdTransferAmmoToPlayer called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdTransferAmmoToPlayer(reader.ReadPackedUInt32(), reader.ReadString(), reader.ReadPackedInt32());
		}
	}

	protected static void InvokeCmdCmdDestroyPickedItem(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdDestroyPickedItem called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdDestroyPickedItem(reader.ReadPackedUInt32());
		}
	}

	protected static void InvokeCmdCmdUnloadWeaponItem(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdUnloadWeaponItem called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdUnloadWeaponItem(reader.ReadPackedUInt32());
		}
	}

	protected static void InvokeCmdCmdSpawnThrowable(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdSpawnThrowable called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdSpawnThrowable(reader.ReadVector3(), reader.ReadPackedInt32(), reader.ReadPackedInt32());
		}
	}

	protected static void InvokeCmdCmdDropSpecificItem(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdDropSpecificItem called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdDropSpecificItem(reader.ReadPackedInt32(), reader.ReadVector3(), reader.ReadPackedInt32());
		}
	}

	protected static void InvokeCmdCmdChangeCurrentItem(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdChangeCurrentItem called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdChangeCurrentItem(reader.ReadPackedInt32());
		}
	}

	protected static void InvokeCmdCmdPlayerEscaped(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdPlayerEscaped called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdPlayerEscaped(reader.ReadPackedUInt32());
		}
	}

	protected static void InvokeCmdCmdCreateBulletHoles(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdCreateBulletHoles called on client.");
		}
		else
		{
			((PlayerHumanScript)obj).CmdCreateBulletHoles(reader.ReadPackedInt32(), reader.ReadSingle());
		}
	}

	/// <summary>
	/// Each Call... method runs the command directly on the server. On a client it packs the
	/// arguments and sends them; Invoke... must read them back in the same order.
	/// </summary>
	public void CallCmdToggleNightVisionGoggles(bool state)
	{
		if (base.isServer)
		{
			CmdToggleNightVisionGoggles(state);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.Write(state);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdToggleNightVisionGoggles", networkWriter, 0);
	}

	public void CallCmdToggleHelmetFlashlight(bool state)
	{
		if (base.isServer)
		{
			CmdToggleHelmetFlashlight(state);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.Write(state);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdToggleHelmetFlashlight", networkWriter, 0);
	}

	public void CallCmdPlayerCreateCorpse(uint sentID)
	{
		if (base.isServer)
		{
			CmdPlayerCreateCorpse(sentID);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedUInt32(sentID);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdPlayerCreateCorpse", networkWriter, 0);
	}

	public void CallCmdPlayerCreateProp(string path, uint playerid)
	{
		if (base.isServer)
		{
			CmdPlayerCreateProp(path, playerid);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.Write(path);
		networkWriter.WritePackedUInt32(playerid);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdPlayerCreateProp", networkWriter, 0);
	}

	public void CallCmdLoseInventory(int[] wpns)
	{
		if (base.isServer)
		{
			CmdLoseInventory(wpns);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		GeneratedNetworkCode._WriteArrayInt32_None(networkWriter, wpns);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdLoseInventory", networkWriter, 0);
	}

	public void CallCmdHumanPlayerReady(int model, bool sunglasses, int cls)
	{
		if (base.isServer)
		{
			CmdHumanPlayerReady(model, sunglasses, cls);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedInt32(model);
		networkWriter.Write(sunglasses);
		networkWriter.WritePackedInt32(cls);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdHumanPlayerReady", networkWriter, 0);
	}

	public void CallCmdRequestDoorOpen(uint door)
	{
		if (base.isServer)
		{
			CmdRequestDoorOpen(door);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedUInt32(door);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdRequestDoorOpen", networkWriter, 0);
	}

	public void CallCmdUseInteractScript(uint item)
	{
		if (base.isServer)
		{
			CmdUseInteractScript(item);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedUInt32(item);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdUseInteractScript", networkWriter, 0);
	}

	public void CallCmdTransferAmmoToPlayer(uint playerId, string typeOf, int amount)
	{
		if (base.isServer)
		{
			CmdTransferAmmoToPlayer(playerId, typeOf, amount);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedUInt32(playerId);
		networkWriter.Write(typeOf);
		networkWriter.WritePackedInt32(amount);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdTransferAmmoToPlayer", networkWriter, 0);
	}

	public void CallCmdDestroyPickedItem(uint item)
	{
		if (base.isServer)
		{
			CmdDestroyPickedItem(item);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedUInt32(item);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdDestroyPickedItem", networkWriter, 0);
	}

	public void CallCmdUnloadWeaponItem(uint item)
	{
		if (base.isServer)
		{
			CmdUnloadWeaponItem(item);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedUInt32(item);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdUnloadWeaponItem", networkWriter, 0);
	}

	public void CallCmdSpawnThrowable(Vector3 rot, int drop, int id)
	{
		if (base.isServer)
		{
			CmdSpawnThrowable(rot, drop, id);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.Write(rot);
		networkWriter.WritePackedInt32(drop);
		networkWriter.WritePackedInt32(id);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdSpawnThrowable", networkWriter, 0);
	}

	public void CallCmdDropSpecificItem(int itemId, Vector3 rot, int ammoIn)
	{
		if (base.isServer)
		{
			CmdDropSpecificItem(itemId, rot, ammoIn);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedInt32(itemId);
		networkWriter.Write(rot);
		networkWriter.WritePackedInt32(ammoIn);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdDropSpecificItem", networkWriter, 0);
	}

	public void CallCmdChangeCurrentItem(int item)
	{
		if (base.isServer)
		{
			CmdChangeCurrentItem(item);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedInt32(item);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdChangeCurrentItem", networkWriter, 0);
	}

	public void CallCmdPlayerEscaped(uint lobbyId)
	{
		if (base.isServer)
		{
			CmdPlayerEscaped(lobbyId);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedUInt32(lobbyId);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdPlayerEscaped", networkWriter, 0);
	}

	public void CallCmdCreateBulletHoles(int amount, float spread)
	{
		if (base.isServer)
		{
			CmdCreateBulletHoles(amount, spread);
			return;
		}
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedInt32(amount);
		networkWriter.Write(spread);
		SendCommandInternal(typeof(PlayerHumanScript), "CmdCreateBulletHoles", networkWriter, 0);
	}

	/// <summary>
	/// RPC invokers do the same for client calls and log an error when no client is active.
	/// </summary>
	protected static void InvokeRpcRpcPlayerCreateCorpse(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcPlayerCreateCorpse called on server.");
		}
		else
		{
			((PlayerHumanScript)obj).RpcPlayerCreateCorpse(reader.ReadPackedUInt32());
		}
	}

	protected static void InvokeRpcRpcPlayerCreateProp(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcPlayerCreateProp called on server.");
		}
		else
		{
			((PlayerHumanScript)obj).RpcPlayerCreateProp(reader.ReadString(), reader.ReadPackedUInt32());
		}
	}

	protected static void InvokeRpcRpcPlayerLowHealthMoanPlay(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcPlayerLowHealthMoanPlay called on server.");
		}
		else
		{
			((PlayerHumanScript)obj).RpcPlayerLowHealthMoanPlay(reader.ReadPackedUInt32());
		}
	}

	protected static void InvokeRpcRpcReceiveAmmoFromPlayer(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcReceiveAmmoFromPlayer called on server.");
		}
		else
		{
			((PlayerHumanScript)obj).RpcReceiveAmmoFromPlayer(reader.ReadPackedUInt32(), reader.ReadString(), reader.ReadPackedInt32());
		}
	}

	protected static void InvokeRpcRpcCreateBulletHoles(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcCreateBulletHoles called on server.");
		}
		else
		{
			((PlayerHumanScript)obj).RpcCreateBulletHoles(reader.ReadPackedInt32(), reader.ReadSingle());
		}
	}

	/// <summary>
	/// Each CallRpc... method packs its arguments and sends them to the clients; its InvokeRpc...
	/// method reads them back in the same order.
	/// </summary>
	public void CallRpcPlayerCreateCorpse(uint sentID)
	{
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedUInt32(sentID);
		SendRPCInternal(typeof(PlayerHumanScript), "RpcPlayerCreateCorpse", networkWriter, 0);
	}

	public void CallRpcPlayerCreateProp(string path, uint playerid)
	{
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.Write(path);
		networkWriter.WritePackedUInt32(playerid);
		SendRPCInternal(typeof(PlayerHumanScript), "RpcPlayerCreateProp", networkWriter, 0);
	}

	public void CallRpcPlayerLowHealthMoanPlay(uint networkId)
	{
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedUInt32(networkId);
		SendRPCInternal(typeof(PlayerHumanScript), "RpcPlayerLowHealthMoanPlay", networkWriter, 0);
	}

	public void CallRpcReceiveAmmoFromPlayer(uint playerId, string typeOf, int amount)
	{
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedUInt32(playerId);
		networkWriter.Write(typeOf);
		networkWriter.WritePackedInt32(amount);
		SendRPCInternal(typeof(PlayerHumanScript), "RpcReceiveAmmoFromPlayer", networkWriter, 0);
	}

	public void CallRpcCreateBulletHoles(int amount, float spread)
	{
		NetworkWriter networkWriter = NetworkWriterPool.GetWriter();
		networkWriter.WritePackedInt32(amount);
		networkWriter.Write(spread);
		SendRPCInternal(typeof(PlayerHumanScript), "RpcCreateBulletHoles", networkWriter, 0);
	}

	/// <summary>
	/// Registers every command and RPC by name with its invoker, so that incoming messages reach
	/// the methods above.
	/// </summary>
	static PlayerHumanScript()
	{
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdToggleNightVisionGoggles", InvokeCmdCmdToggleNightVisionGoggles);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdToggleHelmetFlashlight", InvokeCmdCmdToggleHelmetFlashlight);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdPlayerCreateCorpse", InvokeCmdCmdPlayerCreateCorpse);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdPlayerCreateProp", InvokeCmdCmdPlayerCreateProp);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdLoseInventory", InvokeCmdCmdLoseInventory);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdHumanPlayerReady", InvokeCmdCmdHumanPlayerReady);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdRequestDoorOpen", InvokeCmdCmdRequestDoorOpen);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdUseInteractScript", InvokeCmdCmdUseInteractScript);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdTransferAmmoToPlayer", InvokeCmdCmdTransferAmmoToPlayer);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdDestroyPickedItem", InvokeCmdCmdDestroyPickedItem);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdUnloadWeaponItem", InvokeCmdCmdUnloadWeaponItem);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdSpawnThrowable", InvokeCmdCmdSpawnThrowable);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdDropSpecificItem", InvokeCmdCmdDropSpecificItem);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdChangeCurrentItem", InvokeCmdCmdChangeCurrentItem);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdPlayerEscaped", InvokeCmdCmdPlayerEscaped);
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerHumanScript), "CmdCreateBulletHoles", InvokeCmdCmdCreateBulletHoles);
		NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerHumanScript), "RpcPlayerCreateCorpse", InvokeRpcRpcPlayerCreateCorpse);
		NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerHumanScript), "RpcPlayerCreateProp", InvokeRpcRpcPlayerCreateProp);
		NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerHumanScript), "RpcPlayerLowHealthMoanPlay", InvokeRpcRpcPlayerLowHealthMoanPlay);
		NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerHumanScript), "RpcReceiveAmmoFromPlayer", InvokeRpcRpcReceiveAmmoFromPlayer);
		NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerHumanScript), "RpcCreateBulletHoles", InvokeRpcRpcCreateBulletHoles);
	}

	/// <summary>
	/// Writes the seven synced values after the base class's data. The order must match
	/// OnDeserialize exactly.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		bool result = base.OnSerialize(writer, forceAll);
		// A full write sends every value and always reports a change.
		if (forceAll)
		{
			writer.WritePackedInt32((int)currentClass);
			writer.WritePackedInt32(SyncCurrentItemId);
			writer.Write(nightVisionGogglesEquiped);
			writer.Write(HelmetFlashlightEnabled);
			writer.WritePackedInt32(ModelSkin);
			writer.WritePackedInt32(TextureSkin);
			writer.Write(SunglassesSync);
			return true;
		}
		// A delta write sends the dirty mask first, then only the values whose bits are set, so
		// the reader knows which values follow.
		writer.WritePackedUInt64(base.syncVarDirtyBits);
		if ((base.syncVarDirtyBits & 0x10) != 0L)
		{
			writer.WritePackedInt32((int)currentClass);
			result = true;
		}
		if ((base.syncVarDirtyBits & 0x20) != 0L)
		{
			writer.WritePackedInt32(SyncCurrentItemId);
			result = true;
		}
		if ((base.syncVarDirtyBits & 0x40) != 0L)
		{
			writer.Write(nightVisionGogglesEquiped);
			result = true;
		}
		if ((base.syncVarDirtyBits & 0x80) != 0L)
		{
			writer.Write(HelmetFlashlightEnabled);
			result = true;
		}
		if ((base.syncVarDirtyBits & 0x100) != 0L)
		{
			writer.WritePackedInt32(ModelSkin);
			result = true;
		}
		if ((base.syncVarDirtyBits & 0x200) != 0L)
		{
			writer.WritePackedInt32(TextureSkin);
			result = true;
		}
		if ((base.syncVarDirtyBits & 0x400) != 0L)
		{
			writer.Write(SunglassesSync);
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Reads the base class's data first, then the seven values in the order OnSerialize wrote
	/// them. Each value goes to its hook and then to its setter.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
		if (initialState)
		{
			PlayerClass playerClass = (PlayerClass)reader.ReadPackedInt32();
			// The hook runs before the field is set; the hooks that copy the value themselves on
			// pure clients make it visible inside the hook.
			OnIntClassChange(playerClass);
			NetworkcurrentClass = playerClass;
			int num = reader.ReadPackedInt32();
			OnSyncCurrentItemIdChange(num);
			NetworkSyncCurrentItemId = num;
			bool flag = reader.ReadBoolean();
			OnNightVisionGogglesEquipedChange(flag);
			NetworknightVisionGogglesEquiped = flag;
			bool flag2 = reader.ReadBoolean();
			OnHelmetFlashlightEnabledChange(flag2);
			NetworkHelmetFlashlightEnabled = flag2;
			int num2 = reader.ReadPackedInt32();
			OnModelSkinChanged(num2);
			NetworkModelSkin = num2;
			int num3 = reader.ReadPackedInt32();
			OnTextureSkinChanged(num3);
			NetworkTextureSkin = num3;
			bool flag3 = reader.ReadBoolean();
			OnSunglassesSyncChanged(flag3);
			NetworkSunglassesSync = flag3;
			return;
		}
		// Reads the dirty mask and only the values it flags, in the same bit order used by
		// OnSerialize.
		long num4 = (long)reader.ReadPackedUInt64();
		if ((num4 & 0x10L) != 0L)
		{
			PlayerClass playerClass2 = (PlayerClass)reader.ReadPackedInt32();
			OnIntClassChange(playerClass2);
			NetworkcurrentClass = playerClass2;
		}
		if ((num4 & 0x20L) != 0L)
		{
			int num5 = reader.ReadPackedInt32();
			OnSyncCurrentItemIdChange(num5);
			NetworkSyncCurrentItemId = num5;
		}
		if ((num4 & 0x40L) != 0L)
		{
			bool flag4 = reader.ReadBoolean();
			OnNightVisionGogglesEquipedChange(flag4);
			NetworknightVisionGogglesEquiped = flag4;
		}
		if ((num4 & 0x80L) != 0L)
		{
			bool flag5 = reader.ReadBoolean();
			OnHelmetFlashlightEnabledChange(flag5);
			NetworkHelmetFlashlightEnabled = flag5;
		}
		if ((num4 & 0x100L) != 0L)
		{
			int num6 = reader.ReadPackedInt32();
			OnModelSkinChanged(num6);
			NetworkModelSkin = num6;
		}
		if ((num4 & 0x200L) != 0L)
		{
			int num7 = reader.ReadPackedInt32();
			OnTextureSkinChanged(num7);
			NetworkTextureSkin = num7;
		}
		if ((num4 & 0x400L) != 0L)
		{
			bool flag6 = reader.ReadBoolean();
			OnSunglassesSyncChanged(flag6);
			NetworkSunglassesSync = flag6;
		}
	}
}
