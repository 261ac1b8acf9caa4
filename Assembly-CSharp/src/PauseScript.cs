/*
 * Toggles a pause menu from the Cancel button once the game has started, and sets the cursor from
 * the pause flag every frame. The static _isPaused starts true, so the cursor stays free until the
 * first toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseScript : MonoBehaviour
{
    public static bool _isPaused = true;

    [SerializeField]
    GameObject pauseMenu;

    // Update is called once per frame.
    void Update()
    {
        //Pause menu input checker.
        if (Input.GetButtonDown("Cancel") && NetworkedGameManagerScript._instance.GameHasStarted)
            Continue();

        // The cursor locks only when unpaused and lockStates is not above zero; with no local
        // player, the null-conditional comparison is false and so never blocks locking.
        Cursor.lockState = !_isPaused && !(NetworkedGameManagerScript._instance.localGamePlayer?.lockStates > 0) ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = _isPaused || NetworkedGameManagerScript._instance.localGamePlayer?.lockStates > 0;
    }

    //Disconnects the player from the game server.
    public void DisconnectFromServer()
    {
        LobbyNetworkManagerScript._instance.DisconnectFromGame();
    }

    //Player kills themseleves if stuck.
    public void Suicide()
    {
        if (NetworkedGameManagerScript._instance.localGamePlayer != null) {
            if (NetworkedGameManagerScript._instance.localGamePlayer.GetComponent<PlayerHumanScript>()) {
                // A human player dies by having MentalHealth zeroed.
                NetworkedGameManagerScript._instance.localGamePlayer.GetComponent<PlayerHumanScript>().MentalHealth = 0;
            } else {
                NetworkedGameManagerScript._instance.localGamePlayer.GetComponent<PlayerScript>().DevVoidKillPlayer();
            }
        }
            
        Continue();
    }

    //Closes the pause menu.
    public void Continue()
    {
        // Flips rather than clears the flag, so one call both opens and closes the menu.
        _isPaused = !_isPaused;
        pauseMenu.SetActive(_isPaused);
    }
}
