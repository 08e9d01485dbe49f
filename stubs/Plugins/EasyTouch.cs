// Stand-in for the EasyTouch plug-in (global-namespace API): swipe events raised from gestures the host sends.
using UnityEngine;

public static class EasyTouch
{
    public enum SwipeDirection { Other, Left, Right }
    public delegate void SwipeHandler(Gesture gesture);
    public static event SwipeHandler On_SwipeStart, On_Swipe, On_SwipeEnd;

    internal static void Raise(int phase, Gesture g) => (phase == 0 ? On_SwipeStart : phase == 1 ? On_Swipe : On_SwipeEnd)?.Invoke(g);
}

public class Gesture
{
    public Vector2 startPosition, position;
    public EasyTouch.SwipeDirection swipe;
}

namespace UnityHost
{
    /// <summary>Host side of EasyTouch: a finger drag in screen pixels.</summary>
    public static class Gestures
    {
        /// <summary>Raises On_SwipeStart at from, On_Swipe at each of `moves` evenly spaced points up to to, then On_SwipeEnd at to.</summary>
        public static void Swipe(Vector2 from, Vector2 to, int moves = 1)
        {
            EasyTouch.Raise(0, Make(from, from));
            for (int i = 1; i <= moves; i++) EasyTouch.Raise(1, Make(from, from + (to - from) * ((float)i / moves)));
            EasyTouch.Raise(2, Make(from, to));
        }

        static Gesture Make(Vector2 start, Vector2 pos)
        {
            float dx = pos.x - start.x, dy = pos.y - start.y;
            // Mostly horizontal drags are Left/Right; anything else (vertical, diagonal, none) is Other.
            var dir = System.Math.Abs(dx) > 2 * System.Math.Abs(dy) ? (dx < 0 ? EasyTouch.SwipeDirection.Left : EasyTouch.SwipeDirection.Right) : EasyTouch.SwipeDirection.Other;
            return new Gesture { startPosition = start, position = pos, swipe = dir };
        }
    }
}
