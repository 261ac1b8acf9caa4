/*
 * Asset data for one inventory item: name, prefab, carrying animation, category and whether it can
 * be dropped.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InventoryItem")]
public class InventoryItem : ScriptableObject
{
    public string ItemName;
    public GameObject itemPrefab;
    public enum AnimType
    {
        Hold, Embrace, PointTwoHands,PointOneHand
    }
    public AnimType ItemAnimType;
    public enum ItemType
    {
        Key, RangeWeapon,Medical, Unusable
    }
    public ItemType TypeOfItem;
    /// <summary>
    /// Newly created item assets start out droppable.
    /// </summary>
    public bool isDroppable = true;
}
