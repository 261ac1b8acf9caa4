/*
 * Collects system messages in a list and draws the last five on each GUI pass.
 * SendInfoAboutAddresses adds the loopback address and every non-loopback IPv4 address of this
 * host, each with the active transport's port.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Mirror;

/// <summary>
/// The chat panel: system messages such as the server's addresses and disconnections.
/// </summary>
public class ChatManagerScript : MonoBehaviour
{
    private const int ShownMessages = 5;
    private List<string> messages = new List<string>();

    public void SendInfoAboutAddresses()
    {
        // The port is only known for a Telepathy transport; any other transport shows "?".
        string port = Transport.activeTransport is TelepathyTransport telepathy ? telepathy.port.ToString() : "?";
        WriteMessage("[Server address: 127.0.0.1:" + port + "]");
        foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()).Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)))
        {
            WriteMessage("[Server address: " + ip + ":" + port + "]");
        }
    }

    public void WriteMessage(string message)
    {
        messages.Add(message);
    }

    void OnGUI()
    {
        // With fewer than five messages the skip count is negative, so every message is shown;
        // with eight messages, the first three are skipped.
        foreach (string message in messages.Skip(messages.Count - ShownMessages))
        {
            GUILayout.Label("Chat: " + message);
        }
    }
}
