/*
 * Runs in-process World games with one local human, pressing inputs and stepping frames to check
 * jumping, crouching, fall damage, riding a lift, the map camera, and an infected human coming
 * back as a monster with its attacks and its ability.
 */
using Mirror;
using UnityEngine;
using Xunit;

public class MovementTests
{
    [Fact]
    public void GravityJumpCrouchFallDamageTheLiftAndTheMapCamera()
    {
        PlayerHumanScript player = World.Play();
        // World.Fresh leaves the game paused, so it is unpaused here so that input takes effect.
        PauseScript._isPaused = false;
        Assert.True(player.charCC.isGrounded);
        Assert.InRange(player.transform.position.y, 0f, 0.05f);

        Input.Press("Jump");
        // Ten frames are 0.2 s at 0.02 s a frame, and in that time the jump must lift the player
        // above 0.5.
        World.Step(10);
        Assert.True(player.transform.position.y > 0.5f);
        World.Until(() => player.charCC.isGrounded, 100);
        Input.Press("Jump");
        World.Step();
        Assert.True(player.movement.y < 0f);

        // For one frame, crouching halves the controller height to 1 and sets the speed to 1. A
        // frame later, with no new press, the height is back to 2.
        Input.Press("Crouch");
        World.Step();
        Assert.Equal(1f, player.charCC.height);
        Assert.Equal(1f, player._currentSpeed);
        World.Step();
        Assert.Equal(2f, player.charCC.height);

        // A drop from a height of 12 must hurt the player by at least 30 of the starting 100
        // health without killing them.
        player.transform.position = new Vector3(0f, 12f, 0f);
        World.Until(() => player.charCC.isGrounded, 200);
        World.Step();
        Assert.InRange(player.PlayerHealth, 1f, 70f);

        Transform lift = Object.FindObjectOfType<ParentScript>().transform;
        player.transform.position = lift.position;
        // The player standing on the lift must become its child and stay its child on the next
        // frame, so moving the lift up by 5 carries the player up at once.
        World.Step(2);
        Assert.Same(lift, player.transform.parent);
        World.Step();
        Assert.Same(lift, player.transform.parent);
        lift.position += new Vector3(0f, 5f, 0f);
        Assert.InRange(player.transform.position.y, 5f, 5.2f);

        World.Step();
        Transform map = World.Field<GameObject>(player, "navMapCamera").transform;
        // The map camera must sit exactly 41.102 above the player after a frame.
        Assert.Equal(player.transform.position + Vector3.up * 41.102f, map.position);
    }

    [Fact]
    public void AnInfectedDeadHumanComesBackAsAMonsterWithItsAbilities()
    {
        // Infection is on and self revivals are off, so 100 damage makes the human die straight
        // into a monster without being knocked out.
        PlayerHumanScript human = World.Play(m => { m.PlayerInfection = true; m.SelfRevivals = false; });
        PauseScript._isPaused = false;
        Object.Instantiate((GameObject)Resources.Load("PlayerInstance"));
        World.Manager.HurtPlayer(100f, human.netId);
        World.Step(2);
        var monster = (PlayerMonsterScript)World.Manager.localGamePlayer;
        // After two frames the monster must be the connection's identity, the screen must show
        // INFECTED, and no corpse must be left.
        Assert.Same(monster.netIdentity, NetworkServer.connections[0].identity);
        Assert.Contains("INFECTED", GUI.ScreenText);
        Assert.Null(GameObject.Find("PlayerCorpse(Clone)"));

        Input.Press("Mouse1");
        World.Step();
        Assert.NotNull(monster.wpnSource.lastPlayed);
        // An attack must use stamina and set the animator's attack type to a value from 1 to 3.
        Input.Press("Mouse0");
        World.Step();
        Assert.True(monster.StaminaLeft < 96f);
        Assert.InRange(monster.playerANIM.GetInteger("TypeOfAttack"), 1, 3);

        monster.NetworkPlayerHealth = 300f;
        PlayerMonsterScript.localPlayerAbility = 2;
        var abilityTimer = typeof(PlayerMonsterScript).GetField("SpecialAbilityTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // The private ability timer is cleared so the ability can fire at once.
        abilityTimer.SetValue(monster, 0f);
        Input.Press("Mouse1");
        World.Step();
        // Ability 2 must raise 300 health to 450, which is 1.5 times. Using it again with the
        // timer cleared must leave 450, so the effect does not stack.
        Assert.Equal(450f, monster.PlayerHealth);
        Assert.Contains("BERSERK", GUI.ScreenText);
        abilityTimer.SetValue(monster, 0f);
        Input.Press("Mouse1");
        World.Step();
        Assert.Equal(450f, monster.PlayerHealth);

        World.Manager.HurtPlayer(500f, monster.netId);
        Assert.True(monster.DeathBooleanOnce);
    }
}
