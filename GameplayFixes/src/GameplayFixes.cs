/*
 * Gates escaping in the document-fetch modes behind a 75% document threshold and shows a
 * per-player folder overlay, through Harmony patches that reach the game's types by reflection on
 * their names. Counts come from the manager's DocumentsCollected and DocumentsAmount fields, which
 * CountTotalDocuments raises to the number of pickup objects in the scene. The counts are stored
 * in the static DocOverlayState; FixesRunner draws that state in OnGUI and refreshes it in Update.
 * Separate bot patches clamp health at zero, knock out and destroy dead bots, and report each
 * death once through ReportedBots. A door patch gives each door a navigation obstacle.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AI;
using Mirror;

// Harmony guard on PlayerHasEscaped to enforce 75% documents before triggering HQ/door animations,
// without making any calls during prefix (letting the game execute on its own when allowed).
[HarmonyPatch]
static class Patch_PlayerHasEscaped_Gate
{
    /// <summary>
    /// Harmony calls this to resolve the patch target by name. It returns null when
    /// NetworkedGameManagerScript is not loaded, and it matches only the overload that takes a
    /// single GameObject.
    /// </summary>
    static System.Reflection.MethodBase TargetMethod()
    {
        var gmType = AccessTools.TypeByName("NetworkedGameManagerScript");
        if (gmType == null) return null;
        return AccessTools.Method(gmType, "PlayerHasEscaped", new System.Type[] { typeof(UnityEngine.GameObject) });
    }

    /// <summary>
    /// Returning false skips the original PlayerHasEscaped. This gate reads the stored
    /// DocumentsAmount only, without the pickup-count floor the escape-sequence patches add.
    /// Example: with amount 10 and 7 collected, required is 8 and the call is blocked; with 8
    /// collected it runs.
    /// </summary>
    static bool Prefix(object __instance)
    {
        try
        {
            // The gate applies only where NetworkServer is active; on a client the original always
            // runs.
            if (!NetworkServer.active) return true;
            // AccessTools.Field searches the instance's runtime type and its base types for each
            // name.
            var tInst = __instance.GetType();
            var fCollected = AccessTools.Field(tInst, "DocumentsCollected");
            var fAmount = AccessTools.Field(tInst, "DocumentsAmount");
            var fMode = AccessTools.Field(tInst, "currentGameMode");
            // If any of the three fields is missing, the game runs unchanged rather than blocking
            // escapes.
            if (fCollected == null || fAmount == null || fMode == null) return true;

            int collected = (int)fCollected.GetValue(__instance);
            int amount = (int)fAmount.GetValue(__instance);
            var modeObj = fMode.GetValue(__instance);
            bool isDocMode = false;
            if (modeObj != null)
            {
                var txt = modeObj.ToString();
                // The mode is matched by its ToString text, so only these two names count as
                // document modes. Any other mode, or a null mode, skips the gate.
                isDocMode = (txt == "DocumentFetch" || txt == "DocumentFetchPlus");
            }

            if (isDocMode && amount > 0)
            {
                // Worked example: amount 4 gives 3.0, so required is 3. Amount 1 gives 0.75,
                // rounded up to 1, so a single-document map still needs that document.
                int required = (int)Math.Ceiling(amount * 0.75f);
                if (collected < required)
                {
                    return false; // block PlayerHasEscaped until 75% reached
                }
            }
        }
        catch { }
        // An exception anywhere above also lands here, so a reflection failure lets the escape
        // proceed.
        return true;
    }
}

// Pass-through prefix on NetworkedGameManagerScript.RpcEscapeSequence; the original always runs.
[HarmonyPatch]
static class Patch_GameMgr_RpcEscapeSequence
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var gmType = AccessTools.TypeByName("NetworkedGameManagerScript");
        if (gmType == null) return null;
        return AccessTools.Method(gmType, "RpcEscapeSequence", new System.Type[] { });
    }

    static bool Prefix(object __instance)
    {
        return true; // always run the original
    }
}

// Pass-through prefix on GameCanvasScript.AddMessageFromHeadquaters; vanilla behaviour is kept.
[HarmonyPatch]
static class Patch_GameCanvas_AddMessageFromHQ
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var canvasType = AccessTools.TypeByName("GameCanvasScript");
        if (canvasType == null) return null;
        return AccessTools.Method(canvasType, "AddMessageFromHeadquaters", new System.Type[] { typeof(string), typeof(int) });
    }

    /// <summary>
    /// Harmony binds path and id to the original's parameters by name. Returning true lets the
    /// original run every time.
    /// </summary>
    static bool Prefix(string path, int id)
    {
        return true; // default: always process
    }
}

// Update per-player HUD overlay after any AddMessageFromHeadquaters call (safe postfix)
[HarmonyPatch]
static class Patch_GameCanvas_AddMessageFromHQ_Update
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var canvasType = AccessTools.TypeByName("GameCanvasScript");
        if (canvasType == null) return null;
        return AccessTools.Method(canvasType, "AddMessageFromHeadquaters", new System.Type[] { typeof(string), typeof(int) });
    }

    /// <summary>
    /// Runs after the original. The overlay values come from TryGetDocumentStats, not from the
    /// message arguments, which only decide whether to refresh.
    /// </summary>
    static void Postfix(string path, int id)
    {
        try
        {
            if (string.IsNullOrEmpty(path)) return;
            // Update overlay only when progress messages are sent
            if (path != "hqmessages/foldersfound" && path != "hqmessages/donezo") return;

            int collected = 0, amount = 0; bool isDoc = false;
            // TryGetDocumentStats returns false when the manager type or its _instance is absent,
            // and then the overlay keeps its last state.
            if (GameplayFixesPlugin.TryGetDocumentStats(out collected, out amount, out isDoc))
            {
                DocOverlayState.Set(collected, amount, isDoc);
            }
        }
        catch { }
    }
}

// Server-side gate on CmdPlayerEscaped: below 75% documents, send the "not enough folders" HQ message and skip the escape.
[HarmonyPatch]
static class Patch_PlayerHuman_CmdPlayerEscaped
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var t = AccessTools.TypeByName("PlayerHumanScript");
        if (t == null) return null;
        return AccessTools.Method(t, "CmdPlayerEscaped", new System.Type[] { typeof(uint) });
    }

    /// <summary>
    /// Harmony binds lobbyId by name but it is not used. The gate reads the manager singleton
    /// through its static _instance field instead.
    /// </summary>
    static bool Prefix(uint lobbyId)
    {
        try
        {
            if (!NetworkServer.active) return true;
            var gmType = AccessTools.TypeByName("NetworkedGameManagerScript");
            if (gmType == null) return true;
            var fInst = AccessTools.Field(gmType, "_instance");
            var gm = fInst != null ? fInst.GetValue(null) : null;
            // With no manager instance, the command runs unchanged.
            if (gm == null) return true;

            int collected = 0, amount = 0; object modeObj = null;
            // Each field is read separately, so a missing field leaves its zero or null default. A
            // zero amount or a null mode then falls through to allowing the escape.
            try { collected = (int)AccessTools.Field(gmType, "DocumentsCollected").GetValue(gm); } catch {}
            try { amount = (int)AccessTools.Field(gmType, "DocumentsAmount").GetValue(gm); } catch {}
            try { modeObj = AccessTools.Field(gmType, "currentGameMode").GetValue(gm); } catch {}
            bool isDocMode = false;
            if (modeObj != null) { var s = modeObj.ToString(); isDocMode = (s == "DocumentFetch" || s == "DocumentFetchPlus"); }

            if (isDocMode && amount > 0)
            {
                int required = (int)Math.Ceiling(amount * 0.75f);
                if (collected < required)
                {
                    try
                    {
                        var send = AccessTools.Method(gmType, "RpcSendHQMessage", new System.Type[] { typeof(string), typeof(int) });
                        // The HQ message path and the -1 argument are passed to the manager's
                        // RpcSendHQMessage by reflection. A failure here is swallowed and the
                        // escape is still blocked.
                        if (send != null) send.Invoke(gm, new object[] { "hqmessages/foldersenough", -1 });
                    }
                    catch { }
                    return false; // block escape until threshold reached
                }
            }
        }
        catch { }
        return true;
    }
}

// After SetDocumentsAmount, raise DocumentsAmount to the counted pickups and recheck a few times
// so all document objects are counted once they have spawned.
[HarmonyPatch]
static class Patch_GameMgr_SetDocumentsAmount
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var gmType = AccessTools.TypeByName("NetworkedGameManagerScript");
        if (gmType == null) return null;
        return AccessTools.Method(gmType, "SetDocumentsAmount", new Type[]{});
    }
    /// <summary>
    /// Runs after SetDocumentsAmount without a server check. It raises DocumentsAmount to the
    /// pickup count only when that count is larger, so it never lowers the game's value. Example:
    /// stored 8 with 10 pickups becomes 10; stored 12 with 10 pickups stays 12.
    /// </summary>
    static void Postfix(object __instance)
    {
        try
        {
            var mType = __instance.GetType();
            var fAmt = AccessTools.Field(mType, "DocumentsAmount");
            if (fAmt == null) return;
            // A failed read leaves amt at 0, so any positive pickup count is written.
            int amt = 0; try { amt = (int)fAmt.GetValue(__instance); } catch {}
            int total = GameplayFixesPlugin.CountTotalDocuments();
            if (total > amt)
                fAmt.SetValue(__instance, total);

            // The runner sits on its own GameObject created in Awake, so the plugin lookup finds
            // it only if the plugin's object also carries one; FindObjectOfType is the fallback.
            // With no runner, no delayed rechecks happen.
            var runner = GameplayFixesPlugin.Instance != null ? GameplayFixesPlugin.Instance.GetComponent<FixesRunner>() : null;
            if (runner == null) runner = GameObject.FindObjectOfType<FixesRunner>();
            if (runner != null)
            {
                runner.StartCoroutine(DelayedRecalc(__instance));
            }

            // refresh overlay after spawn-time accounting
            int collected = 0; try { collected = (int)AccessTools.Field(mType, "DocumentsCollected").GetValue(__instance); } catch {}
            bool isDoc = false;
            object modeObj = null; try { modeObj = AccessTools.Field(mType, "currentGameMode").GetValue(__instance); } catch {}
            if (modeObj != null) { var s = modeObj.ToString(); isDoc = (s == "DocumentFetch" || s == "DocumentFetchPlus"); }
            // amt was read before the SetValue above, so Math.Max(amt, total) equals the value
            // just written, or the unchanged stored value.
            DocOverlayState.Set(collected, Math.Max(amt, total), isDoc);
        }
        catch {}
    }

    /// <summary>
    /// Six passes half a second apart cover about three seconds after SetDocumentsAmount, so
    /// pickups that spawn late are still counted. Each pass can only raise DocumentsAmount, and it
    /// republishes the overlay state.
    /// </summary>
    static System.Collections.IEnumerator DelayedRecalc(object gm)
    {
        var gmType = gm != null ? gm.GetType() : null;
        var fAmt = gmType != null ? AccessTools.Field(gmType, "DocumentsAmount") : null;
        // A null manager or a missing field ends the coroutine before the first wait.
        if (gmType == null || fAmt == null) yield break;

        for (int i = 0; i < 6; i++)
        {
            yield return new WaitForSeconds(0.5f);
            try
            {
                int amt = 0; try { amt = (int)fAmt.GetValue(gm); } catch {}
                int total = GameplayFixesPlugin.CountTotalDocuments();
                if (total > amt)
                    fAmt.SetValue(gm, total);

                // refresh overlay each cycle
                int collected = 0; try { collected = (int)AccessTools.Field(gmType, "DocumentsCollected").GetValue(gm); } catch {}
                bool isDoc = false;
                object modeObj = null; try { modeObj = AccessTools.Field(gmType, "currentGameMode").GetValue(gm); } catch {}
                if (modeObj != null) { var s = modeObj.ToString(); isDoc = (s == "DocumentFetch" || s == "DocumentFetchPlus"); }
                DocOverlayState.Set(collected, Math.Max(amt, total), isDoc);
            }
            catch {}
        }
    }
}

// Prior to original AddDocument execution, pre-mark the escape RPC as sent when still below threshold.
// After AddDocument completes, clear that mark below threshold or fire the escape sequence once it is reached.
[HarmonyPatch]
static class Patch_GameMgr_AddDocument
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var gmType = AccessTools.TypeByName("NetworkedGameManagerScript");
        if (gmType == null) return null;
        return AccessTools.Method(gmType, "AddDocument", new Type[]{});
    }

    /// <summary>
    /// Harmony carries __state from this prefix to the Postfix. It is set true only when this
    /// prefix pre-marked escapeSequenceRpcSent.
    /// </summary>
    static void Prefix(object __instance, ref bool __state)
    {
        __state = false; // default: no enforcement prior
        try
        {
            if (!NetworkServer.active) return;
            var mType = __instance.GetType();
            int oldCollected = 0, amount = 0;
            try { oldCollected = (int)AccessTools.Field(mType, "DocumentsCollected").GetValue(__instance); } catch {}
            try { amount = (int)AccessTools.Field(mType, "DocumentsAmount").GetValue(__instance); } catch {}
            int total = 0;
            try { total = GameplayFixesPlugin.CountTotalDocuments(); } catch {}
            if (total > amount) amount = total;
            // Predicts the count after this AddDocument by adding one. Example: amount 10 gives
            // required 8; old 6 becomes new 7, below 8, so the flag is pre-marked; old 7 becomes
            // new 8, so it is not.
            int newCollected = oldCollected + 1;
            // When no documents are known, the prefix returns before the threshold check and
            // leaves the flag untouched.
            if (amount <= 0) return;

            int required = (int)Math.Ceiling(amount * 0.75f);
            // If below threshold at moment of this doc's handling, block escape RPC for this cycle.
            // Use AddDocument's local knowledge: we know its collected will become newCollected.
            var fSent = AccessTools.Field(mType, "escapeSequenceRpcSent");
            // The flag is flipped only when it is currently false, so an escape already marked as
            // sent is left as it is.
            if (newCollected < required && fSent != null && !(bool)fSent.GetValue(__instance))
            {
                fSent.SetValue(__instance, true); // pre-mark so original won't fire this cycle
                __state = true;
            }
        }
        catch {}
    }

    /// <summary>
    /// Re-reads the counts after the original has run. Below the threshold it clears
    /// escapeSequenceRpcSent, which undoes the prefix mark so a later document can fire the
    /// sequence. At or above the threshold it invokes CallRpcEscapeSequence once and sets the flag,
    /// so later documents skip it.
    /// </summary>
    static void Postfix(object __instance, bool __state)
    {
        try
        {
            if (!NetworkServer.active) return;
            var mType = __instance.GetType();
            int collected = 0, amount = 0;
            try { collected = (int)AccessTools.Field(mType, "DocumentsCollected").GetValue(__instance); } catch {}
            try { amount = (int)AccessTools.Field(mType, "DocumentsAmount").GetValue(__instance); } catch {}
            int total = 0; try { total = GameplayFixesPlugin.CountTotalDocuments(); } catch {}
            if (total > amount) amount = total;
            if (amount <= 0) return;

            int required = (int)Math.Ceiling(amount * 0.75f);

            var fSent = AccessTools.Field(mType, "escapeSequenceRpcSent");
            // Without the field, sentAlready always reads false and the flag can never be set. A
            // met threshold then invokes the escape sequence on every AddDocument.
            bool sentAlready = fSent != null ? (bool)fSent.GetValue(__instance) : false;

            if (collected < required)
            {
                // Reset the guard so that later evaluations can trigger appropriately
                if (sentAlready && fSent != null)
                    fSent.SetValue(__instance, false);
            }
            else if (!sentAlready)
            {
                // Call CallRpcEscapeSequence via reflection (private in original) to perform HQ message + window logic
                var call = AccessTools.Method(mType, "CallRpcEscapeSequence", new Type[]{});
                // This reflective call also passes through the Harmony prefix on
                // CallRpcEscapeSequence, which lets it run because collected already meets
                // required.
                if (call != null) call.Invoke(__instance, new object[]{});
                if (fSent != null) fSent.SetValue(__instance, true);
            }

            // refresh overlay after doc add processing
            bool isDoc = false;
            object modeObj = null; try { modeObj = AccessTools.Field(mType, "currentGameMode").GetValue(__instance); } catch {}
            if (modeObj != null) { var s = modeObj.ToString(); isDoc = (s == "DocumentFetch" || s == "DocumentFetchPlus"); }
            // amount here includes the pickup-count floor, so the overlay shows the same total the
            // gate used.
            DocOverlayState.Set(collected, amount, isDoc);
        }
        catch {}
    }
}

// Additional server-side guard on CallRpcEscapeSequence itself (prevents early calls even from other paths)
[HarmonyPatch]
static class Patch_GameMgr_CallRpcEscapeSequence
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var gmType = AccessTools.TypeByName("NetworkedGameManagerScript");
        if (gmType == null) return null;
        return AccessTools.Method(gmType, "CallRpcEscapeSequence", new Type[]{});
    }

    /// <summary>
    /// Unlike the PlayerHasEscaped gate, this one applies the pickup-count floor. In document mode
    /// it also blocks when amount is zero, so no escape sequence starts before any document is
    /// known. Example: stored 8, 10 pickups and 7 collected give required 8, so the call is
    /// blocked.
    /// </summary>
    static bool Prefix(object __instance)
    {
        try
        {
            if (!NetworkServer.active) return true; // clients should never call; original server-side behavior only
            var mType = __instance.GetType();
            int collected = 0, amount = 0; object modeObj = null;
            try { collected = (int)AccessTools.Field(mType, "DocumentsCollected").GetValue(__instance); } catch {}
            try { amount = (int)AccessTools.Field(mType, "DocumentsAmount").GetValue(__instance); } catch {}
            try { modeObj = AccessTools.Field(mType, "currentGameMode").GetValue(__instance); } catch {}
            bool isDocMode = false;
            if (modeObj != null)
            {
                var s = modeObj.ToString();
                isDocMode = (s == "DocumentFetch" || s == "DocumentFetchPlus");
            }
            if (!isDocMode) return true; // sabotage modes etc unchanged
            int total = 0; try { total = GameplayFixesPlugin.CountTotalDocuments(); } catch {}
            if (total > amount) amount = total;
            // Returning false skips the original CallRpcEscapeSequence.
            if (amount <= 0) return false;
            int required = (int)Math.Ceiling(amount * 0.75f);
            if (collected < required)
            {
                return false; // block early call until threshold is met
            }
        }
        catch {}
        return true;
    }
}

// Ensure local NetworkEscaped write on host for the player gate is blocked early
[HarmonyPatch]
static class Patch_LobbyPlayer_NetworkEscaped_Set
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var t = AccessTools.TypeByName("LobbyPlayerScript");
        if (t == null) return null;
        return AccessTools.PropertySetter(t, "NetworkEscaped");
    }

    /// <summary>
    /// __0 is the setter's value argument. Because it is passed by ref, changing it here changes
    /// what the original setter stores. Only writes of true are examined, so writes of false pass
    /// untouched.
    /// </summary>
    static void Prefix(ref bool __0)
    {
        if (!__0) return;
        try
        {
            // On a client the write passes through unchanged.
            if (!NetworkServer.active) return;
            var gmType = AccessTools.TypeByName("NetworkedGameManagerScript");
            if (gmType == null) return;
            var fInst = AccessTools.Field(gmType, "_instance");
            var gm = fInst != null ? fInst.GetValue(null) : null;
            if (gm == null) return;

            int collected = 0, amount = 0; object modeObj = null;
            try { collected = (int)AccessTools.Field(gmType, "DocumentsCollected").GetValue(gm); } catch {}
            try { amount = (int)AccessTools.Field(gmType, "DocumentsAmount").GetValue(gm); } catch {}
            try { modeObj = AccessTools.Field(gmType, "currentGameMode").GetValue(gm); } catch {}
            bool isDocMode = false;
            if (modeObj != null) { var s = modeObj.ToString(); isDocMode = (s == "DocumentFetch" || s == "DocumentFetchPlus"); }

            if (isDocMode && amount > 0)
            {
                int required = (int)Math.Ceiling(amount * 0.75f);
                if (collected < required)
                {
                    __0 = false; // clamp early
                }
            }
        }
        catch { }
    }
}

// Attached to BepInEx plugin instance; safe, self-contained patches.
// Adds an on-screen per-player HUD overlay.

[BepInPlugin("Zenvato.GameplayFixes", "Zenvato Gameplay Fixes", "1.0.0")]
public class GameplayFixesPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Holds the Harmony instance under which PatchAll applies every patch in this assembly.
    /// </summary>
    Harmony _harmony;

    /// <summary>
    /// Set in Awake. Patches read it to look for a FixesRunner, and fall back to FindObjectOfType
    /// when it is null or has no runner.
    /// </summary>
    internal static GameplayFixesPlugin Instance;

    void Awake()
    {
        Instance = this;
        var go = new GameObject("GameplayFixesRunner");
        // DontDestroyOnLoad keeps the runner and its coroutines alive across scene loads.
        UnityEngine.Object.DontDestroyOnLoad(go);
        // HideInHierarchy keeps the runner out of the hierarchy; a DontSave flag would also hide
        // it from FindObjectOfType, which is how the patches reach it.
        go.hideFlags = HideFlags.HideInHierarchy;
        go.AddComponent<FixesRunner>();

        _harmony = new Harmony("Zenvato.GameplayFixes");
        try
        {
            // PatchAll applies every [HarmonyPatch] class in this assembly. A failure is only
            // logged, and the runner already exists, so its Update can still fill the overlay
            // state from the manager.
            _harmony.PatchAll(Assembly.GetExecutingAssembly());
            Logger.LogInfo("GameplayFixes patched.");
        }
        catch (Exception ex)
        {
            Logger.LogError("GameplayFixes failed to patch: " + ex.Message);
        }
    }

    // Count all DocumentPickup placements (task == "DocumentPickup")
    public static int CountTotalDocuments()
    {
        int total = 0;
        try
        {
            var t = AccessTools.TypeByName("InteractScriptNet");
            if (t == null) return 0;
            // Each call scans every active MonoBehaviour in the loaded scenes, including the calls
            // from FixesRunner.Update through TryGetDocumentStats.
            foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (mb == null) continue;
                var mt = mb.GetType();
                // IsAssignableFrom admits InteractScriptNet and any subclass of it.
                if (!t.IsAssignableFrom(mt)) continue;

                object taskObj = null;
                try
                {
                    // The field is tried first. The property is tried only when the field is
                    // missing or holds null.
                    var f = AccessTools.Field(mt, "task");
                    if (f != null) taskObj = f.GetValue(mb);
                    if (taskObj == null)
                    {
                        var p = AccessTools.Property(mt, "task");
                        if (p != null) taskObj = p.GetValue(mb, null);
                    }
                }
                catch { }

                var taskStr = taskObj != null ? taskObj.ToString() : string.Empty;
                // The value is compared by its text, so only an exact "DocumentPickup" counts. An
                // object whose task cannot be read counts as nothing.
                if (taskStr == "DocumentPickup") total++;
            }
        }
        catch { }
        return total;
    }

    /// <summary>
    /// Gathers the same numbers the gates use, but with no server check, so on a client it reads
    /// whatever the local manager object holds. It returns true once the instance is found, even
    /// when individual field reads fail and leave zeros.
    /// </summary>
    internal static bool TryGetDocumentStats(out int collected, out int amount, out bool isDocMode)
    {
        collected = 0; amount = 0; isDocMode = false;
        try
        {
            var gmType = AccessTools.TypeByName("NetworkedGameManagerScript");
            if (gmType == null) return false;
            // Find the singleton instance (_instance is private static)
            var fInst = AccessTools.Field(gmType, "_instance");
            var inst = fInst != null ? fInst.GetValue(null) : null;
            if (inst == null) return false;

            // Read core fields
            try { collected = (int)AccessTools.Field(gmType, "DocumentsCollected").GetValue(inst); } catch { }
            try { amount = (int)AccessTools.Field(gmType, "DocumentsAmount").GetValue(inst); } catch { }

            // Mode check
            object modeObj = null; try { modeObj = AccessTools.Field(gmType, "currentGameMode").GetValue(inst); } catch { }
            if (modeObj != null)
            {
                var mode = modeObj.ToString();
                isDocMode = (mode == "DocumentFetch" || mode == "DocumentFetchPlus");
            }

            // Count actual pickups as a floor for the local display to avoid 0/0 limbo
            int actual = 0; try { actual = CountTotalDocuments(); } catch { }
            // Example: with DocumentsAmount still 0 and 10 pickups in the scene, the overlay shows
            // "10/10" instead of being hidden.
            if (actual > amount) amount = actual;
            return true;
        }
        catch { }
        return false;
    }

}

// Simple static store for the latest folder stats so the overlay
// can render a consistent state without recomputing everything.
internal static class DocOverlayState
{
    /// <summary>
    /// False until the first Set call; OnGUI draws nothing before then.
    /// </summary>
    public static bool Initialized;
    public static int Collected;
    public static int Amount;
    public static bool IsDocMode;

    /// <summary>
    /// Overwrites all four fields, so the last caller wins, whether that is a patch or
    /// FixesRunner.Update.
    /// </summary>
    public static void Set(int collected, int amount, bool isDocMode)
    {
        Collected = collected;
        Amount = amount;
        IsDocMode = isDocMode;
        Initialized = true;
    }
}

// Singleton MonoBehaviour to render overlay; refreshes state periodically via reflection.
public class FixesRunner : MonoBehaviour
{
    /// <summary>
    /// Built lazily in EnsureStyles from GUI.skin, which Unity allows to be read only inside OnGUI.
    /// </summary>
    GUIStyle _box;
    GUIStyle _label;
    /// <summary>
    /// Counts frames since the last refresh in Update.
    /// </summary>
    int _frameTick;

    void EnsureStyles()
    {
        if (_box == null)
        {
            _box = new GUIStyle(GUI.skin.box);
            _box.alignment = TextAnchor.UpperLeft;
        }
        if (_label == null)
        {
            _label = new GUIStyle(GUI.skin.label);
            _label.fontSize = 14;
        }
    }

    void OnGUI()
    {
        EnsureStyles();

        // Primary data source: derived cache maintained by SetDocumentsAmount / AddDocument patches.
        if (!DocOverlayState.Initialized)
            return;

        // Nothing is drawn outside the document modes or while no documents are known.
        if (!DocOverlayState.IsDocMode || DocOverlayState.Amount <= 0)
            return;

        int amount = DocOverlayState.Amount;
        int collected = DocOverlayState.Collected;
        // Example: amount 10 and collected 7 give remaining 3 and req 8, so the overlay reads
        // "Folders Remaining: 3/10" and "Exit Closed". At 8 collected it reads "2/10" and "Exit
        // Open". A collected count above amount clamps remaining to 0.
        int remaining = amount - collected; if (remaining < 0) remaining = 0;
        int req = (int)Math.Ceiling(amount * 0.75f);
        bool exitOpen = collected >= req;

        int boxW = 200, boxH = 68;
        int pad = 8;
        // The box is anchored 20 pixels from the top-right corner; on a 1920-pixel-wide screen it
        // starts at x 1700. Its two 22-pixel rows sit inside an 8-pixel padding.
        var rect = new Rect(Screen.width - boxW - 20, 20, boxW, boxH);
        GUI.Box(rect, "", _box);
        var lab1 = new Rect(rect.x + pad, rect.y + pad, rect.width - pad * 2, 22);
        var lab2 = new Rect(rect.x + pad, rect.y + pad + 22, rect.width - pad * 2, 22);

        GUI.Label(lab1, $"Folders Remaining: {remaining}/{amount}", _label);
        GUI.Label(lab2, exitOpen ? "Exit Open" : "Exit Closed", _label);
    }

    void Update()
    {
        // Keep cached overlay state warm without touching anything else.
        _frameTick++;
        // The interval counts frames, not time, so its real length changes with the frame rate.
        if (_frameTick < 60) return; // refresh every ~1s
        _frameTick = 0;

        int collected; int amount; bool isDocMode;
        if (GameplayFixesPlugin.TryGetDocumentStats(out collected, out amount, out isDocMode))
        {
            // Set is called only when a value changed; otherwise the state stays as the patches
            // last wrote it.
            if (!DocOverlayState.Initialized
                || DocOverlayState.Collected != collected
                || DocOverlayState.Amount != amount
                || DocOverlayState.IsDocMode != isDocMode)
            {
                DocOverlayState.Set(collected, amount, isDocMode);
            }
        }
    }
}

// When a bot's health change drops it to zero or below, notify the bot manager and destroy it on the server.
[HarmonyPatch]
static class Patch_Bot_OnBotHealthChange
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var t = AccessTools.TypeByName("BotScript");
        if (t == null) return null;
        return AccessTools.Method(t, "OnBotHealthChange", new Type[] { typeof(float) });
    }

    /// <summary>
    /// Harmony binds change by name to the original's float argument. On the server, a value of
    /// zero or below reports the death and destroys the bot at once, without ForceKillBot's
    /// one-second delay.
    /// </summary>
    static void Postfix(object __instance, float change)
    {
        try
        {
            if (!NetworkServer.active) return;
            if (change <= 0f)
            {
                var go = Traverse.Create(__instance).Property("gameObject").GetValue<GameObject>();
                if (go != null)
                {
                    try
                    {
                        var manager = UnityEngine.Object.FindObjectOfType<BotManagerScript>();
                        // HashSet.Add records the instance ID and tests it in one step, so the
                        // manager is told only the first time that ID appears.
                        if (manager != null && Patch_Bot_SetNetworkBotHealth.ReportedBots.Add(go.GetInstanceID())) manager.BotDied();
                    }
                    catch { }
                    if (NetworkServer.active)
                        NetworkServer.Destroy(go);
                }
            }
        }
        catch { }
    }
}

// Clamp bot health at zero and force a knockout once it runs out.
[HarmonyPatch]
static class Patch_Bot_SetNetworkBotHealth
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var t = AccessTools.TypeByName("BotScript");
        if (t == null) return null;
        return AccessTools.PropertySetter(t, "NetworkBotHealth");
    }

    // Bots already reported dead: the setter, the hook and HurtPlayer each see the same death, and
    // further hits during the destroy delay set the health to zero again.
    internal static readonly System.Collections.Generic.HashSet<int> ReportedBots = new System.Collections.Generic.HashSet<int>();

    /// <summary>
    /// A negative health write is raised to 0 before the setter stores it; for example, -15 becomes
    /// 0.
    /// </summary>
    static void Prefix(ref float __0)
    {
        if (__0 < 0f) __0 = 0f;
    }

    /// <summary>
    /// Reads the BotHealth field after the setter has run. If that read fails, hp stays 1 and the
    /// bot is not killed.
    /// </summary>
    static void Postfix(object __instance)
    {
        try
        {
            if (!NetworkServer.active) return;
            float hp = 1f;
            try { hp = Traverse.Create(__instance).Field("BotHealth").GetValue<float>(); } catch { }
            if (hp <= 0f)
                ForceKillBot(__instance);
        }
        catch { }
    }

    // Looked up by name from Patch_GameMgr_HurtPlayer
    static void ForceKillBot(object bot)
    {
        // Stops the bot in stages. It sets the knockedOut animator bool, halts the NavMeshAgent
        // and clears its path, schedules destruction one second later, then reports the death
        // once. The agent stage and the reporting stage each have their own catch, but an
        // exception in the animator or scheduling stages skips every later stage.
        var go = Traverse.Create(bot).Property("gameObject").GetValue<GameObject>();
        if (go == null) return;
        try
        {
            // The type is looked up by its short name first, then by its namespaced name.
            var animType = AccessTools.TypeByName("NetworkAnimator") ?? AccessTools.TypeByName("Mirror.NetworkAnimator");
            if (animType != null)
            {
                var netAnim = go.GetComponent(animType);
                if (netAnim != null)
                {
                    var pAnimator = animType.GetProperty("animator", BindingFlags.Instance | BindingFlags.Public);
                    var animator = pAnimator != null ? pAnimator.GetValue(netAnim, null) as Animator : null;
                    if (animator != null) animator.SetBool("knockedOut", true);
                }
            }

            try
            {
                var agent = go.GetComponent<NavMeshAgent>();
                if (agent != null)
                {
                    agent.isStopped = true;
                    agent.ResetPath();
                }
            }
            catch { }

            var runner = GameplayFixesPlugin.Instance != null ? GameplayFixesPlugin.Instance.GetComponent<FixesRunner>() : null;
            if (runner == null) runner = UnityEngine.Object.FindObjectOfType<FixesRunner>();
            // Without a runner, the bot is destroyed at once instead of after the delay.
            if (runner != null)
                runner.StartCoroutine(DelayedDestroy(go));
            else
                NetworkServer.Destroy(go);

            try
            {
                var manager = UnityEngine.Object.FindObjectOfType<BotManagerScript>();
                if (manager != null && ReportedBots.Add(go.GetInstanceID())) manager.BotDied();
            }
            catch { }
        }
        catch { }
    }

    /// <summary>
    /// Waits one second, then destroys the bot only if the server is still active and the object
    /// still exists. Unity's overloaded null check treats an already destroyed object as null, so a
    /// bot destroyed elsewhere in the meantime is skipped.
    /// </summary>
    static System.Collections.IEnumerator DelayedDestroy(GameObject go)
    {
        yield return new WaitForSeconds(1f);
        if (NetworkServer.active && go != null)
        {
            try { NetworkServer.Destroy(go); } catch { }
        }
    }
}

// After HurtPlayer on the server, knock out a bot whose health has reached zero.
[HarmonyPatch]
static class Patch_GameMgr_HurtPlayer
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var gmType = AccessTools.TypeByName("NetworkedGameManagerScript");
        if (gmType == null) return null;
        return AccessTools.Method(gmType, "HurtPlayer", new Type[] { typeof(float), typeof(uint) });
    }

    /// <summary>
    /// Harmony binds health and player by name. player is looked up as a net id in
    /// NetworkIdentity.spawned, and only an object carrying a BotScript whose BotHealth is at or
    /// below zero is knocked out.
    /// </summary>
    static void Postfix(float health, uint player)
    {
        if (!NetworkServer.active) return;
        try
        {
            if (!NetworkIdentity.spawned.ContainsKey(player)) return;
            var go = NetworkIdentity.spawned[player].gameObject;
            if (go != null)
            {
                var botType = ComponentType("BotScript");
                var bot = botType != null ? go.GetComponent(botType) : null;
                if (bot != null)
                {
                    float hp = 1f;
                    try { hp = (float)Traverse.Create(bot).Field("BotHealth").GetValue(); } catch { }
                    if (hp <= 0f)
                    {
                        // ForceKillBot is private, so it is reached by reflection with static,
                        // non-public binding flags.
                        var kill = typeof(Patch_Bot_SetNetworkBotHealth).GetMethod("ForceKillBot", BindingFlags.Static | BindingFlags.NonPublic);
                        if (kill != null) kill.Invoke(null, new object[] { bot });
                    }
                }
            }
        }
        catch { }
    }

    static Type ComponentType(string name)
    {
        return AccessTools.TypeByName(name);
    }
}

// Ensure DoorScript has a NavMeshObstacle to mimic vending machine/desk behaviour
[HarmonyPatch]
static class Patch_Door_Start
{
    static System.Reflection.MethodBase TargetMethod()
    {
        var t = AccessTools.TypeByName("DoorScript");
        if (t == null) return null;
        return AccessTools.Method(t, "Start", new Type[]{});
    }

    /// <summary>
    /// Runs after DoorScript.Start. An obstacle found in the navComp field or on the GameObject is
    /// reused as it is; only a newly added obstacle gets the carving box settings.
    /// </summary>
    static void Postfix(object __instance)
    {
        try
        {
            var go = Traverse.Create(__instance).Property("gameObject").GetValue<GameObject>();
            if (go == null) return;

            // Reuse navComp if present, otherwise create our own
            Component navComp = null;
            try { navComp = Traverse.Create(__instance).Field("navComp").GetValue<Component>(); } catch {}
            NavMeshObstacle obstacle = navComp != null ? navComp as NavMeshObstacle : null;
            if (obstacle == null) obstacle = go.GetComponent<NavMeshObstacle>();
            if (obstacle == null)
            {
                obstacle = go.AddComponent<NavMeshObstacle>();
                obstacle.carving = true;
                obstacle.carveOnlyStationary = false;
                obstacle.shape = NavMeshObstacleShape.Box;
                // The box is 1.2 wide, 2.5 tall and 0.3 deep in local units, centred on the
                // object's origin because center keeps its default. With carveOnlyStationary
                // false, it carves even while it moves.
                obstacle.size = new Vector3(1.2f, 2.5f, 0.3f);
            }

            // Derive initial state
            bool isOpened = false; float hp = 1f;
            try { isOpened = Traverse.Create(__instance).Field("isOpened").GetValue<bool>(); } catch {}
            // If either read fails, its default applies (closed, health 1), and the obstacle is
            // enabled.
            try { hp = Traverse.Create(__instance).Field("DoorHealth").GetValue<float>(); } catch {}
            // The obstacle is on only for a closed door that still has health. This sets the state
            // at Start; the patches on the door's SyncVar setters update it later.
            bool shouldEnable = (!isOpened && hp > 0f);
            obstacle.enabled = shouldEnable;
        }
        catch {}
    }
}
