/*
 * Runs as a BepInEx plugin inside a Mirror server. While the server is active, it polls twice a
 * second to restart a match after its win screen, or to quit once a round empties. Each poll first
 * records a scene to return to, then compares the set of ready connection ids with the previous
 * one, then scans the loaded scenes for a win screen. Once a win screen has stayed loaded for 15
 * seconds, DoRestartAfterDelay waits 5 more and passes through the offline scene when it differs.
 * It then reloads the recorded scene and resets the shared round state. PostRestartSyncRoutine
 * then readies each connection and asks the manager to add a player for any connection without
 * one.
 */
using System;
using System.Collections;
using System.Reflection;
using BepInEx;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

/// <summary>
/// The three constants below supply the identity that the BepInEx loader registers this plugin
/// under.
/// </summary>
[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class AutoRestartMatch : BaseUnityPlugin
{
    public const string PluginGuid = "zenvato.autorestart";
    public const string PluginName = "Zenvato Auto Restart Match";
    public const string PluginVersion = "1.0.0";
    
    /// <summary>
    /// All delays are in real seconds. From the first win-screen sighting to the first scene change
    /// takes about 15 + 5 = 20 seconds, plus up to half a second of polling lag.
    /// </summary>
    private const float RestartDelaySeconds = 5f;
    private const float MenuCooldownSeconds = 8f;
    private const float WinScreenDelaySeconds = 15f;
    /// <summary>
    /// Both patterns are matched against lowercased scene names, so they must stay lowercase to
    /// match at all.
    /// </summary>
    private const string WinScreenPattern = "winscreen";
    private const string MenuPattern = "menu";
    /// <summary>
    /// Blocks a second restart or quit while one is under way; it is cleared only in the restart
    /// coroutine's finally block.
    /// </summary>
    private bool _restarting;
    private float _scheduledAt;
    /// <summary>
    /// Scene that a restart returns to. It is captured once per process, and `_capturedStartup`
    /// stops any later recapture.
    /// </summary>
    private string _startupScene;
    private bool _capturedStartup;
    /// <summary>
    /// Set when a connection first becomes ready; the empty-server quit check requires it.
    /// </summary>
    private bool _hadPlayersThisRound;

    private void Awake()
    {
        // The monitor coroutine lives on this object, and the plugin itself triggers scene loads,
        // so the object must survive them or polling would stop.
        DontDestroyOnLoad(this);
        // Keeps the player loop, and with it the coroutines, running without window focus.
        Application.runInBackground = true;
        StartCoroutine(MonitorLoop());
    }

    private IEnumerator MonitorLoop()
    {
        // Reused each tick. Being realtime, it ignores `Time.timeScale`, so a paused or slowed
        // game still gets polled.
        var wait = new WaitForSecondsRealtime(0.5f);
        while (true)
        {
            // The catch keeps one failing check from ending the loop. The yield sits outside the
            // try because C# forbids yield return inside a try that has a catch.
            try
            {
                if (NetworkServer.active)
                {
                    TryCaptureStartupScene();
                    TrackConnections();
                    CheckWinScreenAndMaybeRestart();
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"AutoRestart check failed: {ex.Message}");
            }

            yield return wait;
        }
    }

    /// <summary>
    /// Treats the active scene as a menu if it equals the manager's offline scene, ignoring case,
    /// or if its name contains "menu". For any other scene, it clears the menu-entry time back to
    /// the -1 sentinel.
    /// </summary>
    private void TryScheduleRestartIfNeeded()
    {
        var nm = NetworkManager.singleton;
        if (nm == null) return;
        string active = SceneManager.GetActiveScene().name ?? string.Empty;
        string offlineName = nm.offlineScene ?? string.Empty;
        bool looksLikeMenu = false;
        if (!string.IsNullOrEmpty(offlineName) && string.Equals(active, offlineName, StringComparison.OrdinalIgnoreCase)) looksLikeMenu = true;
        if (!looksLikeMenu && active.ToLowerInvariant().IndexOf(MenuPattern) >= 0) looksLikeMenu = true;
        if (!looksLikeMenu)
        {
            _enteredMenuAt = -1f;
        }
    }

    /// <summary>
    /// -1 means the server is not known to be in a menu; `HasMenuCooldownElapsed` reads this as not
    /// elapsed.
    /// </summary>
    private float _enteredMenuAt = -1f;
    /// <summary>
    /// Time the win screen was first seen on the current stretch, or -1 when none is loaded.
    /// </summary>
    private float _winSeenAt = -1f;

    private IEnumerator DoRestartAfterDelay(string onlineScene)
    {
        float t = 0f;
        // Counts real frame time, so the 5-second wait holds even when `timeScale` is zero.
        while (t < RestartDelaySeconds)
        {
            t += Time.unscaledDeltaTime;
            yield return null;
        }

        try
        {
            var nm = NetworkManager.singleton;
            if (nm != null)
            {
                // If Mirror is still loading a scene, this restart is dropped. The finally block
                // still resets `_winSeenAt`, so a win screen that stays loaded starts a fresh
                // 15-second timer.
                if (IsLoadingScene(nm))
                {
                    Logger.LogInfo("Restart skipped: NetworkManager is already loading a scene.");
                }
                else
                {
                    string offline = nm.offlineScene ?? string.Empty;
                    // Two-step restart: first to offline (menu), then back online
                    bool doubleTrip = !string.IsNullOrEmpty(offline) && !string.Equals(offline, onlineScene, StringComparison.OrdinalIgnoreCase);
                    if (doubleTrip)
                    {
                        Logger.LogInfo($"Restart step 1: ServerChangeScene('{offline}')");
                        nm.ServerChangeScene(offline);
                        // Wait until the offline scene is active (max ~20s)
                        float waitOffline = 0f;
                        // The comparison is exact and case-sensitive, unlike the case-insensitive
                        // check that chose a double trip, so a name differing only in case waits
                        // the full 20s before going on.
                        // The scene field may hold an asset path; the active scene reports its
                        // short name.
                        while ((SceneManager.GetActiveScene().name ?? string.Empty) != System.IO.Path.GetFileNameWithoutExtension(offline) && waitOffline < 20f)
                        {
                            waitOffline += Time.unscaledDeltaTime;
                            yield return null;
                        }
                        // Give a quick breather
                        float breath = 0f;
                        while (breath < 1.0f)
                        {
                            breath += Time.unscaledDeltaTime;
                            yield return null;
                        }
                    }
                    Logger.LogInfo($"Restart step {(doubleTrip ? 2 : 1)}: ServerChangeScene('{onlineScene}')");
                    // Reloading the target scene, even when it is already active, is what resets
                    // the match.
                    nm.ServerChangeScene(onlineScene);
                    // Wait until arrived back to online (max ~30s to account for async)
                    float waitOnline = 0f;
                    // The wait ends on arrival or after 30 seconds. In both cases, the completion
                    // message below is logged.
                    while ((SceneManager.GetActiveScene().name ?? string.Empty) != System.IO.Path.GetFileNameWithoutExtension(onlineScene) && waitOnline < 30f)
                    {
                        waitOnline += Time.unscaledDeltaTime;
                        yield return null;
                    }
                    Logger.LogInfo("Restart completed.");
                }
            }
            else
            {
                Logger.LogWarning("NetworkManager missing at restart time; aborting.");
            }
        }
        finally
        {
            // Runs whether the restart completed, was skipped, found no manager or threw, so the
            // next round can be detected again.
            _restarting = false;
            _enteredMenuAt = -1f;
            _winSeenAt = -1f;
            // Cleared so that a round only counts as having had players once someone readies after
            // the reload; otherwise an empty lobby right after a restart would quit the process.
            // The seen ids go too, so a connection already ready again counts as joining the new round.
            _hadPlayersThisRound = false;
            _prevConnIds.Clear();
        }

        // Post-restart: force-ready any connections and invoke AddPlayer if needed
        StartCoroutine(PostRestartSyncRoutine());
    }

    /// <summary>
    /// Lets the scene change settle for one real second before touching connections.
    /// </summary>
    private IEnumerator PostRestartSyncRoutine()
    {
        float wait = 0f;
        while (wait < 1.0f)
        {
            wait += Time.unscaledDeltaTime;
            yield return null;
        }

        try
        {
            var nm = NetworkManager.singleton;
            if (nm == null) yield break;

            var conns = NetworkServer.connections;
            foreach (var kv in conns)
            {
                var conn = kv.Value;
                if (conn == null) continue;

                // Each connection has its own try blocks, so one failing connection does not stop
                // the rest.
                try
                {
                    if (!conn.isReady)
                    {
                        NetworkServer.SetClientReady(conn);
                        Logger.LogInfo($"PostRestart: Set client ready (connId={kv.Key})");
                    }
                }
                catch { }

                try
                {
                    if (!ConnectionHasPlayer(conn))
                    {
                        // The lookup is on the runtime type, so an override in a game-specific
                        // manager is the one called; non-public members are included.
                        var mi = nm.GetType().GetMethod("OnServerAddPlayer", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (mi != null)
                        {
                            // If the method's parameters differ from (connection, message), Invoke
                            // throws, and the exception is logged below.
                            mi.Invoke(nm, new object[] { conn, new AddPlayerMessage() });
                            Logger.LogInfo($"PostRestart: Invoked OnServerAddPlayer (connId={kv.Key})");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reflection wraps exceptions thrown by the invoked method, so the inner
                    // message is the useful one.
                    Logger.LogWarning($"PostRestart: adding a player failed (connId={kv.Key}): {(ex.InnerException ?? ex).Message}");
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Reports a player when the connection's `identity` property is non-null. Failing that, it
    /// reports one when an owned-objects collection, under either property name, yields at least
    /// one item. A missing property or any exception gives false, which leads the caller to add a
    /// player.
    /// </summary>
    private bool ConnectionHasPlayer(object connection)
    {
        try
        {
            if (connection == null) return false;
            var t = connection.GetType();
            var idProp = t.GetProperty("identity", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (idProp != null)
            {
                var idVal = idProp.GetValue(connection, null);
                if (idVal != null) return true;
            }

            // Fallback: check owned objects count
            var ownedProp = t.GetProperty("clientOwnedObjects", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ??
                            t.GetProperty("owned", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (ownedProp != null)
            {
                var ownedVal = ownedProp.GetValue(connection, null);
                var enumerable = ownedVal as System.Collections.IEnumerable;
                if (enumerable != null)
                {
                    var it = enumerable.GetEnumerator();
                    if (it != null && it.MoveNext()) return true;
                }
            }
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Returns true at the first ready connection. An empty table or an exception gives false.
    /// </summary>
    private bool HasAnyReadyConnections()
    {
        try
        {
            foreach (var kv in NetworkServer.connections)
            {
                var conn = kv.Value;
                if (conn != null && conn.isReady) return true;
            }
        }
        catch { }
        return false;
    }

    private bool HasMenuCooldownElapsed()
    {
        if (_enteredMenuAt < 0f) return false; // not yet entered menu after a round
        // Example: entering the menu at 100.0 makes this true from 108.0 onward.
        return (Time.unscaledTime - _enteredMenuAt) >= MenuCooldownSeconds;
    }

    /// <summary>
    /// Returns true only when the field exists and holds an unfinished operation; a missing field
    /// or a null value counts as not loading.
    /// </summary>
    private bool IsLoadingScene(NetworkManager nm)
    {
        try
        {
            // Private async op
            var fi = typeof(NetworkManager).GetField("loadingSceneAsync", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (fi != null)
            {
                var op = fi.GetValue(nm) as AsyncOperation;
                if (op != null && !op.isDone) return true;
            }
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Called every tick until a scene is chosen. Example: with an empty `onlineScene` and active
    /// scene "Lobby" equal to the offline scene, nothing is captured and the next tick tries again;
    /// once "Arena" is active, it is kept for the rest of the process.
    /// </summary>
    private void TryCaptureStartupScene()
    {
        if (_capturedStartup) return;
        var nm = NetworkManager.singleton;
        if (nm == null) return;
        // Prefer explicit onlineScene from NetworkManager if available
        string onlineName = nm.onlineScene ?? string.Empty;
        string offlineName = nm.offlineScene ?? string.Empty;
        string active = SceneManager.GetActiveScene().name ?? string.Empty;
        string chosen = null;
        if (!string.IsNullOrEmpty(onlineName))
        {
            chosen = onlineName;
        }
        else
        {
            bool looksLikeMenu = false;
            if (!string.IsNullOrEmpty(offlineName) && string.Equals(active, offlineName, StringComparison.OrdinalIgnoreCase)) looksLikeMenu = true;
            if (!looksLikeMenu && active.ToLowerInvariant().IndexOf(MenuPattern) >= 0) looksLikeMenu = true;
            if (!looksLikeMenu && !string.IsNullOrEmpty(active)) chosen = active;
        }

        if (!string.IsNullOrEmpty(chosen))
        {
            _startupScene = chosen;
            _capturedStartup = true;
            Logger.LogInfo($"Captured startup scene: '{_startupScene}'");
        }
    }

    // Track last-seen ready connection ids
    private HashSet<int> _prevConnIds = new HashSet<int>();

    private void TrackConnections()
    {
        // Only ready connections count as joins and leaves; a client that is connected but not
        // ready (as during a scene change) still keeps the process alive.
        var current = new HashSet<int>();
        // The set is rebuilt each tick and compared with the previous tick's set, so a connection
        // id is logged once on joining and once on leaving.
        try
        {
            foreach (var kv in NetworkServer.connections)
            {
                var conn = kv.Value;
                int id = kv.Key;
                if (conn != null && conn.isReady)
                {
                    current.Add(id);
                }
            }
        }
        catch { }

        // Log joins and leaves
        foreach (var id in current)
        {
            if (!_prevConnIds.Contains(id))
            {
                Logger.LogInfo($"Player joined: connId={id}");
                _hadPlayersThisRound = true;
            }
        }
        foreach (var id in _prevConnIds)
        {
            if (!current.Contains(id))
            {
                Logger.LogInfo($"Player left: connId={id}");
            }
        }

        // Detect end-of-round when all players leave
        if (_hadPlayersThisRound && NetworkServer.connections.Count == 0 && !_restarting)
        {
            _restarting = true;
            Logger.LogInfo("REQUEST_PROCESS_RESTART: all players left");
            TryQuitProcess();
        }

        // Replaces the set rather than filling it, so the restart coroutine's `Clear` acts on
        // whichever set is current.
        _prevConnIds = current;
    }

    private void TryQuitProcess()
    {
        try
        {
            Logger.LogInfo("Quitting dedicated server process at end of round (all players left).");
            Application.Quit();
        }
        catch { }
    }

    private bool CheckWinScreenAndMaybeRestart()
    {
        try
        {
            // Detect Win screen scene by name
            bool winScreenFound = false;
            // Checks every loaded scene, including additive ones, with a case-insensitive
            // substring match.
            for (int s = 0; s < SceneManager.sceneCount; s++)
            {
                var sc = SceneManager.GetSceneAt(s);
                string name = sc.name;
                if (string.IsNullOrEmpty(name)) continue;
                string lower = name.ToLowerInvariant();
                if (lower.IndexOf(WinScreenPattern) >= 0)
                {
                    winScreenFound = true;
                    break;
                }
            }

            if (winScreenFound)
            {
                // The first sighting only starts the clock. Example: seen at 200.0 with
                // half-second polls, the restart is scheduled on the poll at or after 215.0.
                if (_winSeenAt < 0f)
                {
                    _winSeenAt = Time.unscaledTime;
                    Logger.LogInfo("Win screen detected; starting 15s restart timer.");
                }
                else
                {
                    float elapsedWin = Time.unscaledTime - _winSeenAt;
                    if (elapsedWin >= WinScreenDelaySeconds && !_restarting)
                    {
                        var nm = NetworkManager.singleton;
                        if (nm != null)
                        {
                            string restartScene = _startupScene;
                            // Falls back to the manager's online scene when nothing was captured.
                            // If both are empty, no restart is scheduled, and the check repeats on
                            // each poll.
                            if (string.IsNullOrEmpty(restartScene)) restartScene = nm.onlineScene ?? string.Empty;
                            if (!string.IsNullOrEmpty(restartScene))
                            {
                                Logger.LogInfo($"Win timer elapsed; restarting match to '{restartScene}'.");
                                _restarting = true;
                                _scheduledAt = Time.unscaledTime;
                                StartCoroutine(DoRestartAfterDelay(restartScene));
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {
                // The win screen has gone, so the 15-second clock resets and a later win screen
                // starts a full wait again.
                _winSeenAt = -1f;
            }
        }
        catch { }

        return false;
    }
}
