using UnityEngine;
using Mirror;

public class GamePlayerScript : NetworkBehaviour
{
    public void PlayerReady( bool hardcoreCorrect )
    {
        //Instantiates player at a start position and hands the connection over to it
        GameObject pinstance = Instantiate(Resources.Load("PlayerInstance"), NetworkManager.singleton.GetStartPosition().position, Quaternion.identity) as GameObject;
        // The new instance becomes the connection's player before this object is destroyed, so the
        // connection never lacks a player object.
        NetworkServer.ReplacePlayerForConnection(gameObject.GetComponent<NetworkIdentity>().connectionToClient, pinstance);
        NetworkServer.Destroy(gameObject);
    }
}
