using UnityEngine;
using Mirror;
using System;

public class PickupItemScript : NetworkBehaviour
{
    public int inventoryId; //The ientfier of the item.
    [SyncVar]
    public int AmmoIn; //Used to transfer ammo among firearms.
    public Vector2Int pickUpSfx_Id = new Vector2Int(11,14);
    [SerializeField]
    private AudioClip[] physCollideSfx;

    //Attempts to pickup the item.
    public bool PickUpItem(PlayerScript player)
    {
        // Checked before AddWeapon, since adding the weapon can change whether it counts as a
        // refill.
        bool usingResource = player.GetComponentInChildren<WeaponManager>().IsWeaponUnloadable(inventoryId); //Prever for refilling instead of destroying.

        if (player.GetComponentInChildren<WeaponManager>().AddWeapon(inventoryId, AmmoIn)) {
            //Delete the object in the world if it isnt a resource.
            if (!usingResource)
                Destroy(this.gameObject);
            // True only when the weapon manager accepted the item.
            return true; //Succesful.
        } else
            return false; //Failed.
    }

    //Play sound upon physically colliding with world.
    void OnCollisionEnter(Collision collision)
    {
        //Play collide sound.
        CustomAudioSourceScript.PlayClipAtPoint(physCollideSfx[UnityEngine.Random.Range(0, physCollideSfx.Length)], transform.position, 0.3f + (collision.impulse.magnitude / 100));
    }

    private void MirrorProcessed()
    {
    }

    public int NetworkAmmoIn
    {
        get
        {
            return AmmoIn;
        }
        set
        {
            SetSyncVar(value, ref AmmoIn, 1uL);
        }
    }
}
