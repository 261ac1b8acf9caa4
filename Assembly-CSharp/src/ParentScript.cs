/*
 * Makes the local player ride along with this object: entering its trigger parents the player
 * here, and exiting returns it to the scene root.
 */
using UnityEngine;
using Mirror;

public class ParentScript : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player" && other.GetComponent<NetworkIdentity>().isLocalPlayer) {
            other.transform.SetParent(transform);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Player" && other.GetComponent<NetworkIdentity>().isLocalPlayer) {
            other.transform.SetParent(null);
        }
    }
}
