using UnityEngine;

/// <summary>
/// The weapon model held in the player's hands.
/// </summary>
public class WeaponScript : MonoBehaviour
{
    public bool Reloadable;
}
