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
                    case "send": Send(parts[1], parts.Length > 2 ? parts[2] : null); break;
                    case "swipe": Swipe(parts[1], parts.Length > 2 ? parts[2] : ""); break;
                    case "click": Click(line.Trim().Substring(6)); break;
                    case "link": Link(parts[1]); break;
                    case "slide": Slide(parts[1], float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "wait": Engine.RunSeconds(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "pause": Engine.Pause(true); break;
                    case "resume": Engine.Pause(false); break;
                    case "push": if (parts[1] == "token") Push.Token(parts[2]); else Push.Message(parts[2]); break;
                    case "quit": Application.Quit(); continue;
                    case "": break;
                    default: Console.WriteLine("commands: tap Component.Method [argument] | type Object text | send Object Message [Other] | swipe fromX toX | click Object-or-label | link TextObject | slide Object value | wait seconds | pause | resume | push token|message text | quit"); continue;
                }
            }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
            Engine.RunFrames(2);
            Show();
        }
        Engine.End();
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

    /// <summary>
    /// Sends a contact with the other object's collider as the physics engine reports it (OnCollision*: a collision at the
    /// other object's position; OnTrigger*: the collider), or calls the method on the object's scripts, even a hidden one's,
    /// as an animation event or another script would.
    /// </summary>
    public static void Send(string name, string message)
    {
        var words = (message ?? "").Split(' ');
        if (words.Length < 2)
        {
            var g = Engine.Objects.FirstOrDefault(o => o.name == name) ?? throw new Exception("no " + name);
            foreach (var script in g.GetComponents<MonoBehaviour>()) Engine.Call(script, words[0], null, true);
            return;
        }
        var other = Find(words[1]).GetComponent<Collider2D>();
        Engine.Send(Find(name), words[0], words[0].StartsWith("OnCollision") ? Contacts.Collision(other, other.transform.position) : other);
    }

    /// <summary>A horizontal finger drag across the middle of the screen, from one x (in pixels) to another.</summary>
    public static void Swipe(string from, string to)
    {
        float y = Screen.height / 2f;
        Gestures.Swipe(new Vector2(float.Parse(from, System.Globalization.CultureInfo.InvariantCulture), y), new Vector2(float.Parse(to, System.Globalization.CultureInfo.InvariantCulture), y), 4);
    }

    /// <summary>
    /// Clicks a button made in code, as a finger would: the active object of that name or path, or else the one showing that
    /// text (Object/text: showing that text under that object), up to its nearest enabled button (onClick, if interactable;
    /// a disabled Button component takes no click, as in Unity) or toggle (flipped, as its group allows).
    /// </summary>
    public static void Click(string target)
    {
        GameObject Showing(string text, string under) => Engine.Objects.Where(o => o.activeInHierarchy && Path(o).Contains(under))
            .FirstOrDefault(o => o.GetComponents<Component>().Any(c => c.GetType().GetProperty("text")?.GetValue(c) as string == text));
        int slash = target.LastIndexOf('/');
        var g = Engine.Objects.Where(o => o.activeInHierarchy).FirstOrDefault(o => o.name == target || Path(o).EndsWith("/" + target))
            ?? Showing(target, "/") ?? (slash > 0 ? Showing(target.Substring(slash + 1), "/" + target.Substring(0, slash + 1)) : null)
            ?? throw new Exception("no active " + target);
        for (var t = g.transform; t != null; t = t.parent)
        {
            if (t.GetComponents<UnityEngine.UI.Button>().FirstOrDefault(b => b.enabled) is UnityEngine.UI.Button button) { button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)); return; }
            var toggle = t.GetComponentsInChildren<UnityEngine.UI.Toggle>().FirstOrDefault(x => x.transform == t || x.transform.parent == t);
            if (toggle != null) { toggle.isOn = !toggle.isOn; return; }
        }
        throw new Exception("no button at " + target);
    }

    /// <summary>Sets the text of the active input field on the object of that name, as typing would.</summary>
    public static void Type(string name, string text)
    {
        var field = Find(name).GetComponents<Component>().FirstOrDefault(c => c.GetType().Name.EndsWith("InputField")) ?? throw new Exception("no input field on " + name);
        field.GetType().GetProperty("text").SetValue(field, text);
    }

    /// <summary>Runs a finger along the text on the object of that name and taps the first link it meets.</summary>
    public static void Link(string name)
    {
        var text = Find(name).GetComponent<TMPro.TMP_Text>() ?? throw new Exception("no text on " + name);
        var c = new Vector3[4];
        text.rectTransform.GetWorldCorners(c);
        for (float x = c[0].x; x <= c[2].x; x += (c[2].x - c[0].x) / 200)
        {
            var point = new Vector3(x, (c[0].y + c[2].y) / 2);
            if (TMPro.TMP_TextUtilities.FindIntersectingLink(text, point, null) >= 0) { Engine.PointerClick(text.gameObject, point); return; }
        }
        throw new Exception("no link in " + name);
    }

    /// <summary>Drags the slider on the object of that name to the value.</summary>
    public static void Slide(string name, float value) => Find(name).GetComponent<UnityEngine.UI.Slider>().value = value;

    /// <summary>The active object of that name, or of that path of names ending in it.</summary>
    public static GameObject Find(string name) =>
        Engine.Objects.Where(g => g.activeInHierarchy).FirstOrDefault(g => g.name == name || Path(g).EndsWith("/" + name)) ?? throw new Exception("no active " + name);

    public static string Path(GameObject g) => (g.transform.parent == null ? "" : Path(g.transform.parent.gameObject)) + "/" + g.name;

    /// <summary>Prints the panels that the game's scripts show, and every visible text, by path (a masked password as the game draws it).</summary>
    public static void Show()
    {
        foreach (var g in Engine.Objects.Where(g => g.activeInHierarchy))
        {
            var scripts = g.GetComponents<MonoBehaviour>().Where(m => m.enabled && m.GetType().Assembly != typeof(Engine).Assembly).Select(m => m.GetType().Name).ToList();
            var text = g.GetComponents<Component>().Where(c => !(c is Behaviour b) || b.enabled).Select(c => c.GetType().GetProperty("text")?.GetValue(c) as string).FirstOrDefault(t => !string.IsNullOrEmpty(t));
            var panels = g.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && (t.childCount > 0
                || t.GetComponents<Component>().All(c => c is Transform || c is UnityEngine.UI.Image i && i.enabled || c is UnityEngine.UI.Button))).Select(t => t.name).ToList();
            if (scripts.Count > 0 && panels.Count > 0) Console.WriteLine("[" + Path(g).TrimStart('/') + "] " + string.Join(", ", scripts) + " showing " + string.Join(", ", panels));
            if (text != null && g.GetComponents<UnityEngine.UI.InputField>().Any(f => f.contentType == UnityEngine.UI.InputField.ContentType.Password)) text = new string('*', text.Length);
            if (text != null) Console.WriteLine("  " + Path(g).TrimStart('/') + ": \"" + text + "\"");
            if (g.GetComponent<WMG_Series>() is WMG_Series series) Console.WriteLine("  " + Path(g).TrimStart('/') + ": points " + string.Join(" ", series.pointValues.Select(p => p.y)));
            if (g.name == "pathgrid" && g.GetComponent<SyranexVisualHintGrid>() is SyranexVisualHintGrid maze) ShowMaze(maze);
            if (g.name == "colorgrid" && g.GetComponent<SyranexVisualHintGrid>() is SyranexVisualHintGrid colours) ShowColorgrid(colours);
        }
    }

    /// <summary>
    /// Draws the maze as it is on screen: # the path, X an obstacle, G a checkpoint, C the character (with its turn), . the
    /// rest; then the lives left (the hearts not greyed out) and a wall hit (its marker on the maze).
    /// </summary>
    static void ShowMaze(SyranexVisualHintGrid maze)
    {
        var panel = maze.transform.parent;
        // Looked up without Transform.Find, which would make a blank child: the character sits in a heart while a life goes.
        var character = Child(panel, "movechar")?.GetComponent<RectTransform>();
        var goals = Child(panel, "cpgrid");
        var obstacles = panel.Cast<Transform>().Where(t => t.name.StartsWith("obstacle")).Select(t => t.GetComponent<RectTransform>().anchoredPosition).ToList();
        int lives = Child(SyranexQuestionsBase.Instance.QuestionPanel.transform, "LiveHolder").Cast<Transform>().Count(h => h.GetComponent<UnityEngine.UI.Image>().color.a == 1);
        for (int row = 0; row < maze.rows; row++)
        {
            var line = "";
            for (int column = 0; column < maze.columns; column++)
            {
                int i = column + row * maze.columns;
                var at = maze.GetComponent<RectTransform>().anchoredPosition + maze.GetCellPosition(column, row);
                line += character != null && (at - character.anchoredPosition).magnitude < maze.cellSize / 2 ? 'C'
                    : goals.childCount > i && goals.GetChild(i).GetComponent<UnityEngine.UI.Image>() is var goal && goal.sprite != null && goal.color.a > 0 ? 'G'
                    : obstacles.Any(o => (o - at).magnitude < maze.cellSize / 2) ? 'X'
                    : maze.transform.GetChild(i).GetComponent<UnityEngine.UI.Image>().sprite?.name == "grid_path" ? '#' : '.';
            }
            Console.WriteLine("  maze " + line + (row == 0 ? "   " + (character == null ? "" : "character turned " + character.localEulerAngles.z + " degrees, ") + "lives " + lives
                + (Child(panel, "HittingAWall") != null ? ", a wall hit" : "") : ""));
        }
    }

    /// <summary>
    /// Draws a colour grid as it is on screen, each cell by the nearest of the colours that the game gives it: # coloured (the
    /// given half's pattern and the player's picks), . plain, + a right pick, x a wrong one.
    /// </summary>
    static void ShowColorgrid(SyranexVisualHintGrid grid)
    {
        var marks = new[] { ('#', "_highlightColorgridField"), ('.', "_stdColorgridField"), ('+', "_correctColorgridField"), ('x', "_wrongColorgridField") }
            .Select(m => (mark: m.Item1, colour: (Color)typeof(SyranexQuestionsMath).GetField(m.Item2, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(SyranexQuestionsBase.Instance))).ToList();
        for (int row = 0; row < grid.rows; row++)
        {
            var line = "";
            for (int column = 0; column < grid.columns; column++)
            {
                var c = grid.transform.GetChild(column + row * grid.columns).GetComponent<UnityEngine.UI.Image>().color;
                line += marks.OrderBy(m => Math.Pow(m.colour.r - c.r, 2) + Math.Pow(m.colour.g - c.g, 2) + Math.Pow(m.colour.b - c.b, 2)).First().mark;
            }
            Console.WriteLine("  colorgrid " + line);
        }
    }

    static Transform Child(Transform parent, string name) => parent.Cast<Transform>().FirstOrDefault(t => t.name == name);
}
