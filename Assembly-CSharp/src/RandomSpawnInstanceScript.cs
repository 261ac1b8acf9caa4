using UnityEngine;

/// <summary>
/// It has no behaviour of its own.
/// </summary>
public class RandomSpawnInstanceScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
