using UnityEngine;

/// <summary>
/// The main menu screen, drawn with OnGUI, with the state of the connection.
/// </summary>
public class MenuCanvasScript : MonoBehaviour
{
    public static bool reconnect;
    private string status = "";

    public void DisconnectionOccured()
    {
        status = "Disconnected from the server.";
    }

    public void SuccesfulConnectionToServer()
    {
        status = "Connected to the server.";
    }

    void LMCortineStart()
    {
        status = "Loading the lobby...";
    }

    void OnGUI()
    {
        GUILayout.Label("MAIN MENU");
        GUILayout.Label(status);
    }
}
