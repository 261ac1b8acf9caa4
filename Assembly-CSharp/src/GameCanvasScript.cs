/*
 * Draws the HUD on each GUI pass from fields that the rest of the game sets through the public
 * methods, reached through the static _instance set in Awake. Timed texts store an expiry time,
 * six seconds after the call by default, and are drawn only while Time.time is below it. A new
 * call therefore replaces the text and restarts its timer. The health label stays hidden until the
 * first health update, and the spectator label changes its wording once UpdateMonsterText has been
 * called.
 */
using UnityEngine;

/// <summary>
/// The in-game HUD, drawn with OnGUI: health, class, hints, headquarters messages, spectator and
/// monster texts, and the meltdown quick-time screen.
/// </summary>
public class GameCanvasScript : MonoBehaviour
{
    public static GameCanvasScript _instance;

    private const float MessageTime = 6f;
    /// <summary>
    /// -1 means no health has been reported yet, which hides the label.
    /// </summary>
    private int playerHealth = -1;
    private bool spectator;
    private bool monster;
    private int qteScreen;
    private string classInfo = "";
    private string hint = "";
    private string hqMessage = "";
    private string monsterAbility = "";
    private float classInfoUntil, hintUntil, hqUntil, abilityUntil, settingsUntil;

    void Awake()
    {
        _instance = this;
    }

    public void SettingsApplied()
    {
        settingsUntil = Time.time + MessageTime;
    }

    public void SwitchSpectatorText(bool isOn)
    {
        spectator = isOn;
    }

    public void UpdateMonsterText()
    {
        monster = true;
    }

    public void MonsterPlayerPulseRefresh(Camera cam)
    {
        // The count covers every active PlayerHumanScript found in the scene; the camera argument
        // is not used here.
        monsterAbility = "Pulse: " + FindObjectsOfType<PlayerHumanScript>().Length + " humans sensed";
        abilityUntil = Time.time + MessageTime;
    }

    public void MonsterPlayerTriggerBerserk()
    {
        monsterAbility = "BERSERK";
        // The berserk text lasts ten seconds instead of the usual six.
        abilityUntil = Time.time + 10f;
    }

    public void Hint(string text)
    {
        hint = text;
        hintUntil = Time.time + MessageTime;
    }

    public void UpdatePlayerHealthUI(int health)
    {
        playerHealth = health;
    }

    public void SwitchQTEScreen(int screen)
    {
        qteScreen = screen;
    }

    public void ShowClassInfo(PlayerHumanScript.PlayerClass playerClass)
    {
        classInfo = "Class: " + playerClass;
        classInfoUntil = Time.time + MessageTime;
    }

    public void AddMessageFromHeadquaters(string path, int id)
    {
        string[] text = UITextLocScript.GetLocalizationText(path, true);
        // Shows the first localized line, or the path if none is found. An id of 0 or more is
        // appended, so ("hqmessages/foldersfound", 3) gives "<text> (3)", while -1 adds nothing.
        hqMessage = (text.Length > 0 ? text[0] : path) + (id >= 0 ? " (" + id + ")" : "");
        hqUntil = Time.time + MessageTime;
    }

    void OnGUI()
    {
        if (playerHealth >= 0) { GUILayout.Label("Health: " + playerHealth); }
        if (spectator) { GUILayout.Label(monster ? "INFECTED: hunt the survivors" : "SPECTATING"); }
        if (Time.time < classInfoUntil) { GUILayout.Label(classInfo); }
        if (Time.time < hintUntil) { GUILayout.Label("Hint: " + hint); }
        if (Time.time < hqUntil) { GUILayout.Label("HQ: " + hqMessage); }
        if (Time.time < abilityUntil) { GUILayout.Label(monsterAbility); }
        if (Time.time < settingsUntil) { GUILayout.Label("Settings applied"); }
        // Screen 1 is the only quick-time screen drawn. Pressing Resist reports it to the local
        // player's human component.
        if (qteScreen == 1)
        {
            GUILayout.Label("Something whispers to you. Resist it!");
            if (GUILayout.Button("Resist"))
            {
                NetworkedGameManagerScript._instance.localGamePlayer.GetComponent<PlayerHumanScript>().SuicidalInfluenceOvercame();
            }
        }
    }
}
