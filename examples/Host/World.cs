/*
 * The host's part, which the game and the BepInEx loader play in a real install: it loads the
 * plugin as BepInEx does (before the game's scene wakes), then builds the game world as the game
 * does at start. The tests build the same world.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.Audio;

public static class World
{
    /// <summary>The game's own items that the recipe, the drops and the loot tables name.</summary>
    public static readonly string[] Items =
        ["Honey", "Wisp", "YggdrasilWood", "BoneFragments", "Raspberry", "Mushroom", "Resin", "Flint", "Amber", "Ruby"];

    public static FerretStick.FerretStick Plugin = null!;
    public static Player Player = null!;

    /// <summary>Runs once per process, as Harmony's patches can be applied only once.</summary>
    public static void Start()
    {
        if (Plugin) return;
        BepInPlugin plugin = typeof(FerretStick.FerretStick).GetCustomAttribute<BepInPlugin>()!;
        Debug.Log($"[BepInEx] Loading [{plugin.Name} {plugin.Version}]");
        Plugin = new GameObject("BepInEx_Manager").AddComponent<FerretStick.FerretStick>();
        Debug.Log($"[BepInEx] Loaded [{plugin.Name} {plugin.Version}]");

        GameObject[] items = Items.Select(name => new GameObject(name).AddComponent<ItemDrop>().gameObject).ToArray();
        GameObject workbench = new GameObject("piece_workbench").AddComponent<CraftingStation>().gameObject;
        Wake<ZNetScene>("_NetScene", scene => scene.m_prefabs.AddRange([.. items, workbench]));
        Wake<ObjectDB>("_ObjectDB", db => db.m_items.AddRange(items));
        Wake<SpawnSystem>("_SpawnSystem", _ => { });
        Player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
    }

    /// <summary>A scene object whose serialized fields are set before it wakes.</summary>
    public static T Wake<T>(string name, Action<T> setup) where T : Component
    {
        GameObject gameObject = new(name);
        gameObject.SetActive(false);
        T component = gameObject.AddComponent<T>();
        setup(component);
        gameObject.SetActive(true);
        return component;
    }

    public static AudioMan WakeAudio(params string[] mixerGroups) =>
        Wake<AudioMan>("_AudioMan", audio => audio.m_masterMixer = new AudioMixer(mixerGroups));

    /// <summary>A tamed ferret as the game loads one: its saved state is restored, then it wakes.</summary>
    public static GameObject SpawnTamed(string prefabName, Vector3 position)
    {
        GameObject prefab = ZNetScene.instance!.GetPrefab(prefabName)!;
        prefab.SetActive(false);
        GameObject ferret = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
        prefab.SetActive(true);
        ferret.GetComponent<Character>()!.m_tamed = true;
        ferret.SetActive(true);
        return ferret;
    }
}
