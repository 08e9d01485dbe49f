// The host: starts scene 0, runs frames, prints the visible texts and takes typed taps (see README).
using System;
using System.Linq;
using UnityEngine;
using UnityHost;

public static class Program
{
    public static void Main(string[] args)
    {
        Engine.EchoLog = args.Contains("--log");
        Scenes.Register();
        Engine.LoadScene(0);
        Console.WriteLine("== scene 0");
        Show();
        Engine.RunSeconds(5);
        Console.WriteLine("== scene " + Engine.ActiveScene);
        Show();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(' ', 3);
            try
            {
                switch (parts[0])
                {
                    case "tap": Tap(parts[1], parts.Length > 2 ? parts[2] : null); break;
                    case "type": Type(parts[1], parts.Length > 2 ? parts[2] : ""); break;
                    case "click": Click(parts[1]); break;
                    case "wait": Engine.RunSeconds(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "quit": return;
                    case "": break;
                    default: Console.WriteLine("commands: tap Component.Method [argument] | click Object | type Object text | wait seconds | quit"); continue;
                }
            }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
            Engine.RunFrames(2);
            Show();
        }
    }

    /// <summary>Calls a scene button's handler on the active component of that type, as the scene's wiring would.</summary>
    public static void Tap(string target, string argument)
    {
        var dot = target.LastIndexOf('.');
        string type = target.Substring(0, dot), method = target.Substring(dot + 1);
        var component = Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<MonoBehaviour>())
            .FirstOrDefault(c => c.GetType().Name == type) ?? throw new Exception("no active " + type);
        var parameter = component.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.GetParameters().FirstOrDefault();
        object value = argument == null ? null
            : parameter?.ParameterType == typeof(GameObject) ? Find(argument)
            : parameter?.ParameterType == typeof(int) ? int.Parse(argument)
            : parameter?.ParameterType == typeof(bool) ? bool.Parse(argument) : argument;
        Engine.Call(component, method, argument == null ? null : new[] { value });
    }

    /// <summary>Clicks the button on the active object of that name (or path ending): its listeners run when it is interactable.</summary>
    public static void Click(string name)
    {
        var button = Find(name).GetComponent<UnityEngine.UI.Button>();
        if (button.isActiveAndEnabled && button.interactable) button.onClick.Invoke();
        else Console.WriteLine("! " + name + " is not interactable");
    }

    /// <summary>Sets the text of the active input field on the object of that name, as typing would.</summary>
    public static void Type(string name, string text)
    {
        var field = Find(name).GetComponents<Component>().FirstOrDefault(c => c.GetType().Name.EndsWith("InputField")) ?? throw new Exception("no input field on " + name);
        field.GetType().GetProperty("text").SetValue(field, text);
    }

    /// <summary>The active object of that name, or of that path of names ending in it.</summary>
    public static GameObject Find(string name) =>
        Engine.Objects.Where(g => g.activeInHierarchy).FirstOrDefault(g => g.name == name || Path(g).EndsWith("/" + name)) ?? throw new Exception("no active " + name);

    static string Path(GameObject g) => (g.transform.parent == null ? "" : Path(g.transform.parent.gameObject)) + "/" + g.name;

    /// <summary>Prints the panels that the game's scripts show, and every visible text, by path.</summary>
    public static void Show()
    {
        foreach (var g in Engine.Objects.Where(g => g.activeInHierarchy))
        {
            var scripts = g.GetComponents<MonoBehaviour>().Where(m => m.enabled && m.GetType().Assembly != typeof(Engine).Assembly).Select(m => m.GetType().Name).ToList();
            var text = g.GetComponents<Component>().Select(c => c.GetType().GetProperty("text")?.GetValue(c) as string).FirstOrDefault(t => !string.IsNullOrEmpty(t));
            var panels = g.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && (t.childCount > 0 || t.GetComponents<Component>().Length == 1)).Select(t => t.name).ToList();
            if (scripts.Count > 0 && panels.Count > 0) Console.WriteLine("[" + Path(g).TrimStart('/') + "] " + string.Join(", ", scripts) + " showing " + string.Join(", ", panels));
            if (text != null) Console.WriteLine("  " + Path(g).TrimStart('/') + ": \"" + text + "\"");
        }
    }
}
