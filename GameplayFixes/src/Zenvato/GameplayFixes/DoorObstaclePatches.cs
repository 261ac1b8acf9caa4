using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AI;

namespace Zenvato.GameplayFixes
{
    // Toggle NavMeshObstacle on DoorScript when open/closed or health breaks so AIs can path around
    [HarmonyPatch]
    static class Patch_Door_OnIsOpenedChange
    {
        /// <summary>
        /// Resolves the target at runtime by type name, so this patch needs no compile-time
        /// reference to DoorScript.
        /// </summary>
        static MethodBase TargetMethod()
        {
            var doorType = AccessTools.TypeByName("DoorScript");
            if (doorType == null) return null;
            // The setter runs on the server too, where SyncVar hooks never fire.
            return AccessTools.PropertySetter(doorType, "NetworkisOpened");
        }

        /// <summary>
        /// Runs after the setter; change holds the new isOpened value that was just assigned.
        /// </summary>
        static void Postfix(object __instance, [HarmonyArgument(0)] bool change)
        {
            // Any exception is swallowed, leaving the obstacle's enabled state as it was.
            try
            {
                var go = Traverse.Create(__instance).Property("gameObject").GetValue<GameObject>();
                if (go == null) return;
                var obs = go.GetComponent<NavMeshObstacle>();
                if (obs == null) return;

                // If closed and health > 0, enable obstacle so AI avoids door; if open or broken, disable.
                float hp = 1f;
                // If DoorHealth cannot be read, hp stays 1, so blocking then follows the open
                // state alone.
                try { hp = Traverse.Create(__instance).Field("DoorHealth").GetValue<float>(); } catch { }

                // Example: change false (closed) with hp 0 gives false, so a broken closed door
                // does not block.
                bool shouldBlock = !change && hp > 0f;
                obs.enabled = shouldBlock;
            }
            catch { }
        }
    }

    /// <summary>
    /// Applies the same blocking rule as the open-state patch, reading isOpened from the instance
    /// and taking health from the new value.
    /// </summary>
    [HarmonyPatch]
    static class Patch_Door_OnDoorHealthChange
    {
        static MethodBase TargetMethod()
        {
            var doorType = AccessTools.TypeByName("DoorScript");
            if (doorType == null) return null;
            return AccessTools.PropertySetter(doorType, "NetworkDoorHealth");
        }

        static void Postfix(object __instance, [HarmonyArgument(0)] float change)
        {
            try
            {
                var go = Traverse.Create(__instance).Property("gameObject").GetValue<GameObject>();
                if (go == null) return;
                var obs = go.GetComponent<NavMeshObstacle>();
                if (obs == null) return;

                bool isOpened = false;
                // An unreadable isOpened defaults to closed, so blocking then depends on health
                // alone.
                try { isOpened = Traverse.Create(__instance).Field("isOpened").GetValue<bool>(); } catch { }

                // Example: a closed door set to health 0 disables the obstacle; set to 5 enables
                // it.
                bool shouldBlock = !isOpened && change > 0f;
                obs.enabled = shouldBlock;
            }
            catch { }
        }
    }
}
