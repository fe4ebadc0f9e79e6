/*
 * Routes the audio of the mod's asset bundles to the game's SFX mixer group, so the effects volume
 * slider also scales them. Bundles are registered through PatchAssetBundle, which takes a bundle
 * directly or finds one by name among loaded bundles or embedded resources. After AudioMan.Awake,
 * the postfix resolves the SFX group, then sets every AudioSource in every bundled prefab. It then
 * walks, breadth-first through a queue, the prefabs that the serialized fields of those prefabs'
 * components point to, and routes only sources there that have no group yet. A shared processed
 * set stops any prefab from being visited twice, field lists are cached per type, and nesting is
 * capped by MaxFieldDepth. Bundles must be registered before AudioMan.Awake runs, because only the
 * postfix reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Audio;

namespace SoundMixManager;

[HarmonyPatch]
public static class SoundMixMan
{
    /// <summary>
    /// Bundles registered for routing; the check in the first overload keeps null and duplicate
    /// entries out.
    /// </summary>
    private static readonly List<AssetBundle> Bundles = new();
    /// <summary>
    /// Cached result of ResolveSfxGroup; once it is set, later calls return it without searching
    /// any mixer again.
    /// </summary>
    private static AudioMixerGroup? _sfxGroup;
    /// <summary>
    /// Bound on how deep CollectFromValue descends into nested collections and serializable
    /// objects; a value reached at depth 4 is not opened further.
    /// </summary>
    private const int MaxFieldDepth = 4;

    public static void PatchAssetBundle(AssetBundle assetBundle)
    {
        if (assetBundle != null && !Bundles.Contains(assetBundle)) Bundles.Add(assetBundle);
    }

    public static void PatchAssetBundle(string assetBundleFileName, string folderName = "assets")
    {
        if (string.IsNullOrEmpty(assetBundleFileName)) return;

        AssetBundle assetBundle = Resources.FindObjectsOfTypeAll<AssetBundle>()
            .FirstOrDefault(a => a.name == assetBundleFileName);
        if (assetBundle == null)
        {
            // Fall back to an embedded resource.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourcePath = $"{assembly.GetName().Name}.{folderName}.{assetBundleFileName}";
            try
            {
                Stream? stream = assembly.GetManifestResourceStream(resourcePath);
                if (stream != null) assetBundle = AssetBundle.LoadFromStream(stream);
            }
            catch
            {
                // Not bundled here; PatchAssetBundle(null) below is a no-op.
            }
        }

        // When neither lookup found a bundle, assetBundle is null and the overload's null check
        // registers nothing.
        PatchAssetBundle(assetBundle);
    }

    /// <summary>Valheim's SFX mixer group, found once and cached.</summary>
    private static AudioMixerGroup? ResolveSfxGroup(AudioMixer? masterMixer)
    {
        // Returns the cached group; a failed lookup leaves the cache null, so a later Awake
        // searches again.
        if (_sfxGroup != null) return _sfxGroup;
        if (masterMixer == null) return null;

        // The empty sub-path lists the mixer's groups, and the one named SFX, ignoring case, is
        // taken; the path searches below run only when no name matches.
        AudioMixerGroup? group = masterMixer.FindMatchingGroups(string.Empty)
            .FirstOrDefault(g => string.Equals(g.name, "SFX", StringComparison.OrdinalIgnoreCase));
        // Fall back to matching group paths for older mixer setups.
        _sfxGroup = group ??
                    masterMixer.FindMatchingGroups("SFX").FirstOrDefault() ??
                    masterMixer.FindMatchingGroups("Sfx").FirstOrDefault();
        return _sfxGroup;
    }

    [HarmonyPatch(typeof(AudioMan), nameof(AudioMan.Awake))]
    [HarmonyPostfix]
    private static void AudioMan_Awake_Postfix(AudioMan __instance)
    {
        // With nothing registered, or no AudioMan, there is nothing to route.
        if (Bundles.Count == 0 || __instance == null) return;

        AudioMixerGroup? sfxGroup = ResolveSfxGroup(__instance.m_masterMixer);
        // Without an SFX group nothing is changed, and the mod's sources keep their current
        // output.
        if (sfxGroup == null)
        {
            Debug.LogWarning(
                $"[{Assembly.GetExecutingAssembly().GetName().Name}] SoundMixMan: Valheim's SFX mixer group was not found; mod sounds will ignore the volume slider.");
            return;
        }

        // Shared by both passes, so a prefab that is bundled and also referenced is handled only
        // once, as a bundled prefab.
        HashSet<GameObject> processed = new();
        Queue<GameObject> queue = new();
        int bundledCount = 0;
        int referencedCount = 0;

        foreach (AssetBundle assetBundle in Bundles)
        {
            if (assetBundle == null) continue;
            foreach (GameObject prefab in assetBundle.LoadAllAssets<GameObject>())
            {
                // HashSet.Add returns false for a prefab already seen, e.g. one loaded from two
                // registered bundles.
                if (prefab == null || !processed.Add(prefab)) continue;
                foreach (AudioSource source in prefab.GetComponentsInChildren<AudioSource>(true))
                {
                    // Bundled sources are overwritten unconditionally, even when they already had
                    // a group.
                    source.outputAudioMixerGroup = sfxGroup;
                    bundledCount++;
                }

                // Seeds the queue for the second pass with everything this prefab references.
                CollectReferences(prefab, queue);
            }
        }

        // Prefabs reachable from the bundled effects (hit effects spawned by
        // Valheim's combat code, for instance) get the same treatment.
        while (queue.Count > 0)
        {
            GameObject prefab = queue.Dequeue();
            // Bundled prefabs are already in processed, so reaching them again through a reference
            // adds nothing.
            if (prefab == null || !processed.Add(prefab)) continue;
            foreach (AudioSource source in prefab.GetComponentsInChildren<AudioSource>(true))
            {
                // Referenced prefabs that the game owns keep their existing routing; only sources
                // with no group are changed.
                if (source.outputAudioMixerGroup != null) continue; // already routed (a bundled effect)
                source.outputAudioMixerGroup = sfxGroup;
                referencedCount++;
            }

            CollectReferences(prefab, queue);
        }

        Debug.Log(
            $"[{Assembly.GetExecutingAssembly().GetName().Name}] SoundMixMan: routed {bundledCount} bundled and {referencedCount} referenced AudioSource(s) to mixer group '{sfxGroup.name}'.");
    }

    /// <summary>Prefabs referenced by any component of <paramref name="prefab"/>, queued for routing.</summary>
    private static void CollectReferences(GameObject prefab, Queue<GameObject> queue)
    {
        // Skip Transforms: the GameObject-to-Transform-to-GameObject self loop adds
        // nothing (those GameObjects are by definition this one, already visited).
        foreach (Component component in prefab.GetComponentsInChildren<Component>(true))
        {
            // Null component entries are skipped, because GetType would throw on them.
            if (component == null || component is Transform) continue;
            // Top-level components start at depth 0; the depth only grows when the walk enters a
            // collection or a nested object.
            CollectFromObject(component, component.GetType(), queue, 0);
        }
    }

    private static void CollectFromObject(object owner, Type type, Queue<GameObject> queue, int depth)
    {
        foreach (FieldInfo field in GetFields(type))
        {
            object? value;
            try
            {
                // Fields whose read throws are skipped, so one unreadable field does not stop the
                // walk.
                value = field.GetValue(owner);
            }
            catch
            {
                continue;
            }

            CollectFromValue(value, queue, depth);
        }
    }

    private static void CollectFromValue(object? value, Queue<GameObject> queue, int depth)
    {
        switch (value)
        {
            case null:
                return;
            // The second null check uses Unity's overloaded equality, which also treats destroyed
            // objects as null even though the pattern matched.
            case GameObject go:
                if (go != null) queue.Enqueue(go);
                return;
            case Component component:
                // A reference to a component stands for its whole GameObject, which is queued.
                if (component != null) queue.Enqueue(component.gameObject);
                return;
            // Other Unity objects, such as clips and materials, and strings are not walked any
            // further.
            case UnityEngine.Object or string:
                return; // other asset references the game owns, and non-serialized strings
            case System.Collections.IEnumerable enumerable:
                if (depth >= MaxFieldDepth) return;
                foreach (object? item in enumerable) CollectFromValue(item, queue, depth + 1);
                return;
        }

        Type type = value.GetType();
        // Stops at primitives, enums, types without [Serializable], or the depth limit; anything
        // else has its own fields walked one level deeper.
        if (depth >= MaxFieldDepth || type.IsPrimitive || type.IsEnum || !type.IsSerializable) return;
        CollectFromObject(value, type, queue, depth + 1);
    }

    // Cache per type so the (unchanging) set of serializable fields is only resolved once.
    private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new();

    /// <summary>
    /// Gathers fields from the type and each of its base types, up to but not including
    /// MonoBehaviour, Component and object; DeclaredOnly returns each field once at its own level.
    /// </summary>
    private static FieldInfo[] GetFields(Type type)
    {
        if (FieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;

        List<FieldInfo> fields = new();
        for (Type? current = type;
             current != null && current != typeof(MonoBehaviour) && current != typeof(Component) &&
             current != typeof(object);
             current = current.BaseType)
        {
            foreach (FieldInfo field in current.GetFields(BindingFlags.Public | BindingFlags.NonPublic |
                                                          BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // [NonSerialized] fields are left out.
                if (field.IsNotSerialized) continue;
                Type fieldType = field.FieldType;
                // Fields that can hold no object reference are left out.
                if (fieldType.IsPrimitive || fieldType.IsEnum || fieldType == typeof(string) ||
                    fieldType == typeof(decimal)) continue;
                // A private field is kept only if it is [SerializeField], holds a Unity object, or
                // is a collection or serializable type.
                if (field.IsPrivate && field.GetCustomAttribute<SerializeField>() == null &&
                    !typeof(UnityEngine.Object).IsAssignableFrom(fieldType) && !IsCollectionOrSerializable(fieldType))
                    continue;
                fields.Add(field);
            }
        }

        FieldInfo[] resolved = fields.ToArray();
        FieldCache[type] = resolved;
        return resolved;
    }

    private static bool IsCollectionOrSerializable(Type type) =>
        typeof(System.Collections.IEnumerable).IsAssignableFrom(type) || type.IsSerializable;
}
