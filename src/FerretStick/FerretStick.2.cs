using HarmonyLib;
using UnityEngine;
using ItemManager;
using ServerSync;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using System;
using FerretStick;
using CreatureManager;
using JetBrains.Annotations;
using static Heightmap;

namespace FerretStick
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class FerretStick : BaseUnityPlugin
    {
        //Variables
        private const string ModName = "FerretStick";
        private const string ModVersion = "2.0.7";
        private const string ModGUID = "org.bepinex.plugins.ferretstick";

        private enum Toggle
        {
            On = 1,
            Off = 0
        }

        /// <summary>
        /// Binds a setting and registers it with ServerSync in one step. Every setting made through
        /// this helper is server-controlled unless synchronizedSetting is passed as false.
        /// </summary>
        ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true)
        {
            // BepInEx identifies a setting by group plus name, so binding the same pair twice
            // returns the existing entry rather than a new one.
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, description);

            // The entry has to be registered with configSync before it can be synchronized. With
            // SynchronizedConfig true, the server's value replaces the player's local one.
            SyncedConfigEntry<T> syncedConfigEntry = configSync.AddConfigEntry(configEntry);
            syncedConfigEntry.SynchronizedConfig = synchronizedSetting;

            return configEntry;
        }

        /// <summary>
        /// A plain string description is wrapped in a ConfigDescription with no acceptable-value
        /// limits.
        /// </summary>
        ConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true) => config(group, name, value, new ConfigDescription(description), synchronizedSetting);

        /// <summary>
        /// Both version fields equal ModVersion, so a change to ModVersion should be made here too.
        /// ServerSync refuses peers reporting a version below MinimumRequiredVersion, so with both
        /// at the same value, server and players must run this exact release.
        /// </summary>
        private static readonly ConfigSync configSync = new ConfigSync("FerretStick") { DisplayName = "FerretStick", CurrentVersion = "2.0.7", MinimumRequiredVersion = "2.0.7" };

        private static ConfigEntry<Toggle> serverConfigLocked = null!;

        //Unity methods
        public void Awake()
        {
            // Translations load before any item or creature is registered.
            LocalizationManager.Localizer.Load();

            //Ferretstick
            GameObject FerretstickPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "Ferretstick_Pro");

            //Ferretstick VFX/SFX
            GameObject ferretdeathVFXPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "fx_ferret_death");
            GameObject ferretalertsfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_alerted");
            GameObject ferretdeathsfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_death");
            GameObject ferretrunsfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_footstep_run");
            GameObject ferretidlesfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_idle");
            GameObject ferretsqueeksfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_squeek");
            GameObject ferretstickusesfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferretstick_use");
            GameObject ferrethVFXPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "vfx_ferret_hearts");
            GameObject ferrethitVFXPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "vfx_ferret_hit");

            //Ferret Spawn
            GameObject FerretSpawnPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Ferret_Spawn");

            //Ferret
            GameObject SableFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Sable_Ferret");
            GameObject ChampagneFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Champagne_Ferret");
            GameObject ChocolateFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Chocolate_Ferret");
            GameObject AlbinoFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Albino_Ferret");
            GameObject SilverFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Silver_Ferret");
            GameObject MilkmouthFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Milkmouth_Ferret");
            GameObject MisticFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Mistic_Ferret");

            //Attack Effects
            GameObject AttackRollPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "Ferret_AttackRoll");
            GameObject StinkAttackPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "Ferret_Stink_Attack");
            GameObject stinkvfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "vfx_ferret_stink_attack");
            GameObject stinksfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_stink_attack");

            //Ferretstick Item
            ItemManager.Item GB_FerretStick = new ItemManager.Item("ferretstick", "GB_FerretStick");
            // The stick needs a level 2 Workbench to craft.
            GB_FerretStick.Crafting.Add(ItemManager.CraftingTable.Workbench, 2);
            GB_FerretStick.RequiredItems.Add("Honey", 8);
            GB_FerretStick.RequiredItems.Add("Wisp", 2);
            GB_FerretStick.RequiredItems.Add("YggdrasilWood", 2);
            // These costs apply to each quality upgrade, separately from the first craft's cost of
            // 8 Honey, 2 Wisp and 2 YggdrasilWood.
            GB_FerretStick.RequiredUpgradeItems.Add("Honey", 6);
            GB_FerretStick.RequiredUpgradeItems.Add("Wisp", 1);
            GB_FerretStick.RequiredUpgradeItems.Add("YggdrasilWood", 2);
            // Full configurability exposes the recipe and crafting station as settings, so the
            // values above are only defaults.
            GB_FerretStick.Configurable = Configurability.Full;
            GB_FerretStick.CraftAmount = 1;

            //Wild Albino Ferret
            CreatureManager.Creature GB_WildAlbinoFerret = new CreatureManager.Creature("ferretstick", "GB_Wild_Albino_Ferret")
            {
                Biome = Biome.None,
                CanSpawn = true,
                SpawnChance = 100f,
                GroupSize = new Range(1f, 2f),
                Maximum = 1
            };
            // Each of the seven wild colours uses the same drop: one or two BoneFragments on a 50
            // percent chance. About half of kills drop anything, so roughly 0.75 fragments per
            // kill on average.
            GB_WildAlbinoFerret.Drops["BoneFragments"].Amount = new Range(1f, 2f);
            GB_WildAlbinoFerret.Drops["BoneFragments"].DropChance = 50f;


            //Wild Champagne Ferret
            CreatureManager.Creature GB_WildChampagneFerret = new CreatureManager.Creature("ferretstick", "GB_Wild_Champagne_Ferret")
            {
                Biome = Biome.None,
                CanSpawn = true,
                SpawnChance = 100f,
                GroupSize = new Range(1f, 2f),
                Maximum = 1
            };
            GB_WildChampagneFerret.Drops["BoneFragments"].Amount = new Range(1f, 2f);
            GB_WildChampagneFerret.Drops["BoneFragments"].DropChance = 50f;

            //Wild Chocolate Ferret
            CreatureManager.Creature GB_WildChocolateFerret = new CreatureManager.Creature("ferretstick", "GB_Wild_Chocolate_Ferret")
            {
                Biome = Biome.None,
                CanSpawn = true,
                SpawnChance = 100f,
                GroupSize = new Range(1f, 2f),
                Maximum = 1
            };
            GB_WildChocolateFerret.Drops["BoneFragments"].Amount = new Range(1f, 2f);
            GB_WildChocolateFerret.Drops["BoneFragments"].DropChance = 50f;

            //Wild Sable Ferret
            CreatureManager.Creature GB_WildSableFerret = new CreatureManager.Creature("ferretstick", "GB_Wild_Sable_Ferret")
            {
                Biome = Biome.None,
                CanSpawn = true,
                SpawnChance = 100f,
                GroupSize = new Range(1f, 2f),
                Maximum = 1
            };
            GB_WildSableFerret.Drops["BoneFragments"].Amount = new Range(1f, 2f);
            GB_WildSableFerret.Drops["BoneFragments"].DropChance = 50f;

            //Wild Milkmouth Ferret
            CreatureManager.Creature GB_WildMilkmouthFerret = new CreatureManager.Creature("ferretstick", "GB_Wild_Milkmouth_Ferret")
            {
                Biome = Biome.None,
                CanSpawn = true,
                SpawnChance = 100f,
                GroupSize = new Range(1f, 2f),
                Maximum = 1
            };
            GB_WildMilkmouthFerret.Drops["BoneFragments"].Amount = new Range(1f, 2f);
            GB_WildMilkmouthFerret.Drops["BoneFragments"].DropChance = 50f;

            //Wild Silver Ferret
            CreatureManager.Creature GB_WildSilverFerret = new CreatureManager.Creature("ferretstick", "GB_Wild_Silver_Ferret")
            {
                Biome = Biome.None,
                CanSpawn = true,
                SpawnChance = 100f,
                GroupSize = new Range(1f, 2f),
                Maximum = 1
            };
            GB_WildSilverFerret.Drops["BoneFragments"].Amount = new Range(1f, 2f);
            GB_WildSilverFerret.Drops["BoneFragments"].DropChance = 50f;

            //Wild Mistic Ferret
            CreatureManager.Creature GB_WildMisticFerret = new CreatureManager.Creature("ferretstick", "GB_Wild_Mistic_Ferret")
            {
                Biome = Biome.None,
                CanSpawn = true,
                SpawnChance = 100f,
                GroupSize = new Range(1f, 2f),
                Maximum = 1
            };
            GB_WildMisticFerret.Drops["BoneFragments"].Amount = new Range(1f, 2f);
            GB_WildMisticFerret.Drops["BoneFragments"].DropChance = 50f;

            //Harmony Patch
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The Harmony id is the plugin GUID, so this plugin's patches can be found or removed
            // under that id.
            Harmony harmony = new Harmony(ModGUID);
            // Patching runs last in Awake, after every prefab, item and creature above is
            // registered. It applies every Harmony patch class in this assembly.
            harmony.PatchAll(assembly);
        }
    }
}

namespace CreatureManager
{
    /// <summary>
    /// Holds a lower and upper bound such as a group size or drop amount. Nothing checks the order,
    /// so callers pass min first and keep min at or below max.
    /// </summary>
    [PublicAPI]
    public struct Range
    {
        public float min;
        public float max;

        public Range(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    /// <summary>
    /// Only stores a name string; anything that reads it does so by reflection.
    /// </summary>
    public class InternalName : System.Attribute
    {
        public readonly string internalName;

        public InternalName(string internalName) => this.internalName = internalName;
    }
}
