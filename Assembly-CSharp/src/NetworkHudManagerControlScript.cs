using UnityEngine;

/// <summary>
/// Placeholder behaviour whose Start and Update are empty, so attaching it has no effect.
/// </summary>
public class NetworkHudManagerControlScript : MonoBehaviour
{
    // Start is called before the first frame update.
    void Start()
    {
        
    }

    // Update is called once per frame.
    void Update()
    {
        
    }
}
