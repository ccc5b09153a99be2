// A plain stand-in for the Unity engine, the host of this plug-in: only the UnityEngine members that src/ calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        // The stand-in has no scenes to unload, so it keeps nothing.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class ScriptableObject : Object
    {
        // Creates the object and calls its OnEnable, as the engine does.
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            var onEnable = typeof(T).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            onEnable?.Invoke(instance, null);
            return instance;
        }
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    // Set by the host: play mode, running in the editor, the player's version.
    public static class Application
    {
        public static bool isPlaying { get; set; }
        public static bool isEditor { get; set; }
        public static string version { get; set; } = "";
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

        // The asset saved under path in the engine's Resources folder, null where there is none.
        public static T Load<T>(string path) where T : Object
        {
            return s_assets.TryGetValue(path, out var asset) ? asset as T : null;
        }

        // What the editor does when it writes an asset into a Resources folder.
        public static void Save(string path, Object asset)
        {
            s_assets[path] = asset;
        }
    }
}
