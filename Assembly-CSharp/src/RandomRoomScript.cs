/*
 * Lets one room prefab be varied during generation. It turns child lights on or off, shows one of
 * its bundle objects chosen by a wrapped index, and swaps wall textures with materials from the
 * current generator. ChangeBundle with 57 and four bundles shows bundle 1. A value of -1, or a
 * room with no bundles, leaves the room unchanged. Each swapped material draws one number from the
 * generator's shared sequence.
 */
using UnityEngine;
using Mirror;

public class RandomRoomScript : MonoBehaviour
{
    [SerializeField] private GameObject[] bundles;
    public MeshCollider roomCollider;
    public void SwitchLights(bool change)
    {
        foreach(Light light in GetComponentsInChildren<Light>())
        {
            light.gameObject.SetActive(change);
        }
    }
    public void ChangeBundle(int change)
    {
        if(change != -1 && bundles.Length != 0)
        {
            foreach (GameObject bundle in bundles)
            {
                bundle.SetActive(false);
            }
            bundles[(int)Mathf.Repeat(change,bundles.Length)].SetActive(true);
        }
    }
    public void PlaceRandomProps()
    {
        if(RandomRoomGenerationScript.inst == null)
        {
            return;
        }
        var inst = RandomRoomGenerationScript.inst;
        if(inst.wallMats.Length != 0)
        {
            foreach (MeshRenderer rend in GetComponentsInChildren<MeshRenderer>())
            {
                if (rend.materials.Length != 0)
                {
                    for (int i = 0; i < rend.materials.Length; i++)
                    {
                        // Only materials whose main texture matches the generator's default
                        // material are swapped.
                        if (rend.materials[i].GetTexture("_MainTex") == inst.defMaterial.GetTexture("_MainTex"))
                        {
                            rend.materials[i].CopyPropertiesFromMaterial(inst.wallMats[inst.GetGenInt(inst.wallMats.Length)]);
                            Debug.Log("WALLS REPLACED!!");
                        }
                    }
                }
            }
        }
    }
}
