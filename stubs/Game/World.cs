/*
 * Stand-in for the game's prefab registry, item database, items, recipes, spawning, drops and
 * audio manager (not the game): only the fields that the mod reads or fills, and the Awake methods
 * that it patches. Spawning and dropping themselves are not rebuilt.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene? instance;
    public List<GameObject> m_prefabs = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;

    public GameObject? GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB? instance;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;

    public GameObject? GetItemPrefab(string name) => m_items.Find(p => p.name == name);
}

public class Recipe : Object
{
    public ItemDrop? m_item;
    public int m_amount = 1;
    public CraftingStation? m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = [];
}

public class CraftingStation : MonoBehaviour
{
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop? m_resItem;
        public int m_amount;
        public int m_amountPerLevel;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public class SharedData
        {
            public HitData.DamageTypes m_damages;
        }
    }
}

public class HitData
{
    /// <summary>
    /// The game's DamageTypes also carries slash, pierce, fire and other kinds of damage; this stub
    /// keeps only blunt and poison.
    /// </summary>
    public struct DamageTypes
    {
        public float m_blunt;
        public float m_poison;
    }
}

public class Heightmap : MonoBehaviour
{
    public enum Biome
    {
        None = 0
    }
}

public class SpawnSystem : MonoBehaviour
{
    public List<SpawnData> m_spawners = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }

    public class SpawnData
    {
        public GameObject? m_prefab;
        public Heightmap.Biome m_biome;
        /// <summary>In percent.</summary>
        public float m_spawnChance;
        public int m_groupSizeMin = 1;
        public int m_groupSizeMax = 1;
        public int m_maxSpawned = 1;
    }
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new();

    public class Drop
    {
        public GameObject? m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        /// <summary>From 0 to 1.</summary>
        public float m_chance = 1f;
    }
}

public class AudioMan : MonoBehaviour
{
    public AudioMixer? m_masterMixer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }
}
