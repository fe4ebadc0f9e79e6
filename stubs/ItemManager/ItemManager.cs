/*
 * Small working replacement for the ItemManager mod library, compiled into the plugin as that
 * library is meant to be. Registered prefabs join the game's ZNetScene when it wakes; items join
 * ObjectDB when it wakes, with a recipe built from the code's values or, with
 * Configurability.Full, from settings in the plugin's config file that default to those values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using CreatureManager;
using HarmonyLib;
using UnityEngine;

namespace ItemManager;

/// <summary>
/// The library's CraftingTable lists many more stations; this stub has only the workbench, so a
/// config value naming any other station fails to parse.
/// </summary>
public enum CraftingTable
{
    [InternalName("piece_workbench")] Workbench
}

/// <summary>
/// The library's Configurability is a set of flags with partial choices such as recipe only; this
/// stub has just these two values.
/// </summary>
public enum Configurability
{
    Disabled,
    Full
}

[HarmonyPatch]
public static class PrefabManager
{
    private static readonly List<GameObject> Prefabs = new();

    /// <summary>Loads the bundle once, from the plugin's embedded assets/&lt;bundle&gt;, and returns its prefab.</summary>
    public static GameObject RegisterPrefab(string assetBundleFileName, string prefabName)
    {
        AssetBundle bundle = Resources.FindObjectsOfTypeAll<AssetBundle>().FirstOrDefault(b => b.name == assetBundleFileName)
                             ?? LoadBundle(assetBundleFileName);
        GameObject prefab = bundle.LoadAsset<GameObject>(prefabName)!;
        Prefabs.Add(prefab);
        return prefab;
    }

    private static AssetBundle LoadBundle(string assetBundleFileName)
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        Stream stream = assembly.GetManifestResourceStream($"{assembly.GetName().Name}.assets.{assetBundleFileName}")!;
        return AssetBundle.LoadFromStream(stream);
    }

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    [HarmonyPostfix]
    private static void ZNetScene_Awake(ZNetScene __instance) => __instance.m_prefabs.AddRange(Prefabs);
}

public class CraftingStationList
{
    internal CraftingTable Table;
    internal int Level = 1;

    /// <summary>
    /// The library's station list keeps every station added; this stub holds a single station, so
    /// each Add replaces the table and level set by the one before.
    /// </summary>
    public void Add(CraftingTable table, int level)
    {
        Table = table;
        Level = level;
    }
}

/// <summary>Requirements in the config's form: "Name:Amount" separated by commas.</summary>
public class RequiredResourceList
{
    private readonly List<string> requirements = new();

    public void Add(string itemName, int amount) => requirements.Add($"{itemName}:{amount}");

    public override string ToString() => string.Join(",", requirements);

    internal static Dictionary<string, int> Parse(string text) => text
        .Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
        .Select(r => r.Split(':')).ToDictionary(r => r[0].Trim(), r => int.Parse(r[1]));
}

[HarmonyPatch]
public class Item
{
    private static readonly List<Item> Items = new();

    public readonly GameObject Prefab;
    public readonly CraftingStationList Crafting = new();
    public readonly RequiredResourceList RequiredItems = new();
    public readonly RequiredResourceList RequiredUpgradeItems = new();
    public int CraftAmount = 1;
    public Configurability Configurable = Configurability.Disabled;

    public Item(string assetBundleFileName, string prefabName)
    {
        Prefab = PrefabManager.RegisterPrefab(assetBundleFileName, prefabName);
        Items.Add(this);
    }

    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
    [HarmonyPostfix]
    private static void ObjectDB_Awake(ObjectDB __instance)
    {
        foreach (Item item in Items) item.AddTo(__instance);
    }

    private void AddTo(ObjectDB objectDB)
    {
        objectDB.m_items.Add(Prefab);
        CraftingTable table = Crafting.Table;
        int level = Crafting.Level;
        string costs = RequiredItems.ToString();
        string upgradeCosts = RequiredUpgradeItems.ToString();
        if (Configurable == Configurability.Full)
        {
            ConfigFile config = Resources.FindObjectsOfTypeAll<BaseUnityPlugin>()
                .First(p => p.GetType().Assembly == typeof(Item).Assembly).Config;
            string section = Prefab.name;
            table = config.Bind(section, "Crafting Station", table, new ConfigDescription("Station that crafts and upgrades the item.")).Value;
            level = config.Bind(section, "Crafting Station Level", level, new ConfigDescription("Station level needed.")).Value;
            costs = config.Bind(section, "Crafting Costs", costs, new ConfigDescription("Items to craft it, as Name:Amount separated by commas.")).Value;
            upgradeCosts = config.Bind(section, "Upgrading Costs", upgradeCosts, new ConfigDescription("Items per upgrade level, as Name:Amount separated by commas.")).Value;
        }

        Dictionary<string, int> craft = RequiredResourceList.Parse(costs);
        Dictionary<string, int> upgrade = RequiredResourceList.Parse(upgradeCosts);
        string station = typeof(CraftingTable).GetField(table.ToString())!.GetCustomAttribute<InternalName>()!.internalName;
        objectDB.m_recipes.Add(new Recipe
        {
            name = "Recipe_" + Prefab.name,
            m_item = Prefab.GetComponent<ItemDrop>(),
            m_amount = CraftAmount,
            m_craftingStation = ZNetScene.instance!.GetPrefab(station)?.GetComponent<CraftingStation>(),
            m_minStationLevel = level,
            m_resources = craft.Keys.Union(upgrade.Keys).Select(name => new Piece.Requirement
            {
                m_resItem = objectDB.GetItemPrefab(name)?.GetComponent<ItemDrop>(),
                m_amount = craft.GetValueOrDefault(name),
                m_amountPerLevel = upgrade.GetValueOrDefault(name)
            }).ToArray()
        });
    }
}
