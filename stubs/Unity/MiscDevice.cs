// Stand-in for Unity's device services: Screen, ScreenOrientation, SystemInfo, Input and Handheld.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3 }

    public static class Screen
    {
        /// <summary>A phone screen of 1080 x 1920 pixels, turned as the orientation says.</summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int width => orientation == ScreenOrientation.LandscapeLeft ? 1920 : 1080;
        public static int height => orientation == ScreenOrientation.LandscapeLeft ? 1080 : 1920;
    }

    public static class SystemInfo
    {
        public static string deviceModel => RuntimeInformation.OSDescription;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
    }

    public static class Handheld
    {
        public static void Vibrate() => UnityHost.Device.Vibrations++;
    }
}

namespace UnityHost
{
    /// <summary>The host's side of the device: how often the phone vibrated.</summary>
    public static class Device
    {
        public static int Vibrations;
    }
}
