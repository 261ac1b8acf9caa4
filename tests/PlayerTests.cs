/*
 * Runs in-process World games with one local human, checking the chosen class, model and loadout
 * at spawn, random class and perk rules, the path from damage through knock-out, revival and
 * death, the health hook, and mental meltdown. Each test starts from World.Play with its own
 * game-manager settings.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// Reads a GameObject field of a component by reflection, private ones included.
    /// </summary>
    static GameObject Child(Component c, string field) => World.Field<GameObject>(c, field);

    [Fact]
    public void ThePlayerSpawnsAtAStartPositionWithTheChosenClassModelAndLoadout()
    {
        PlayerHumanScript player = World.Play(m =>
        {
            SettingsManagerScript.selectedPlayerClass = PlayerHumanScript.PlayerClass.Medic;
            SettingsManagerScript.selectedPlayerModel = PlayerHumanScript.PlayerModel.Bunny;
            SettingsManagerScript.Sunglasses = SettingsManagerScript.FirstAidsForMedic = true;
        });
        Assert.Same(player.netIdentity, NetworkServer.connections[0].identity);
        Assert.Contains(NetworkManager.startPositions, p => Vector3.Distance(p.position, player.transform.position) < 2f);
        Assert.Equal(PlayerHumanScript.PlayerClass.Medic, player.currentClass);
        Assert.Equal(2, player.ModelSkin);
        // With Medic and first aids on, the player must have two self revivals, sunglasses, the
        // seven-slot loadout below, and a head texture taken from Skins/Hares.
        Assert.Equal(2, player.selfrevival_lives);
        Assert.True(Child(player, "sunglassesMesh").activeSelf);
        Assert.Equal(new[] { 5, 15, 9, 8, 0, 0, 0 }, player.wpnmgr.GetInventoryWeapons());
        Assert.Contains(player.tempMatrlHead.mainTexture, Resources.LoadAll("Skins/Hares"));
        Assert.Contains("Class: Medic", GUI.ScreenText);
    }

    [Fact]
    public void RandomClassesAndModelsStayWithinTheAllowedOnesAndRandomSettingsChangeTheLoadout()
    {
        PlayerHumanScript player = World.Play(m =>
        {
            m.RandomClass = m.RandomChar = m.RandomSpawns = true;
            // Only class index 1 is allowed, so the random class must be Assault. Only perk index
            // 3 is on, so the last slot must hold weapon 16.
            m.ClassInfo = new[] { false, true, false, false };
            m.PerkInfo = new[] { false, false, false, true, false, false };
        });
        Assert.Equal(PlayerHumanScript.PlayerClass.Assault, player.currentClass);
        Assert.Equal(3, player.ModelSkin);
        Assert.Equal(16, player.wpnmgr.GetInventoryWeapons()[6]);
    }

    [Fact]
    public void DamageHurtsShocksAndKnocksOutThenKillsLeavingACorpseAndTheInventory()
    {
        PlayerHumanScript player = World.Play();
        NetworkedGameManagerScript game = World.Manager;
        // The first hit takes the player from 100 to 70 health and shocks the camera; one stepped
        // frame is needed before the HUD text and the body decal show up.
        game.HurtPlayer(30f, player.netId);
        Assert.Equal(70f, player.PlayerHealth);
        Assert.True(player.freelookscr.ShockValue > 0f);
        World.Step();
        Assert.Contains("Health: 70", GUI.ScreenText);
        Assert.NotNull(player.tempMatrlBody.GetTexture("_DecalTex"));

        // The second hit brings health to 15 and must knock the helmet off and leave a helmet prop
        // in the world.
        game.HurtPlayer(55f, player.netId);
        Assert.False(Child(player, "helmetObj").activeSelf);
        Assert.NotNull(GameObject.Find("HelmetProp(Clone)"));

        // Reaching 0 health knocks the player out without killing them. After reviving they have
        // 30 health and two self revivals.
        game.HurtPlayer(15f, player.netId);
        Assert.True(player.KnockedOut);
        Assert.False(player.DeathBooleanOnce);
        player.RevivePlayer();
        Assert.False(player.KnockedOut);
        Assert.Equal(30f, player.PlayerHealth);
        Assert.Equal(2, player.selfrevival_lives);

        // This counts the non-empty inventory slots so the check below can compare it with the
        // pickups dropped within 2 m of the body.
        int carried = player.wpnmgr.GetInventoryWeapons().Count(id => id != 0);
        // Hits of 30 and 10 take the 30 health past 0, which kills the player and leaves a corpse.
        // On the next frame the game must move to the win screen.
        game.HurtPlayer(30f, player.netId);
        game.HurtPlayer(10f, player.netId);
        Assert.True(player.DeathBooleanOnce);
        Assert.NotNull(GameObject.Find("PlayerCorpse(Clone)"));
        Assert.Equal(carried, Object.FindObjectsOfType<PickupItemScript>().Count(i => Vector3.Distance(i.transform.position, player.transform.position) < 2f));
        World.Step();
        Assert.Equal("WinScreen", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void NoStunSparesTheCameraAndWithoutSelfRevivalsDeathComesAtOnce()
    {
        PlayerHumanScript player = World.Play(m => m.SelfRevivals = false);
        // With NoStun the camera must get no shock. With self revivals off, the 40 and 60 hits
        // reaching 0 must kill the player without a knock-out.
        World.Manager.Networkgamemod = NetworkedGameManagerScript.GameModificator.NoStun;
        World.Manager.HurtPlayer(40f, player.netId);
        Assert.Equal(0f, player.freelookscr.ShockValue);
        World.Manager.HurtPlayer(60f, player.netId);
        Assert.True(player.DeathBooleanOnce);
        Assert.False(player.KnockedOut);
    }

    [Fact]
    public void TheHealthHookSeesTheOldHealthAndHealthOverAHundredDecays()
    {
        PlayerHumanScript player = World.Play();
        player.NetworkPlayerHealth = 60f;
        // The hook must see the old health: going from 100 to 60 gives a hurt sway of 40, checked
        // to one decimal place.
        Assert.Equal(40f, World.Field<float>(player.freelookscr, "hurtSway"), 1);
        player.NetworkPlayerHealth = 150f;
        // Health of 150 must fall over 50 frames (1 s) but must not go below 100.
        World.Step(50);
        Assert.InRange(player.PlayerHealth, 100f, 149.99f);
    }

    [Fact]
    public void MentalMeltdownWithAReloadableWeaponLocksThePlayerUntilOvercome()
    {
        PlayerHumanScript player = World.Play();
        // One call must lower mental health by between 2.5 and 10.
        player.TakeMentalHealth();
        Assert.InRange(player.MentalHealth, 90f, 97.5f);
        player.MentalHealth = 0f;
        World.Step(2);
        // A meltdown at 0 mental health must not lock the player until slot 2 is selected. After
        // that the player is locked once, and the Resist button shows.
        Assert.Equal(0, player.lockStates);
        player.wpnmgr.SelectSlot(2);
        World.Step(2);
        Assert.Equal(1, player.lockStates);
        Assert.Contains("[Resist]", GUI.ScreenText);
        // Clicking Resist must bring mental health back to 100, clear the lock and hide the
        // button.
        GUI.Click("Resist");
        World.Step(3);
        Assert.Equal(100f, player.MentalHealth);
        Assert.Equal(0, player.lockStates);
        Assert.DoesNotContain("[Resist]", GUI.ScreenText);

        SettingsManagerScript.CheatMode = true;
        // With cheat mode on, F8 then F7 must set mental health to 0. After 600 frames (12 s) the
        // player must be knocked out.
        Input.Press("F8");
        Input.Press("F7");
        World.Step();
        Assert.Equal(0f, player.MentalHealth);
        World.Step(600);
        Assert.True(player.KnockedOut);
    }
}
