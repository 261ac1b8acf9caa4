using UnityEngine;

/// <summary>
/// Keeps the count of living bots in the map.
/// </summary>
public class BotManagerScript : MonoBehaviour
{
    public int botsAlive;

    void Start()
    {
        botsAlive = FindObjectsOfType<BotScript>().Length;
    }

    public void BotDied()
    {
        botsAlive--;
        Debug.Log("Bot died, " + botsAlive + " left.");
    }
}
