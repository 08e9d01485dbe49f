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
        Engine.RunSeconds(4.1f);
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
                    case "wait": Engine.RunSeconds(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "quit": return;
                    case "": break;
                    default: Console.WriteLine("commands: tap Component.Method [argument] | wait seconds | quit"); continue;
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
        Engine.Call(component, method, argument == null ? null : new object[] { argument });
    }

    /// <summary>Prints the active objects that hold a script, and every visible text.</summary>
    public static void Show()
    {
        foreach (var g in Engine.Objects.Where(g => g.activeInHierarchy))
        {
            var scripts = g.GetComponents<MonoBehaviour>().Where(m => m.enabled).Select(m => m.GetType().Name).ToList();
            var text = g.GetComponents<Component>().Select(c => c.GetType().GetProperty("text")?.GetValue(c) as string).FirstOrDefault(t => !string.IsNullOrEmpty(t));
            if (scripts.Count > 0) Console.WriteLine("[" + g.name + "] " + string.Join(", ", scripts));
            if (text != null) Console.WriteLine("  \"" + text + "\"");
        }
    }
}
