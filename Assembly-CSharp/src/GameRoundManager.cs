/*
 * Switches off every lobby camera and, only in Hardcore mode, also hides the third floor object.
 */
using UnityEngine;
using Mirror;

public class GameRoundManager : MonoBehaviour
{
    [SerializeField] GameObject[] lobbycameras;
    [SerializeField] GameObject thirdFloor;

    public void DisableLobbyCamera()
    {
        foreach (GameObject go in lobbycameras) { go.SetActive(false); }
        // Needs the game manager singleton to exist already.
        if (NetworkedGameManagerScript._instance.currentGameMode == NetworkedGameManagerScript.GameMode.Hardcore) 
        thirdFloor.SetActive(false);
    }
}
