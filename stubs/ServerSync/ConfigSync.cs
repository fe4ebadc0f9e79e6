/*
 * Stand-in for the ServerSync library (not a game server, which cannot run here): it only keeps
 * the settings and the locking setting that it is given.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync(string name)
    {
        public readonly string Name = name;
        public string? DisplayName;
        public string? CurrentVersion;
        public string? MinimumRequiredVersion;
        public readonly List<ConfigEntryBase> Entries = new();
        public ConfigEntryBase? LockingEntry;

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            Entries.Add(configEntry);
            return new SyncedConfigEntry<T>(configEntry);
        }

        public void AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) => LockingEntry = lockingConfig;
    }

    public class SyncedConfigEntry<T>(ConfigEntry<T> sourceConfig)
    {
        public readonly ConfigEntry<T> SourceConfig = sourceConfig;
        public bool SynchronizedConfig = true;
    }
}
