/*
 * A creature from a bundle: its prefab is registered with the game, its spawn settings become an
 * entry of the game's SpawnSystem when that wakes (where CanSpawn), and its Drops become the
 * drops of the prefab's CharacterDrop when ZNetScene wakes.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace CreatureManager;

[HarmonyPatch]
public class Creature
{
    private static readonly List<Creature> Creatures = new();

    public readonly GameObject Prefab;
    public Heightmap.Biome Biome;
    public bool CanSpawn = true;
    /// <summary>In percent.</summary>
    public float SpawnChance = 100f;
    public Range GroupSize = new(1f, 1f);
    public int Maximum = 1;
    public readonly DropList Drops = new();

    public Creature(string assetBundleFileName, string prefabName)
    {
        Prefab = ItemManager.PrefabManager.RegisterPrefab(assetBundleFileName, prefabName);
        Creatures.Add(this);
    }

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    [HarmonyPostfix]
    private static void ZNetScene_Awake(ZNetScene __instance)
    {
        foreach (Creature creature in Creatures)
            creature.Prefab.GetComponent<CharacterDrop>()!.m_drops = creature.Drops.drops.Select(d => new CharacterDrop.Drop
            {
                m_prefab = __instance.GetPrefab(d.Key),
                m_amountMin = (int)d.Value.Amount.min,
                m_amountMax = (int)d.Value.Amount.max,
                m_chance = d.Value.DropChance / 100f
            }).ToList();
    }

    [HarmonyPatch(typeof(SpawnSystem), nameof(SpawnSystem.Awake))]
    [HarmonyPostfix]
    private static void SpawnSystem_Awake(SpawnSystem __instance)
    {
        foreach (Creature creature in Creatures.Where(c => c.CanSpawn))
            __instance.m_spawners.Add(new SpawnSystem.SpawnData
            {
                m_prefab = creature.Prefab,
                m_biome = creature.Biome,
                m_spawnChance = creature.SpawnChance,
                m_groupSizeMin = (int)creature.GroupSize.min,
                m_groupSizeMax = (int)creature.GroupSize.max,
                m_maxSpawned = creature.Maximum
            });
    }
}

/// <summary>Drops by item prefab name; naming an item the first time adds its drop.</summary>
public class DropList
{
    internal readonly Dictionary<string, Drop> drops = new();

    public Drop this[string prefabName] => drops.TryGetValue(prefabName, out Drop? drop) ? drop : drops[prefabName] = new Drop();
}

public class Drop
{
    public Range Amount = new(1f, 1f);
    /// <summary>In percent.</summary>
    public float DropChance = 100f;
}
