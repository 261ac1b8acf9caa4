// The start: does the Unity player's part. It registers the scenes and Resources, loads the plugins
// through the BepInEx chainloader, loads scene 0 and runs frames in real time. Console lines: a key
// or button name (or several joined by '+') presses it for one frame; "click <label>" clicks an
// IMGUI button; "call <Type>.<Method> [args]" calls a public method on the first active component
// of that type; "set <Type>.<field> <value>" sets a public field, static or on the first active
// component of that type, as a menu control or the inspector would; "quit". One line is taken a
// frame. The IMGUI text screen is printed whenever it changes, with the log.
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
            else if (line.StartsWith("set ")) Set(line.Substring(4).Split(' ', StringSplitOptions.RemoveEmptyEntries));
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

    /// <summary>The type that "<Type>" or "<Type>#<n>" names, and its n-th active component in FindObjectsOfType order (#1, the default, is the first).</summary>
    static Type FindType(string name, out UnityEngine.Object target)
    {
        string[] parts = name.Split('#');
        Type type = FindType(parts[0]) ?? throw new ArgumentException("no component type " + parts[0]);
        target = UnityEngine.Object.FindObjectsOfType(type).ElementAtOrDefault((parts.Length > 1 ? int.Parse(parts[1]) : 1) - 1);
        return type;
    }

    /// <summary>Calls a public method as a UI button wired in the editor would; a component parameter takes the first active one of its type.</summary>
    static void Call(string[] words)
    {
        int dot = words[0].LastIndexOf('.');
        Type type = FindType(words[0].Substring(0, dot), out UnityEngine.Object target);
        string methodName = words[0].Substring(dot + 1);
        if (target == null) throw new ArgumentException("no active " + type.Name);
        MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !typeof(Component).IsAssignableFrom(p.ParameterType)) == words.Length - 1)
            ?? throw new ArgumentException("no public method " + methodName + " taking " + (words.Length - 1) + " arguments");
        int next = 1;
        object[] args = method.GetParameters().Select(p =>
            typeof(Component).IsAssignableFrom(p.ParameterType) ? UnityEngine.Object.FindObjectOfType(p.ParameterType)
            : Parse(words[next++], p.ParameterType)).ToArray();
        object result = method.Invoke(method.IsStatic ? null : target, args);
        Console.WriteLine("> " + type.Name + "." + methodName + (method.ReturnType == typeof(void) ? " done" : " returned " + result));
    }

    /// <summary>Sets a public field as a menu control bound to it or the inspector would: a static one on the type, else on the active component named.</summary>
    static void Set(string[] words)
    {
        int dot = words.Length == 2 ? words[0].LastIndexOf('.') : -1;
        if (dot < 1) throw new ArgumentException("usage: set <Type>.<field> <value>");
        string typeName = words[0].Substring(0, dot), fieldName = words[0].Substring(dot + 1);
        Type type = FindType(typeName, out UnityEngine.Object active);
        FieldInfo field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            ?? throw new ArgumentException("no public field " + fieldName + " on " + type.Name);
        object target = field.IsStatic ? null : active ?? throw new ArgumentException("no active " + type.Name);
        field.SetValue(target, Parse(words[1], field.FieldType));
        Console.WriteLine("> " + type.Name + "." + field.Name + " = " + field.GetValue(target));
    }

    /// <summary>A console word as a value of the type: an enum by name, a bool, a number or a string.</summary>
    static object Parse(string word, Type type) =>
        !type.IsEnum ? Convert.ChangeType(word, type, System.Globalization.CultureInfo.InvariantCulture)
        : Enum.GetNames(type).FirstOrDefault(n => n.Equals(word, StringComparison.OrdinalIgnoreCase)) is string name ? Enum.Parse(type, name)
        : throw new ArgumentException("no " + type.Name + " named " + word);
}
