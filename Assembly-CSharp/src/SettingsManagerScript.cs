/*
 * Keeps player settings in static fields, loads the stored ones from PlayerPrefs when the first
 * instance wakes, and saves them again from the menu. SetPlayerSettings reads the
 * MenuSettingsScript controls, writes every value to PlayerPrefs, then calls ApplySettings.
 * ApplySettings pushes the values to the local player, the game canvas and the post-processing
 * profile. RestartServerDelay stops the host and starts it again a moment later through
 * StartServerInvoke.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mirror;

/// <summary>
/// Holds settings in static fields so they survive scene changes. The component itself persists as
/// a single instance.
/// </summary>
public class SettingsManagerScript : MonoBehaviour
{
    public static SettingsManagerScript _instance;

    public static int resolutionInt = -1;
    public static int qualityInt = -1;
    public static float FieldOfView = 65f;
    public static float MouseSens = 1f;
    public static float MouseSmooth = 0.02f;
    /// <summary>
    /// maxVolume is a fraction from 0 to 1, matching the division by 100 in SetPlayerSettings.
    /// </summary>
    public static float maxVolume = 0.8f;
    public static bool colorAndBloom = true;
    public static bool motionBlur = false;
    public static bool ambOcclusion = false;
    public static bool vertexLit = false;
    public static bool AutoReload = false;
    public static int UI_type = 0;
    public static string LocStr = "eng";
    public static bool LanguageSelected = false;
    /// <summary>
    /// None of the flags from here to CheatMode is read from or written to PlayerPrefs in this
    /// class, so they keep their values only while the game runs.
    /// </summary>
    public static bool extralife = false;
    public static bool noRespawnDelayBoolean = false;
    public static bool rainbowNicknameBoolean = false;
    public static bool AllClassesNvgBoolean = false;
    public static bool discoLightBoolean = false;
    public static bool ExtraTraining = false;
    public static bool BetterDoorHacking = false;
    public static bool Sunglasses = false;
    public static bool RevolverForRecon = false;
    public static bool FirstAidsForMedic = false;
    public static bool RiflemanLMG = false;
    public static bool MedicShotgunDB = false;
    /// <summary>
    /// These fields have no initializer, so they start as false or 0 until other code sets them.
    /// </summary>
    public static bool Singleplayer;
    public static bool SP_revivals;
    public static bool SP_randItems;
    public static bool SP_randSpawns;
    public static bool SP_gamemods;
    public static int SP_mapSize;
    public static int SP_docsAmount;
    public static int SP_gamemode;
    /// <summary>
    /// ServerLock is the one instance field here, so it lives on this object and not in the shared
    /// static state.
    /// </summary>
    [HideInInspector]
    public bool ServerLock = false;

    public static bool CheatMode;

    public static PlayerHumanScript.PlayerClass selectedPlayerClass = PlayerHumanScript.PlayerClass.Recon;
    public static PlayerHumanScript.PlayerModel selectedPlayerModel = PlayerHumanScript.PlayerModel.Cat;
    public static Color nicknameColor = Color.white;

    private void Awake()
    {
        // Only the first instance loads from PlayerPrefs, so a duplicate in a later scene cannot
        // reload the static values.
        if (_instance == null)
        {
            _instance = this;
            //Stored settings are read back, the current values stand for missing keys
            FieldOfView = PlayerPrefs.GetFloat("player_fov", FieldOfView);
            MouseSens = PlayerPrefs.GetFloat("player_mouse_sens", MouseSens);
            MouseSmooth = PlayerPrefs.GetFloat("player_mouse_smooth", MouseSmooth);
            maxVolume = PlayerPrefs.GetFloat("player_gameVolume", maxVolume);
            // Any stored number other than 1 reads as false. A missing key falls back to the
            // current default, so a default of true gives 1 and stays true.
            colorAndBloom = PlayerPrefs.GetInt("player_colorcor", colorAndBloom ? 1 : 0) == 1;
            motionBlur = PlayerPrefs.GetInt("player_blur", motionBlur ? 1 : 0) == 1;
            ambOcclusion = PlayerPrefs.GetInt("player_ambO", ambOcclusion ? 1 : 0) == 1;
            vertexLit = PlayerPrefs.GetInt("player_vertLit", vertexLit ? 1 : 0) == 1;
            // The stored UI type is taken as it is, with no range check.
            UI_type = PlayerPrefs.GetInt("player_typeUI", UI_type);
            AutoReload = PlayerPrefs.GetInt("player_autoReload", AutoReload ? 1 : 0) == 1;
        }
        else
        {
            // Destroys the duplicate, but DontDestroyOnLoad is still called on it afterwards.
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    public void SetPlayerSettings()
    {
        // MenuSettingsScript.instance must exist here. Every control is read into the statics
        // before any key is written.
        FieldOfView = MenuSettingsScript.instance.fovField.value;
        MouseSens = MenuSettingsScript.instance.mouseSens.value;
        MouseSmooth = MenuSettingsScript.instance.mouseSmooth.value;
        // The slider runs from 0 to 100 and is stored as a fraction, so 80 becomes 0.8.
        maxVolume = MenuSettingsScript.instance.gameVolume.value / 100;
        colorAndBloom = MenuSettingsScript.instance.ColorAndBloom.isOn;
        motionBlur = MenuSettingsScript.instance.MotionBlur.isOn;
        ambOcclusion = MenuSettingsScript.instance.AmbOcclusion.isOn;
        vertexLit = MenuSettingsScript.instance.VertexLit.isOn;
        AutoReload = MenuSettingsScript.instance.AutoReload.isOn;
        UI_type = MenuSettingsScript.instance.ui_mode;
        PlayerPrefs.SetFloat("player_fov", FieldOfView);
        PlayerPrefs.SetFloat("player_mouse_sens", MouseSens);
        PlayerPrefs.SetFloat("player_mouse_smooth", MouseSmooth);
        PlayerPrefs.SetFloat("player_gameVolume", maxVolume);
        // PlayerPrefs has no bool type, so booleans are saved as 1 or 0.
        PlayerPrefs.SetInt("player_colorcor", colorAndBloom ? 1 : 0);
        PlayerPrefs.SetInt("player_blur", motionBlur ? 1 : 0);
        PlayerPrefs.SetInt("player_ambO", ambOcclusion ? 1 : 0);
        PlayerPrefs.SetInt("player_vertLit", vertexLit ? 1 : 0);
        PlayerPrefs.SetInt("player_typeUI", UI_type);
        PlayerPrefs.SetInt("player_autoReload", AutoReload ? 1 : 0);
        // The four colour correction values are saved straight from their sliders. This class does
        // not load them back into any field.
        PlayerPrefs.SetFloat("colorcor_brightness", MenuSettingsScript.instance.cc_brightnessSlider.value);
        PlayerPrefs.SetFloat("colorcor_contrast", MenuSettingsScript.instance.cc_contrastSlider.value);
        PlayerPrefs.SetFloat("colorcor_hue", MenuSettingsScript.instance.cc_hueSlider.value);
        PlayerPrefs.SetFloat("colorcor_satur", MenuSettingsScript.instance.cc_saturationSlider.value);
        // Applying after saving means the live settings match what was just stored.
        ApplySettings();
    }
    private void ApplySettings()
    {
        // With no local player, for example in the menu, the null-conditional skips this call.
        // GameCanvasScript._instance has no such guard.
        NetworkedGameManagerScript._instance.localGamePlayer?.ApplySettings();
        GameCanvasScript._instance.SettingsApplied();
        PostProcessVolume ppv = FindObjectOfType<PostProcessVolume>();
        // Assumes the volume's profile has all four effects. If one is missing, its variable stays
        // null and setting it throws.
        ppv.profile.TryGetSettings(out AmbientOcclusion ao);
        ppv.profile.TryGetSettings(out MotionBlur mb);
        ppv.profile.TryGetSettings(out ColorGrading cg);
        ppv.profile.TryGetSettings(out Bloom bloom);
        ao.enabled.value = ambOcclusion;
        mb.enabled.value = motionBlur;
        cg.enabled.value = colorAndBloom;
        // One toggle drives both colour grading and bloom.
        bloom.enabled.value = colorAndBloom;
    }
    public void RestartServerDelay()
    {
        LobbyNetworkManagerScript._instance.StopHost();
        // The short delay lets StopHost finish before the host starts again.
        Invoke("StartServerInvoke", 0.15f);
    }
    void StartServerInvoke()
    {
        // The reconnect flag is cleared before the new host starts.
        MenuCanvasScript.reconnect = false;
        LobbyNetworkManagerScript._instance.StartHost();
    }
}
