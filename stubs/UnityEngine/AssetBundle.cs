/*
 * Stand-in for Unity's asset bundles, resources and audio mixing (not the engine). A bundle here is
 * the plain-text placeholder that src/assets/ferretstick holds: the bundle's name, then a line per
 * prefab, "name: Component, Component", each component named by its type in this assembly. As in Unity,
 * a bundle loaded from a stream reads its assets from that stream when they are first loaded, so the
 * stream must stay open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private Stream stream = null!;
        private List<GameObject>? assets;

        public static AssetBundle LoadFromStream(Stream stream) => new() { stream = stream, name = Lines(stream)[0] };

        private static string[] Lines(Stream stream)
        {
            stream.Position = 0;
            return new StreamReader(stream, leaveOpen: true).ReadToEnd()
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(line => !line.StartsWith('#')).ToArray();
        }

        private List<GameObject> Assets()
        {
            if (assets != null) return assets;
            assets = new List<GameObject>();
            foreach (string line in Lines(stream).Skip(1))
            {
                string[] parts = line.Split([':', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                GameObject prefab = new(parts[0]) { asset = true };
                foreach (string component in parts.Skip(1))
                    prefab.AddComponent(typeof(AssetBundle).Assembly.GetType(component) ??
                                        typeof(AssetBundle).Assembly.GetType("UnityEngine." + component)!);
                assets.Add(prefab);
            }

            return assets;
        }

        public T? LoadAsset<T>(string name) where T : Object => Assets().OfType<T>().FirstOrDefault(a => a.name == name);
        public T[] LoadAllAssets<T>() where T : Object => Assets().OfType<T>().ToArray();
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
