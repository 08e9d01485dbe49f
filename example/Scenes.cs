// The host's part that the unwritten scenes would hold: scene 0 (the splash) and scene 1 (the game's singletons).
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityHost;

public static class Scenes
{
    /// <summary>Registers the scene builders with the engine stand-in.</summary>
    public static void Register()
    {
        Engine.RegisterScene(0, Splash);
        Engine.RegisterScene(1, Game);
    }

    static void Splash()
    {
        new GameObject("SplashScreen").AddComponent<SyranexSplashScreen>();
    }

    static void Game()
    {
        new GameObject("Syranex");
    }

    /// <summary>
    /// Places a script on a new inactive object, with its inspector references filled as a scene would hold them;
    /// the object wakes when it, or its parent, is activated.
    /// </summary>
    static T Place<T>(string name, Transform parent = null) where T : MonoBehaviour
    {
        var g = new GameObject(name);
        g.SetActive(false);
        g.transform.SetParent(parent, false);
        var c = g.AddComponent<T>();
        Wire(c);
        return c;
    }

    /// <summary>
    /// Fills the inspector fields that a scene leaves unset: engine components and objects become children named after the
    /// field (objects start hidden, as panels do), and arrays, lists, strings and serializable classes become empty, as
    /// Unity's serialization makes them.
    /// </summary>
    static void Wire(MonoBehaviour c)
    {
        for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.GetValue(c) != null && !(f.GetValue(c) is UnityEngine.Object o && !o) || f.IsNotSerialized || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                var type = f.FieldType;
                if (type == typeof(GameObject)) { var g = Child(c, f.Name); g.SetActive(false); f.SetValue(c, g); }
                else if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(Engine).Assembly && !type.IsAbstract)
                    f.SetValue(c, type == typeof(Transform) ? Child(c, f.Name).transform : Child(c, f.Name).AddComponent(type));
                else if (type == typeof(string)) f.SetValue(c, "");
                else if (type.IsArray) f.SetValue(c, Array.CreateInstance(type.GetElementType(), 0));
                else if (typeof(IList).IsAssignableFrom(type) || type.IsSerializable && !type.IsValueType && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(Engine).Assembly)
                    f.SetValue(c, Activator.CreateInstance(type));
            }
    }

    static GameObject Child(Component c, string name)
    {
        var g = new GameObject(name);
        g.transform.SetParent(c.transform, false);
        return g;
    }
}
