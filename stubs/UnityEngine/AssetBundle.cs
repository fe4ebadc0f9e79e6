/*
 * Stand-in for Unity's asset bundles, resources and audio mixing (not the engine). A bundle here is
 * the plain-text placeholder that src/assets/ferretstick holds: the bundle's name, then a line per
 * prefab, "name: Component, Component", each component named by its type in this assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<GameObject> assets = new();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            string[] lines = new StreamReader(stream).ReadToEnd()
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(line => !line.StartsWith('#')).ToArray();
            AssetBundle bundle = new() { name = lines[0] };
            foreach (string line in lines.Skip(1))
            {
                string[] parts = line.Split([':', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                GameObject prefab = new(parts[0]) { asset = true };
                foreach (string component in parts.Skip(1))
                    prefab.AddComponent(typeof(AssetBundle).Assembly.GetType(component) ??
                                        typeof(AssetBundle).Assembly.GetType("UnityEngine." + component)!);
                bundle.assets.Add(prefab);
            }

            return bundle;
        }

        public T? LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name == name);
        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().ToArray();
    }

    public class AudioSource : Behaviour
    {
        public Audio.AudioMixerGroup? outputAudioMixerGroup;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> groups;

        public AudioMixer(params string[] groupNames) =>
            groups = groupNames.Select(n => new AudioMixerGroup { name = n }).ToList();

        public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name.Contains(subPath)).ToArray();
    }

    public class AudioMixerGroup : Object
    {
    }
}
