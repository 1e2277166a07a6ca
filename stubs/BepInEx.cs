// Stand-in for the BepInEx loader, which cannot be had here: the attributes and base class that
// Plugin uses, its logger writing to the console, and UnpatchSelf from the loader's own fork of
// Harmony, which the NuGet Lib.Harmony lacks.
using System;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string processName) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; } = new ManualLogSource();
    }

    public sealed class ManualLogSource
    {
        public void LogInfo(object data) { Console.WriteLine("[Info] " + data); }
    }
}

namespace HarmonyLib
{
    public static class HarmonyUnpatchSelf
    {
        public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); }
    }
}
