/*
 * Stand-in for the BepInEx mod loader's plugin base (not the loader): a plugin's Config is its
 * ConfigFile at BepInEx/config/<GUID>.cfg under the working directory. The example host does the
 * loader's part of adding the plugin component.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        private ConfigFile? config;

        public ConfigFile Config => config ??= new ConfigFile(
            Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>()!.GUID + ".cfg"));
    }
}
