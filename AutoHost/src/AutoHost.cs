/*
 * When the game runs headless in batch mode, this plugin waits for Mirror's NetworkManager to
 * exist. If none appears within 20 seconds, it loads each build scene in turn to find one. It then
 * applies a -port command-line value to the active transport by reflection, logs the transport's
 * port and starts a server unless one is already running. All of this runs in one coroutine
 * started from Awake, so the steps happen in order across frames. Outside batch mode the plugin
 * only sets runInBackground and logs.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using BepInEx;
using Mirror;
using UnityEngine.SceneManagement;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class AutoHost : BaseUnityPlugin
{
    public const string PluginGuid = "zenvato.autohost";
    public const string PluginName = "Zenvato Auto Host";
    public const string PluginVersion = "1.0.0";

    void Awake()
    {
        // This is set before the batch-mode check, so it applies in both cases and keeps the
        // player loop running when the window has no focus.
        Application.runInBackground = true;

        if (!Application.isBatchMode)
        {
            Logger.LogInfo("Not in batchmode; AutoHost is idle.");
            return;
        }

        // In batch mode, ensure this object is kept alive and then try to start the server.
        DontDestroyOnLoad(this);
        // The coroutine spreads the wait and the scene search over many frames instead of blocking
        // Awake.
        StartCoroutine(AutoStartServer());
    }

    IEnumerator AutoStartServer()
    {
        Logger.LogInfo("Batchmode detected. Attempting to auto-start server...");

        // Give Mirror and the game some time to initialize
        float timeout = 20f;
        float elapsed = 0f;
        // Unscaled time keeps a timeScale of zero from stalling the 20-second limit. Each pass
        // yields one frame.
        while (NetworkManager.singleton == null && elapsed < timeout)
        {
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        // If NetworkManager isn't present yet, try sequentially loading scenes to find one with NetworkManager.
        if (NetworkManager.singleton == null)
        {
            Logger.LogInfo("NetworkManager not found after initial wait; attempting to load game scenes to locate it...");
            // Yielding the nested coroutine waits until the whole scene search ends before the
            // singleton is checked again.
            yield return StartCoroutine(TryLoadScenesAndFindManager());

            if (NetworkManager.singleton == null)
            {
                Logger.LogError("NetworkManager not found; cannot auto-start server.");
                yield break;
            }
        }

        // Apply port override from command-line args (-port <n>) if present
        TryApplyPortFromArgs();

        // Log transport info for debugging
        LogTransportInfo();

        // Give time for scene loads and initialization
        yield return null;

        if (!NetworkServer.active)
        {
            try
            {
                Logger.LogInfo("Starting Mirror server...");
                NetworkManager.singleton.StartServer();
                Logger.LogInfo("Server start requested.");
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the coroutine still ends normally.
                Logger.LogError($"Failed to start server: {ex}");
            }
        }
        else
        {
            Logger.LogInfo("Server already active.");
        }
    }

    IEnumerator TryLoadScenesAndFindManager()
    {
        int total = SceneManager.sceneCountInBuildSettings;
        // Scenes are tried in build-index order, and each costs up to about 8 seconds (3 to settle
        // plus up to 5 to look). With 4 scenes and no manager, that is roughly 32 seconds. The
        // scene that is already active is not reloaded.
        for (int i = 0; i < total; i++)
        {
            var active = SceneManager.GetActiveScene();
            if (active.buildIndex != i)
            {
                Logger.LogInfo($"Loading scene index {i}...");
                // LoadScene in its default single mode replaces the current scene.
                SceneManager.LoadScene(i);
            }

            // Allow a few frames for scene hierarchies to initialize
            float wait = 0f;
            // This fixed 3-second pause runs even if the manager already exists.
            while (wait < 3f)
            {
                wait += Time.unscaledDeltaTime;
                yield return null;
            }

            // Check for NetworkManager presence
            float checkElapsed = 0f;
            while (NetworkManager.singleton == null && checkElapsed < 5f)
            {
                checkElapsed += Time.unscaledDeltaTime;
                yield return null;
            }

            // The loop stops at the first scene that yields a manager. If none does, it ends with
            // the last scene loaded and the caller logs the error.
            if (NetworkManager.singleton != null)
            {
                Logger.LogInfo($"Found NetworkManager in scene index {i}.");
                break;
            }
        }
    }

    void TryApplyPortFromArgs()
    {
        try
        {
            var args = Environment.GetCommandLineArgs();
            // The flag match ignores case, and the value must follow it. With "-port 7777" the
            // next argument, "7777", is parsed. A trailing "-port", a non-numeric value or a value
            // of zero or less is ignored without a log.
            int idx = Array.FindIndex(args, a => string.Equals(a, "-port", StringComparison.OrdinalIgnoreCase));
            if (idx >= 0 && idx + 1 < args.Length)
            {
                string p = args[idx + 1];
                if (int.TryParse(p, out int port) && port > 0)
                {
                    var transport = Transport.activeTransport;
                    if (transport == null)
                    {
                        Logger.LogWarning("No active transport to set port on.");
                        return;
                    }

                    var t = transport.GetType();
                    // Try to find Port property or field (case-insensitive)
                    var prop = t.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                                .FirstOrDefault(pp => string.Equals(pp.Name, "Port", StringComparison.OrdinalIgnoreCase) || string.Equals(pp.Name, "port", StringComparison.OrdinalIgnoreCase));
                    // Properties are tried first. A read-only Port property falls through to the
                    // field lookup.
                    if (prop != null && prop.CanWrite)
                    {
                        // ChangeType converts the int to the member's declared type. For a ushort
                        // member, 70000 throws OverflowException, which the catch below logs as a
                        // warning.
                        var converted = Convert.ChangeType(port, prop.PropertyType);
                        prop.SetValue(transport, converted, null);
                        Logger.LogInfo($"Applied port {port} to transport {t.Name} via property {prop.Name}.");
                        return;
                    }

                    var field = t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                                 .FirstOrDefault(f => string.Equals(f.Name, "Port", StringComparison.OrdinalIgnoreCase) || string.Equals(f.Name, "port", StringComparison.OrdinalIgnoreCase));
                    if (field != null)
                    {
                        var converted = Convert.ChangeType(port, field.FieldType);
                        field.SetValue(transport, converted);
                        Logger.LogInfo($"Applied port {port} to transport {t.Name} via field {field.Name}.");
                        return;
                    }

                    Logger.LogWarning($"Could not find a writable port member on transport {t.FullName}.");
                }
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged, without the stack trace.
            Logger.LogWarning($"Port apply failed: {ex.Message}");
        }
    }

    void LogTransportInfo()
    {
        try
        {
            var transport = Transport.activeTransport;
            if (transport == null)
            {
                Logger.LogWarning("Active transport is null.");
                return;
            }

            var ttype = transport.GetType();
            object portVal = null;
            // IgnoreCase gives the same case-insensitive lookup as the port override. A throwing
            // getter leaves portVal null instead of failing the whole log.
            var prop = ttype.GetProperty("Port", System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (prop != null)
            {
                try { portVal = prop.GetValue(transport, null); } catch { }
            }
            // The field is also tried when the property exists but returns null.
            if (portVal == null)
            {
                var field = ttype.GetField("Port", System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null)
                {
                    try { portVal = field.GetValue(transport); } catch { }
                }
            }

            if (portVal != null)
            {
                Logger.LogInfo($"Active transport: {ttype.FullName}, Port={portVal}");
            }
            else
            {
                Logger.LogInfo($"Active transport: {ttype.FullName}, Port=<unavailable>");
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning($"Transport info failed: {ex.Message}");
        }
    }
}
