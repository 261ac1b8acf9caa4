using UnityEngine;

/// <summary>
/// Plays a clip at a point through a temporary audio source, scaled by the game volume.
/// </summary>
public class CustomAudioSourceScript : MonoBehaviour
{
    public static AudioSource PlayClipAtPoint(AudioClip clip, Vector3 pos, float volume)
    {
        GameObject go = new GameObject("One shot audio");
        go.transform.position = pos;
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume * SettingsManagerScript.maxVolume;
        source.Play();
        Destroy(go, clip != null ? clip.length : 0f);
        return source;
    }
}
