using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's inventory: seven slots of item ids with their ammunition, the ammunition reserve by
/// type and the current item. Changes of the current item are handed to PlayerHumanScript.
/// </summary>
public class WeaponManager : MonoBehaviour
{
    public int animWeapon;
    public bool HelmetFlashlightEquiped;
    public GameObject HelmetFlashlight;
    //Indexed by item id; null where the item has no weapon model
    [SerializeField]
    private WeaponScript[] weapons;

    private int[] inventory = new int[7];
    private int[] inventoryAmmo = new int[7];
    private int currentSlot;
    private Dictionary<string, int> ammunition = new Dictionary<string, int> { { "9mm", 0 }, { "762x51", 0 }, { "shells", 0 }, { ".50", 0 } };

    //True when the inventory already holds this item, so picking one up only takes its ammunition
    public bool IsWeaponUnloadable(int inventoryId)
    {
        return System.Array.IndexOf(inventory, inventoryId) >= 0;
    }

    public bool AddWeapon(int inventoryId, int ammoIn)
    {
        int slot = System.Array.IndexOf(inventory, inventoryId);
        if (slot >= 0)
        {
            inventoryAmmo[slot] += ammoIn;
            return ammoIn > 0;
        }
        slot = System.Array.IndexOf(inventory, 0);
        if (slot < 0) { return false; }
        inventory[slot] = inventoryId;
        inventoryAmmo[slot] = ammoIn;
        return true;
    }

    public void PresetWeaponAdd(int itemId, int slot, int amount)
    {
        inventory[slot] = itemId;
        inventoryAmmo[slot] = amount;
        if (slot == currentSlot) { SelectSlot(slot); }
    }

    public int[] GetInventoryWeapons()
    {
        return (int[])inventory.Clone();
    }

    public void AddAmmunition(int amount, string typeOf)
    {
        ammunition.TryGetValue(typeOf, out int current);
        ammunition[typeOf] = current + amount;
    }

    public WeaponScript getCurrentWeaponScript()
    {
        return animWeapon >= 0 && animWeapon < weapons.Length ? weapons[animWeapon] : null;
    }

    public void SelectSlot(int slot)
    {
        currentSlot = slot;
        animWeapon = inventory[slot];
        for (int i = 0; i < weapons.Length; i++)
        {
            if (weapons[i] != null) { weapons[i].gameObject.SetActive(i == animWeapon); }
        }
        GetComponentInParent<PlayerHumanScript>()?.WeaponChange();
    }

    public void DropCurrentItem()
    {
        if (animWeapon == 0) { return; }
        GetComponentInParent<PlayerHumanScript>().WeaponDrop(inventoryAmmo[currentSlot]);
        inventory[currentSlot] = 0;
        inventoryAmmo[currentSlot] = 0;
        SelectSlot(currentSlot);
    }

    //The meltdown: unless the player overcomes it within ten seconds, the weapon is turned on its holder
    public void SuicidalInfluence()
    {
        StartCoroutine(SuicidalInfluenceRoutine(GetComponentInParent<PlayerHumanScript>()));
    }

    private IEnumerator SuicidalInfluenceRoutine(PlayerHumanScript player)
    {
        float timer = 10f;
        while (timer > 0f && player.MentalHealth <= 0f)
        {
            timer -= Time.deltaTime;
            yield return null;
        }
        player.lockStates--;
        if (player.MentalHealth <= 0f)
        {
            GameCanvasScript._instance.SwitchQTEScreen(0);
            player.DevVoidKillPlayer();
        }
    }
}
