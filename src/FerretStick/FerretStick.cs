using BepInEx;
using BepInEx.Configuration;
using ServerSync;
using UnityEngine;

namespace FerretStick
{
    /// <summary>
    /// Registers the plugin with BepInEx under the GUID, name and version constants below.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public partial class FerretStick : BaseUnityPlugin
    {
        private const string ModName = "FerretStick";
        private const string ModVersion = "2.1.0";
        private const string ModGUID = "org.bepinex.plugins.ferretstick";
        
        /// <summary>
        /// A ServerSync instance under the mod name; with MinimumRequiredVersion equal to
        /// ModVersion, a client and server must run this same version.
        /// </summary>
        private static readonly ConfigSync configSync =
            new(ModName) { DisplayName = ModName,
                    CurrentVersion = ModVersion,
                    MinimumRequiredVersion = ModVersion };

        /// <summary>
        /// Toggle is stored as On = 1 and Off = 0.
        /// </summary>
        private static ConfigEntry<Toggle> serverConfigLocked = null!;
        
        // --- foraging config ---
        private static ConfigEntry<Toggle>     ForageCommandEnabled = null!;
        private static ConfigEntry<Toggle>     ForageAISystemEnabled = null!;
        public static ConfigEntry<float>      ForageMinInterval = null!;
        public static ConfigEntry<float>      ForageMaxInterval = null!;
        public static ConfigEntry<float>      ForageMinRadius = null!;
        public static ConfigEntry<float>      ForageMaxRadius = null!;
        public static ConfigEntry<float>      ForageSuccessChance = null!;
        public static ConfigEntry<string>     ForageLootTable = null!;
        public static ConfigEntry<string>     ForageRareLootTable = null!;
        public static ConfigEntry<float>      ForageRareChance = null!;
        public static ConfigEntry<KeyboardShortcut> ForageKey = null!;
        /// <summary>
        /// Both flags read the config on each call, so a changed or server-synced value takes
        /// effect at the next check.
        /// </summary>
        public static bool ForageCommandsEnabled => ForageCommandEnabled.Value == Toggle.On;
        public static bool ForageAIEnabled       => ForageAISystemEnabled.Value == Toggle.On;

        // --- combat tuning config ---
        private static ConfigEntry<float> RollDamage = null!;   // blunt of FerretRollAttack
        /// <summary>
        /// Written into the poison damage of the stink attack by ApplyCombatConfig.
        /// </summary>
        private static ConfigEntry<float> StinkDamage = null!;  // poison of FerretStinkAttack
        
        // --- prefab handles (needed for runtime config patch) ---
        private static GameObject? rollAttackPrefab = null;
        /// <summary>
        /// Both handles stay null until they are assigned, and ApplyCombatConfig skips any null
        /// handle.
        /// </summary>
        private static GameObject? stinkAttackPrefab = null;
        
        /// <summary>
        /// Binds the entry in the BepInEx config and registers it with ServerSync; with
        /// synchronizedSetting false, each client keeps its own local value.
        /// </summary>
        private ConfigEntry<T> config<T>(string group,
                                         string name,
                                         T value,
                                         ConfigDescription description,
                                         bool synchronizedSetting = true)
        {
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, description);
            SyncedConfigEntry<T> syncedConfigEntry = configSync.AddConfigEntry(configEntry);
            syncedConfigEntry.SynchronizedConfig = synchronizedSetting;
            return configEntry;
        }

        /// <summary>
        /// Wraps a plain description string in a ConfigDescription and forwards the call.
        /// </summary>
        private ConfigEntry<T> config<T>(string group,
                                         string name,
                                         T value,
                                         string description,
                                         bool synchronizedSetting = true) =>
            config(group, name, value, new ConfigDescription(description), synchronizedSetting);

        private enum Toggle
        {
            On = 1,
            Off = 0
        }

        /// <summary>
        /// Copies the configured values onto each attack prefab's ItemDrop: RollDamage into blunt
        /// and StinkDamage into poison. An attack whose handle is null or has no ItemDrop is left
        /// unchanged, and calling again just overwrites the values.
        /// </summary>
        private static void ApplyCombatConfig()
        {
            if (rollAttackPrefab != null
                && rollAttackPrefab.GetComponent<ItemDrop>() is { } rollDrop)
            {
                rollDrop.m_itemData.m_shared.m_damages.m_blunt = RollDamage.Value;
            }
            if (stinkAttackPrefab != null
                && stinkAttackPrefab.GetComponent<ItemDrop>() is { } stinkDrop)
            {
                stinkDrop.m_itemData.m_shared.m_damages.m_poison = StinkDamage.Value;
            }
        }
    }
}
