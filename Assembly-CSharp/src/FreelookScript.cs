/*
 * Turns mouse input into the local player's yaw and the camera's pitch, then adds a roll-and-pitch
 * wobble from hurt sway and shake. Every effect value decays each frame.
 */
using UnityEngine;

/// <summary>
/// The player's camera: mouse rotation, hurt sway, shock, stun and shake, all easing back over time.
/// </summary>
public class FreelookScript : MonoBehaviour
{
    public Vector3 MouseRotation;
    public float ShockValue;
    public float StunValue;
    private float hurtSway;
    private float shake;

    public void HurtSwayAdd(float amount)
    {
        hurtSway += amount;
    }

    public void AddShock(float amount)
    {
        ShockValue = Mathf.Clamp01(ShockValue + amount);
    }

    public void Shake(float amount)
    {
        shake += amount;
    }

    void Update()
    {
        PlayerScript player = GetComponentInParent<PlayerScript>();
        // Every peer's copy of a player has this script; only the local player's copy drives the
        // view.
        if (player == null || !player.isLocalPlayer) { return; }
        if (!PauseScript._isPaused && player.lockStates <= 0)
        {
            // Stun scales sensitivity: at 0.5 the camera turns half as fast, and at 1 it stops.
            MouseRotation += new Vector3(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X"), 0f) * SettingsManagerScript.MouseSens * (1f - StunValue);
            MouseRotation.x = Mathf.Clamp(MouseRotation.x, -85f, 85f);
        }
        hurtSway = Mathf.Lerp(hurtSway, 0f, Time.deltaTime * 3f);
        shake = Mathf.Lerp(shake, 0f, Time.deltaTime * 3f);
        // Shock and stun fall linearly at 0.2 per second, so a full value of 1 fades in five
        // seconds. Sway and shake instead shrink by a fraction each frame.
        ShockValue = Mathf.MoveTowards(ShockValue, 0f, Time.deltaTime * 0.2f);
        StunValue = Mathf.MoveTowards(StunValue, 0f, Time.deltaTime * 0.2f);
        // The wobble swings about three times a second. A hurt sway of 20 gives an amplitude of 1
        // degree, plus any shake.
        float sway = Mathf.Sin(Time.time * 20f) * (hurtSway * 0.05f + shake);
        player.transform.rotation = Quaternion.Euler(0f, MouseRotation.y, 0f);
        transform.localRotation = Quaternion.Euler(MouseRotation.x + sway, 0f, sway);
    }
}
