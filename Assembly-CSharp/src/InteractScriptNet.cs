/*
 * Runs a one-shot interaction picked by the task field. Picking up a document counts it in the
 * game manager and removes the networked object. Defusing a bomb tells the manager and hides the
 * listed objects on every client. All other tasks only use up the single interaction.
 */
using UnityEngine;
using Mirror;

public class InteractScriptNet : NetworkBehaviour
{
    public enum InteractTask
    { GasolinePickup, GeneratorStart, DocumentPickup, ClearanceLevelAddition, ElevatorButton,DemoSquadBomb };

    public InteractTask task;

    [SyncVar]
    public int clearaceLevel;

    [SerializeField] GameObject[] specObjs;

    /// <summary>
    /// Set after the first call whatever the task, so each object handles at most one interaction.
    /// </summary>
    bool active = false;

    public virtual void StartInteraction()
    {
        if (active) { return; }

        switch (task)
        {
            case InteractTask.GasolinePickup:
                break;
            case InteractTask.GeneratorStart:
                break;
            case InteractTask.DocumentPickup:

                //Count number of documents
                NetworkedGameManagerScript._instance.AddDocument();

                //Destroy object
                NetworkServer.Destroy(gameObject);

                break;
            case InteractTask.ClearanceLevelAddition:
                break;
            case InteractTask.ElevatorButton:
                break;
            case InteractTask.DemoSquadBomb:

                //Defuse
                NetworkedGameManagerScript._instance.DS_DefuseCharge();
                // Sent from the server, this disables specObjs on each connected client.
                RpcDSDefused();
                break;

        }
        active = true;
    }

    [ClientRpc]
    void RpcDSDefused()
    {
        foreach (GameObject obj in specObjs)
        {
            obj.SetActive(false);
        }
    }
}
