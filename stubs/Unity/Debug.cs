// Stand-in for the Unity engine (UnityEngine): Debug (to standard output), Gizmos and LayerMask. Not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>Writes each message as one line on standard output.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(Text(message));
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + Text(message));
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }

    /// <summary>Scene-view drawing of the editor; there is no scene view here, so nothing is drawn.</summary>
    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public struct LayerMask
    {
        static readonly string[] builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>The index of a built-in layer, or -1 for an unknown name.</summary>
        public static int NameToLayer(string layerName)
        {
            return layerName == null ? -1 : Array.IndexOf(builtInLayers, layerName);
        }
    }
}
