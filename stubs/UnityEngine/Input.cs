// Stand-in for the Unity engine: input (nothing pressed unless a driver sets it), the screen and the device id.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        /// The driver (or a test) sets these for a frame and clears them afterwards; a button pressed in a
        /// frame is held in it.
        public static KeyCode? keyDown;
        public static readonly bool[] mouseButtonsDown = new bool[3];

        public static bool GetKeyDown(KeyCode key) => keyDown == key;
        public static bool GetMouseButton(int button) => mouseButtonsDown[button];
        public static bool GetMouseButtonDown(int button) => mouseButtonsDown[button];
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public static class SystemInfo
    {
        /// OBVOTO_DEVICE_ID if set (so two processes on one machine differ), else derived from the machine name.
        public static string deviceUniqueIdentifier { get; } = Environment.GetEnvironmentVariable("OBVOTO_DEVICE_ID")
            ?? Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }
}
