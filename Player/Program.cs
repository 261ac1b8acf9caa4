// The start: does the Unity player's part. It registers the scenes and Resources, loads the plugins
// through the BepInEx chainloader, loads scene 0 and runs frames in real time. Console lines: a key
// or button name (or several joined by '+') presses it for one frame; "click <label>" clicks an
// IMGUI button; "call <Type>.<Method> [args]" calls a public method on the first active component
// of that type; "quit". One line is taken a frame. The IMGUI text screen is printed whenever it
// changes, with the log.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

    static void Main()
    {
        Scenes.Register();
        Chainloader.Start(Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins"));
        SceneManager.LoadScene(0);
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
        }) { IsBackground = true }.Start();
        string shown = "";
        EngineLoop.Run(() =>
        {
            if (lines.TryDequeue(out string line)) Execute(line.Trim());
            if (GUI.ScreenText != shown)
            {
                shown = GUI.ScreenText;
                Console.WriteLine("---- screen ----\n" + shown + "\n----------------");
            }
            return true;
        });
        Console.WriteLine("Player exited.");
    }

    static void Execute(string line)
    {
        if (line.Length == 0) return;
        try
        {
            if (line == "quit") Application.Quit();
            else if (line.StartsWith("click ")) GUI.Click(line.Substring(6));
            else if (line.StartsWith("call ")) Call(line.Substring(5).Split(' ', StringSplitOptions.RemoveEmptyEntries));
            else foreach (string key in line.Split('+')) Input.Press(key);
        }
        catch (Exception e)
        {
            Console.WriteLine("> " + line + ": " + (e.InnerException ?? e).Message);
        }
    }

    static Type FindType(string name) =>
        AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
            .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));

    /// <summary>Calls a public method as a UI button wired in the editor would; a component parameter takes the first active one of its type.</summary>
    static void Call(string[] words)
    {
        int dot = words[0].LastIndexOf('.');
        Type type = FindType(words[0].Substring(0, dot)) ?? throw new ArgumentException("no component type " + words[0].Substring(0, dot));
        string methodName = words[0].Substring(dot + 1);
        UnityEngine.Object target = UnityEngine.Object.FindObjectOfType(type) ?? throw new ArgumentException("no active " + type.Name);
        MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !typeof(Component).IsAssignableFrom(p.ParameterType)) == words.Length - 1)
            ?? throw new ArgumentException("no public method " + methodName + " taking " + (words.Length - 1) + " arguments");
        int next = 1;
        object[] args = method.GetParameters().Select(p =>
            typeof(Component).IsAssignableFrom(p.ParameterType) ? UnityEngine.Object.FindObjectOfType(p.ParameterType)
            : p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, words[next++], true)
            : Convert.ChangeType(words[next++], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        object result = method.Invoke(method.IsStatic ? null : target, args);
        Console.WriteLine("> " + type.Name + "." + methodName + (method.ReturnType == typeof(void) ? " done" : " returned " + result));
    }
}
