using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An exit of the map. The escape sequence opens every exit; a living local human who then reaches
/// one escapes.
/// </summary>
public class EndDoorScript : MonoBehaviour
{
    //Exit instance id -> opened
    public static Dictionary<int, bool> endDoorDict = new Dictionary<int, bool>();

    private void OnTriggerEnter(Collider other)
    {
        if (!endDoorDict.TryGetValue(GetInstanceID(), out bool opened) || !opened) { return; }
        PlayerHumanScript human = other.GetComponent<PlayerHumanScript>();
        if (human != null && human.isLocalPlayer && !human.DeathBooleanOnce)
        {
            human.PlayerEscaped();
        }
    }
}
