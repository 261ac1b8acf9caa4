/*
 * Exercises item handling end to end. Each test starts a round with World.Play, drives pickups and
 * the player's server commands, and advances frames with World.Step or World.Until. It then checks
 * scene objects, the inventory and GUI.ScreenText. Pickups are made from the manager's registered
 * prefabs by inventory id and are spawned on the server before their ammunition is set.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

public class ItemTests
{
    static PickupItemScript Spawn(int id, int ammo, Vector3 at)
    {
        GameObject item = Object.Instantiate(World.Manager.registeredItems[id], at, Quaternion.identity);
        NetworkServer.Spawn(item);
        item.GetComponent<PickupItemScript>().NetworkAmmoIn = ammo;
        return item.GetComponent<PickupItemScript>();
    }

    [Fact]
    public void ItemsArePickedUpRefilledShownDroppedAndUnloaded()
    {
        PlayerHumanScript player = World.Play();
        PickupItemScript rifle = Spawn(4, 30, new Vector3(0f, 3f, -5f));
        Assert.True(rifle.PickUpItem(player));
        World.Step();
        // A destroyed Unity object converts to false, so this checks that the pickup was removed
        // once it was taken.
        Assert.False(rifle);
        Assert.Contains(4, player.wpnmgr.GetInventoryWeapons());

        PickupItemScript second = Spawn(4, 20, new Vector3(0f, 3f, -5f));
        Assert.True(second.PickUpItem(player));
        // A second rifle of an id already held is unloaded rather than removed: it stays with 0
        // rounds and can't be taken until the destroy command removes it.
        player.CmdUnloadWeaponItem(second.netId);
        World.Step();
        Assert.True(second);
        Assert.Equal(0, second.AmmoIn);
        Assert.False(second.PickUpItem(player));
        player.CmdDestroyPickedItem(second.netId);
        World.Step();
        Assert.False(second);

        int slot = System.Array.IndexOf(player.wpnmgr.GetInventoryWeapons(), 4);
        player.wpnmgr.SelectSlot(slot);
        Assert.Equal(4, player.SyncCurrentItemId);
        Assert.True(World.Field<GameObject[]>(player, "IdItemObjects")[4].activeSelf);
        player.wpnmgr.DropCurrentItem();
        World.Step();
        Assert.DoesNotContain(4, player.wpnmgr.GetInventoryWeapons());
        // The expected 50 rounds equal the first rifle's 30 plus the 20 unloaded from the second.
        Assert.Contains(Object.FindObjectsOfType<PickupItemScript>(), i => i.inventoryId == 4 && i.AmmoIn == 50);
    }

    [Fact]
    public void ThrowablesAmmunitionGogglesFlashlightPropsAndCollisionSounds()
    {
        PlayerHumanScript player = World.Play();
        player.CmdSpawnThrowable(Vector3.zero, 0, 1);
        Rigidbody flashbang = GameObject.Find("Flashbang(Clone)").GetComponent<Rigidbody>();
        Assert.True(flashbang.velocity.magnitude > 1f);
        // Mirror assigns a non-zero netId when it spawns an object.
        Assert.NotEqual(0u, flashbang.GetComponent<NetworkIdentity>().netId);

        player.CmdTransferAmmoToPlayer(player.netId, "762x51", 40);
        World.Step();
        Assert.Contains("Hint: Operative gave you 40 7.62x51 rounds.", GUI.ScreenText);

        player.CmdToggleNightVisionGoggles(true);
        player.CmdToggleHelmetFlashlight(true);
        Assert.True(World.Field<GameObject>(player, "nightVisionGogglesMesh").activeSelf);
        player.CmdPlayerCreateProp("HelmetProp", player.netId);
        // forward has length 1, so the helmet prop is expected one unit ahead of the player; the
        // same command creates no corpse prop.
        Assert.True(Vector3.Distance(GameObject.Find("HelmetProp(Clone)").transform.position, player.transform.position + player.transform.forward) < 0.01f);
        player.CmdPlayerCreateProp("PlayerCorpse", player.netId);
        Assert.Null(GameObject.Find("PlayerCorpse(Clone)"));

        PickupItemScript dropped = Spawn(1, 0, player.transform.position + new Vector3(0f, 2f, 0f));
        AudioClip collideSfx = World.Field<AudioClip[]>(dropped, "physCollideSfx").Single();
        // The stub clip's length defaults to 0, so it is set to 1 before waiting up to 200 frames
        // for an AudioSource that carries it.
        collideSfx.length = 1f;
        World.Until(() => Object.FindObjectsOfType<AudioSource>().Any(s => s.clip == collideSfx), 200);
    }

    [Fact]
    public void RemotePeersSeeBulletHolesOnTheWallsTheShooterFaces()
    {
        World.Play();
        // The shooter is a second player spawned just above the origin, facing a 10 by 5 by 0.5
        // wall centred 5 units along z; all three holes must be parented to that wall.
        var other = Object.Instantiate((GameObject)Resources.Load("PlayerInstance"), new Vector3(0f, 0.05f, 0f), Quaternion.identity).GetComponent<PlayerHumanScript>();
        NetworkServer.Spawn(other.gameObject);
        var wall = new GameObject("Wall").AddComponent<BoxCollider>();
        wall.transform.position = new Vector3(0f, 1.5f, 5f);
        wall.size = new Vector3(10f, 5f, 0.5f);
        other.CmdCreateBulletHoles(3, 0f);
        Assert.Equal(3, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Bullethole(Clone)" && t.parent == wall.transform));
    }
}
