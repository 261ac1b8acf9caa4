/*
 * Tests the pause menu, the settings menu and the screenshot key. Keys are pressed through
 * Input.Press and take effect on the next World.Step. Values set on the menu controls are applied,
 * stored in PlayerPrefs and its text file, and read back after a new host. F9 writes numbered PNG
 * files into one folder under Pictures.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests
{
    [Fact]
    public void CancelOpensAndClosesThePauseMenuOnceTheGameHasStartedAndSuicideClosesIt()
    {
        World.Host();
        var pause = World.First<PauseScript>();
        GameObject menu = World.Field<GameObject>(pause, "pauseMenu");
        Input.Press("Cancel");
        World.Step();
        Assert.True(PauseScript._isPaused);

        PlayerHumanScript player = World.Play();
        // Once a round is playing, the first Cancel leaves the menu closed with the cursor locked
        // and hidden; the second opens it and frees the cursor.
        Input.Press("Cancel");
        World.Step();
        Assert.False(PauseScript._isPaused);
        Assert.False(menu.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Input.Press("Cancel");
        World.Step();
        Assert.True(World.Field<GameObject>(World.First<PauseScript>(), "pauseMenu").activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        World.First<PauseScript>().Suicide();
        Assert.Equal(0f, player.MentalHealth);
        Assert.False(PauseScript._isPaused);
    }

    [Fact]
    public void StoredSettingsAreSavedAndAppliedToThePlayerHudAndEffects()
    {
        PlayerHumanScript player = World.Play();
        PauseScript._isPaused = false;
        World.First<PauseScript>().Continue();
        MenuSettingsScript menu = MenuSettingsScript.instance;
        Assert.Equal(SettingsManagerScript.FieldOfView, menu.fovField.value);
        menu.fovField.value = 80f;
        menu.gameVolume.value = 40f;
        menu.MotionBlur.isOn = true;
        menu.ColorAndBloom.isOn = false;
        menu.cc_brightnessSlider.value = 0.5f;
        SettingsManagerScript._instance.SetPlayerSettings();
        World.Step();
        Assert.Equal(80f, player.freelookscr.GetComponent<Camera>().fieldOfView);
        // A volume slider value of 40 becomes an AudioListener volume of 0.4, compared to three
        // decimal places.
        Assert.Equal(0.4f, AudioListener.volume, 3);
        Assert.Contains("Settings applied", GUI.ScreenText);
        PostProcessProfile profile = World.First<PostProcessVolume>().profile;
        Assert.True(profile.settings.OfType<MotionBlur>().Single().enabled.value);
        Assert.False(profile.settings.OfType<Bloom>().Single().enabled.value);
        Assert.Equal(80f, PlayerPrefs.GetFloat("player_fov"));
        Assert.Equal(1, PlayerPrefs.GetInt("player_blur"));
        Assert.Contains("player_fov=80", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));

        // RestartServerDelay reaches Menu within one frame, then a Game scene with a lobby player
        // within 100 frames, without starting the round.
        SettingsManagerScript._instance.RestartServerDelay();
        World.Step();
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        World.Until(() => SceneManager.GetActiveScene().name == "Game" && World.First<LobbyPlayerScript>() != null, 100);
        Assert.False(World.Manager.GameHasStarted);

        // Setting the static FieldOfView to 65 doesn't show after a new host: the menu reads back
        // the stored 80 and brightness 0.5.
        SettingsManagerScript.FieldOfView = 65f;
        World.Host();
        PauseScript._isPaused = false;
        World.First<PauseScript>().Continue();
        Assert.Equal(80f, MenuSettingsScript.instance.fovField.value);
        Assert.Equal(0.5f, MenuSettingsScript.instance.cc_brightnessSlider.value);
    }

    [Fact]
    public void F9SavesNumberedScreenshotsInThePicturesFolder()
    {
        // HOME is redirected to a fresh temporary directory holding a Pictures folder, where the
        // screenshots are expected; the finally block restores HOME and deletes the directory.
        string home = Environment.GetEnvironmentVariable("HOME");
        string temp = Path.Combine(Path.GetTempPath(), "shots-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("HOME", temp);
        Directory.CreateDirectory(Path.Combine(temp, "Pictures"));
        try
        {
            World.Play();
            Input.Press("F9");
            World.Step();
            Input.Press("F9");
            World.Step();
            // Both presses must land in one subfolder, and the first file must begin with the
            // bytes the ScreenCapture stub writes first.
            string folder = Directory.GetDirectories(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)).Single();
            Assert.Equal(new[] { "screenshot1.png", "screenshot2.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.Combine(folder, "screenshot1.png")).Take(4));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.Delete(temp, true);
        }
    }
}
