/*
 * Registers all ferret content from one asset bundle named "ferretstick" when the plugin wakes. It
 * loads translations first, then the bundle's effect, spawn, ferret and attack prefabs, a
 * craftable stick item, and seven wild ferret creatures that all share one setup. Next it binds
 * the general, foraging and combat settings, stores the two attack prefabs in class fields, and
 * applies the combat damage now and on every later change. Sound routing for the bundle follows,
 * and Harmony patches from this assembly are applied last.
 */
using HarmonyLib;
using UnityEngine;
using ItemManager;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using CreatureManager;
using static Heightmap;

namespace FerretStick
{
    public partial class FerretStick : BaseUnityPlugin
    {
        //Unity methods
        public void Awake()
        {
            // Runs before any item or creature is registered, so translated names are in place
            // when those are built.
            LocalizationManager.Localizer.Load();

            //Ferretstick
            GameObject FerretstickPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "Ferretstick_Pro");

            //Ferretstick VFX/SFX
            GameObject ferretdeathVFXPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "fx_ferret_death");
            // Each call loads a prefab by name from the "ferretstick" bundle and registers it.
            // Most results are kept only in locals, because the registration itself is what
            // matters.
            GameObject ferretalertsfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_alerted");
            GameObject ferretdeathsfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_death");
            GameObject ferretrunsfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_footstep_run");
            GameObject ferretidlesfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_idle");
            GameObject ferretsqueeksfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_squeek");
            // Sound played when the stick is used, registered alongside the ferret sounds so that
            // it is loaded with them.
            GameObject ferretstickusesfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferretstick_use");
            GameObject ferretheartsVFXPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "vfx_ferret_hearts");
            GameObject ferrethitVFXPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "vfx_ferret_hit");

            //Ferret Spawn
            GameObject FerretSpawnPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Ferret_Spawn");

            //Ferret
            GameObject SableFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Sable_Ferret");
            // There is one prefab per coat colour, and the same seven colours appear again below
            // as wild creatures.
            GameObject ChampagneFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Champagne_Ferret");
            GameObject ChocolateFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Chocolate_Ferret");
            GameObject AlbinoFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Albino_Ferret");
            GameObject SilverFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Silver_Ferret");
            GameObject MilkmouthFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Milkmouth_Ferret");
            GameObject MisticFerretPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "GB_Mistic_Ferret");

            //Attack Effects
            GameObject AttackRollPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "Ferret_AttackRoll");
            // Of all the prefabs registered here, only this one and the roll attack are later
            // stored in fields.
            GameObject StinkAttackPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "Ferret_Stink_Attack");
            GameObject stinkvfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "vfx_ferret_stink_attack");
            GameObject stinksfxPrefab = ItemManager.PrefabManager.RegisterPrefab("ferretstick", "sfx_ferret_stink_attack");

            //Ferretstick Item
            ItemManager.Item GB_FerretStick = new ItemManager.Item("ferretstick", "GB_FerretStick");
            // The stick can only be built at a workbench of level 2 or higher.
            GB_FerretStick.Crafting.Add(ItemManager.CraftingTable.Workbench, 2);
            // The first craft costs 8 honey, 2 wisps and 2 Yggdrasil wood.
            GB_FerretStick.RequiredItems.Add("Honey", 8);
            GB_FerretStick.RequiredItems.Add("Wisp", 2);
            GB_FerretStick.RequiredItems.Add("YggdrasilWood", 2);
            // Each upgrade costs less than the first craft: 6 honey and 1 wisp instead of 8 and 2,
            // with the same 2 Yggdrasil wood.
            GB_FerretStick.RequiredUpgradeItems.Add("Honey", 6);
            GB_FerretStick.RequiredUpgradeItems.Add("Wisp", 1);
            GB_FerretStick.RequiredUpgradeItems.Add("YggdrasilWood", 2);
            // Full lets the recipe and stats be adjusted through config rather than fixed to the
            // values set here.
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
            // A kill drops 1 to 2 bone fragments, but only half the time because of the 50 percent
            // drop chance on the next line.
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
            // Same setup as the albino ferret: at most one alive at a time, groups of 1 to 2, and
            // a half chance of 1 to 2 bone fragments.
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
            // The last of the seven wild colours, configured exactly like the other six.
            GB_WildMisticFerret.Drops["BoneFragments"].Amount = new Range(1f, 2f);
            GB_WildMisticFerret.Drops["BoneFragments"].DropChance = 50f;

            //Settings
            serverConfigLocked = config("1 - General", "Lock Configuration", Toggle.On,
                "If on, the configuration is locked and can be changed by server admins only.");
            // Registering this entry as the locking entry lets ServerSync use its value to decide
            // whether clients may edit synced settings. With it on, only server admins can.
            configSync.AddLockingConfigEntry(serverConfigLocked);
            // The two forage toggles are independent: this one governs the key command, and the
            // next one governs trips that ferrets start by themselves.
            ForageCommandEnabled = config("Ferret Foraging", "Forage Command", Toggle.On,
                "If on, the forage key sends the hovered tamed ferret foraging.");
            ForageAISystemEnabled = config("Ferret Foraging", "Forage AI", Toggle.On,
                "If on, tamed ferrets go foraging by themselves now and then.");
            // The interval settings form a minimum and maximum pair, 60 to 120 seconds between
            // trips by default. The radius settings pair the same way, 5 to 15 metres.
            ForageMinInterval = config("Ferret Foraging", "Min Interval", 60f, "Shortest time in seconds between forage trips.");
            ForageMaxInterval = config("Ferret Foraging", "Max Interval", 120f, "Longest time in seconds between forage trips.");
            ForageMinRadius = config("Ferret Foraging", "Min Radius", 5f, "Nearest distance in metres of a forage point.");
            ForageMaxRadius = config("Ferret Foraging", "Max Radius", 15f, "Farthest distance in metres of a forage point.");
            // By the settings' own descriptions, a trip finds something 30 percent of the time,
            // and 10 percent of finds are rare. With the defaults, that is 0.3 × 0.1, about 3 rare
            // finds per 100 trips.
            ForageSuccessChance = config("Ferret Foraging", "Success Chance", 0.3f, "Chance from 0 to 1 that a trip finds something.");
            // Each loot table is a single comma-separated string of item prefab names, not a list
            // setting.
            ForageLootTable = config("Ferret Foraging", "Loot Table", "Raspberry, Mushroom, Resin, Flint",
                "Item prefab names that a find can be, separated by commas.");
            // The rare table is kept separate from the common one, and Rare Chance picks between
            // the two.
            ForageRareLootTable = config("Ferret Foraging", "Rare Loot Table", "Amber, Ruby",
                "Item prefab names of rare finds, separated by commas.");
            ForageRareChance = config("Ferret Foraging", "Rare Chance", 0.1f, "Chance from 0 to 1 that a find is rare.");
            // The default is F held with Left Shift as the modifier. Unlike the other settings,
            // this call passes an extra false argument to the config helper.
            ForageKey = config("Ferret Foraging", "Forage Key", new KeyboardShortcut(KeyCode.F, KeyCode.LeftShift),
                "Key that sends the hovered tamed ferret foraging.", false);
            // The roll damage is blunt, and the stink damage below is poison.
            RollDamage = config("Ferret Combat", "Roll Damage", 20f, "Blunt damage of the ferret's roll attack.");
            StinkDamage = config("Ferret Combat", "Stink Damage", 15f, "Poison damage of the ferret's stink attack.");
            // Both fields are assigned before the first ApplyCombatConfig call, so that call sees
            // both prefabs.
            rollAttackPrefab = AttackRollPrefab;
            stinkAttackPrefab = StinkAttackPrefab;
            // Called once now for the loaded values, and again from the two handlers below
            // whenever a damage setting changes.
            ApplyCombatConfig();
            // The discard parameters ignore the sender and event arguments. A change to either
            // setting reapplies both damage values.
            RollDamage.SettingChanged += (_, _) => ApplyCombatConfig();
            StinkDamage.SettingChanged += (_, _) => ApplyCombatConfig();

            //Sound routing
            SoundMixManager.SoundMixMan.PatchAssetBundle("ferretstick");

            //Harmony Patch
            Assembly assembly = Assembly.GetExecutingAssembly();
            // ModGUID serves as the Harmony instance ID that identifies these patches.
            Harmony harmony = new Harmony(ModGUID);
            // PatchAll applies every Harmony patch class in this assembly. It runs last, after
            // every prefab, item, creature and setting above has been set up.
            harmony.PatchAll(assembly);
        }
    }
}
