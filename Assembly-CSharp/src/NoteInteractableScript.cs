using UnityEngine;

/// <summary>
/// Plain data holder for a note; it has no behaviour of its own.
/// </summary>
public class NoteInteractableScript : MonoBehaviour
{
    public string path; //File location.
    public int id; //Position in game manager.
    public bool hint; //Is the note a hint to a scenraio?
}
