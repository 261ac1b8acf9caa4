/*
 * Holds the settings menu's sliders and toggles and fills them from the stored values when the
 * menu wakes. The static instance lets other code reach these controls.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings menu's controls, which SettingsManagerScript reads when settings are stored.
/// </summary>
public class MenuSettingsScript : MonoBehaviour
{
    public static MenuSettingsScript instance;

    public Slider fovField;
    public Slider mouseSens;
    public Slider mouseSmooth;
    public Slider gameVolume;
    public Toggle ColorAndBloom;
    public Toggle MotionBlur;
    public Toggle AmbOcclusion;
    public Toggle VertexLit;
    public Toggle AutoReload;
    public int ui_mode;
    public Slider cc_brightnessSlider;
    public Slider cc_contrastSlider;
    public Slider cc_hueSlider;
    public Slider cc_saturationSlider;

    //The controls open showing the settings in use
    void Awake()
    {
        instance = this;
        fovField.value = SettingsManagerScript.FieldOfView;
        mouseSens.value = SettingsManagerScript.MouseSens;
        mouseSmooth.value = SettingsManagerScript.MouseSmooth;
        // The volume is kept as 0 to 1 but shown as a percentage, so 0.75 appears as 75.
        gameVolume.value = SettingsManagerScript.maxVolume * 100;
        ColorAndBloom.isOn = SettingsManagerScript.colorAndBloom;
        MotionBlur.isOn = SettingsManagerScript.motionBlur;
        AmbOcclusion.isOn = SettingsManagerScript.ambOcclusion;
        VertexLit.isOn = SettingsManagerScript.vertexLit;
        AutoReload.isOn = SettingsManagerScript.AutoReload;
        ui_mode = SettingsManagerScript.UI_type;
        // The colour correction values come from PlayerPrefs, with each slider's current value as
        // the default. If no key has been saved, the slider keeps the value it started with.
        cc_brightnessSlider.value = PlayerPrefs.GetFloat("colorcor_brightness", cc_brightnessSlider.value);
        cc_contrastSlider.value = PlayerPrefs.GetFloat("colorcor_contrast", cc_contrastSlider.value);
        cc_hueSlider.value = PlayerPrefs.GetFloat("colorcor_hue", cc_hueSlider.value);
        cc_saturationSlider.value = PlayerPrefs.GetFloat("colorcor_satur", cc_saturationSlider.value);
    }
}
