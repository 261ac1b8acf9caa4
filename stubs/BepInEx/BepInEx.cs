// Stand-in for the BepInEx mod loader: BepInPlugin, BaseUnityPlugin with its Logger, and a
// chainloader that loads plugin assemblies from a folder onto one kept GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => Debug.Log("[Info   :" + SourceName + "] " + data);
        /// <summary>
        /// Warnings and errors also go to Debug.Log at info level, with the level shown only in the
        /// text, unlike BepInEx, which hands a log level to its listeners.
        /// </summary>
        public void LogWarning(object data) => Debug.Log("[Warning:" + SourceName + "] " + data);
        public void LogError(object data) => Debug.Log("[Error  :" + SourceName + "] " + data);
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static GameObject ManagerObject { get; private set; }
        public static readonly List<BaseUnityPlugin> Plugins = new List<BaseUnityPlugin>();

        /// <summary>Loads every plugin assembly in the folder and adds each [BepInPlugin] type to one kept GameObject.</summary>
        public static void Start(string pluginsFolder)
        {
            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            Plugins.Clear();
            if (!Directory.Exists(pluginsFolder)) { Debug.LogWarning("No plugins folder at " + pluginsFolder); return; }
            // Only dlls directly in the folder load, in file-name order, with no dependency
            // ordering and no duplicate-GUID check, unlike BepInEx.
            foreach (string file in Directory.GetFiles(pluginsFolder, "*.dll").OrderBy(f => f))
            {
                Type[] types;
                try { types = Assembly.LoadFrom(file).GetTypes(); }
                catch (Exception e) { Debug.LogError("Could not load " + Path.GetFileName(file) + ": " + e.Message); continue; }
                foreach (Type type in types.Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null))
                {
                    BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                    Debug.Log("[Info   :   BepInEx] Loading [" + info.Name + " " + info.Version + "]");
                    Plugins.Add((BaseUnityPlugin)ManagerObject.AddComponent(type));
                }
            }
        }
    }
}
