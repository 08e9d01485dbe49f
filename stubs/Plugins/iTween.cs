// Stand-in for the iTween plug-in: MoveTo eases its target's world x to the value given over "time" seconds of game time.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    float from, to, duration, elapsed;

    public static Hashtable Hash(params object[] args)
    {
        var h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    /// <summary>Starts a move of the target to args["x"] over args["time"] seconds (default 1); a new move replaces a running one.</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        var tween = target.GetComponent<iTween>();
        if (tween == null) tween = target.AddComponent<iTween>();
        tween.from = target.transform.position.x;
        tween.to = args.ContainsKey("x") ? System.Convert.ToSingle(args["x"]) : tween.from;
        tween.duration = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
        tween.elapsed = 0;
        tween.enabled = true;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
        // iTween's default easing, easeOutExpo, landing exactly on the target at the end.
        float x = t >= 1 ? to : from + (to - from) * (1 - Mathf.Pow(2, -10 * t));
        var p = transform.position;
        transform.position = new Vector3(x, p.y, p.z);
        if (t >= 1) enabled = false;
    }
}
