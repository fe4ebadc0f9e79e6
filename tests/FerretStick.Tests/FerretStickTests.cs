/*
 * Runs xUnit checks of the FerretStick plugin against one shared world, one check at a time,
 * because the checks share static state. Many of them change the plugin's static config entries,
 * and the Forage helper resets the forage ones before each use. Objects a check spawns stay in
 * Object.all for the rest of the run. Ferrets a check spawns are switched off with
 * SetActive(false) before it ends. Helpers count objects before and after, and rename bundles, so
 * that earlier checks' leftovers do not skew later results.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using FerretStick.Patches;
using HarmonyLib;
using ServerSync;
using UnityEngine;
using Xunit;
using Plugin = FerretStick.FerretStick;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Every test runs in the one world that World.Start builds, with the plugin loaded once.</summary>
public class FerretStickTests
{
    /// <summary>A bundled prefab's component that references another prefab, as an effect list does.</summary>
    public class EffectRef : MonoBehaviour
    {
        /// <summary>
        /// Public, so Instantiate copies it to clones. The sound check uses it to link a bundled
        /// prefab to a prefab outside the bundle.
        /// </summary>
        public GameObject? m_prefab;
    }

    /// <summary>
    /// Runs once before any check and removes the BepInEx folder in the working directory, so a
    /// config file from an earlier run cannot replace the defaults.
    /// </summary>
    static FerretStickTests()
    {
        if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
    }

    /// <summary>
    /// xUnit builds a new instance for each check, so World.Start is called before every one of
    /// them.
    /// </summary>
    public FerretStickTests() => World.Start();

    /// <summary>
    /// Swaps Console.Out for a StringWriter and restores it in finally, so an exception thrown by
    /// the action still leaves console output working.
    /// </summary>
    private static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    /// <summary>
    /// Single throws unless exactly one bundle is named "ferretstick". The sound check renames
    /// bundles so that this holds at each read.
    /// </summary>
    private static AssetBundle Bundle => Resources.FindObjectsOfTypeAll<AssetBundle>().Single(b => b.name == "ferretstick");

    /// <summary>
    /// Instantiate names copies with a "(Clone)" suffix. FindObjectsOfTypeAll also returns drops
    /// left by earlier checks, so callers compare counts from before and after.
    /// </summary>
    private static ItemDrop[] Dropped(string item) =>
        Resources.FindObjectsOfTypeAll<ItemDrop>().Where(d => d.name == item + "(Clone)").ToArray();

    /// <summary>
    /// Sets each min and max to the same value, so every trip uses a fixed interval and radius.
    /// </summary>
    private static void Forage(float interval, float radius, float success, float rareChance, string loot, string rareLoot)
    {
        Plugin.ForageMinInterval.Value = Plugin.ForageMaxInterval.Value = interval;
        Plugin.ForageMinRadius.Value = Plugin.ForageMaxRadius.Value = radius;
        Plugin.ForageSuccessChance.Value = success;
        Plugin.ForageRareChance.Value = rareChance;
        Plugin.ForageLootTable.Value = loot;
        Plugin.ForageRareLootTable.Value = rareLoot;
    }

    [Fact]
    public void Load_RegistersEveryPrefabTranslationAndPatch()
    {
        // Every prefab in the bundle must be registered in ZNetScene under its own name, as the
        // same object.
        foreach (GameObject prefab in Bundle.LoadAllAssets<GameObject>()) Assert.Same(prefab, ZNetScene.instance!.GetPrefab(prefab.name));
        Assert.Equal("Send to forage", Localization.instance.Localize("$GB_FerretStick_ForageHint"));
        foreach (MethodBase method in new[]
                 {
                     AccessTools.Method(typeof(Tameable), nameof(Tameable.GetHoverText)), AccessTools.Method(typeof(MonsterAI), nameof(MonsterAI.MakeTame)),
                     AccessTools.Method(typeof(Character), nameof(Character.Awake)), AccessTools.Method(typeof(AudioMan), nameof(AudioMan.Awake)),
                     AccessTools.Method(typeof(ZNetScene), nameof(ZNetScene.Awake)), AccessTools.Method(typeof(ObjectDB), nameof(ObjectDB.Awake)),
                     AccessTools.Method(typeof(SpawnSystem), nameof(SpawnSystem.Awake))
                 })
            Assert.Contains(Harmony.GetPatchInfo(method)!.Postfixes, p => p.owner == "org.bepinex.plugins.ferretstick");
    }

    [Fact]
    public void FerretStickRecipe_IsWorkbenchLevelTwoWithItsCosts()
    {
        // Single also fails if the recipe was added twice.
        Recipe recipe = ObjectDB.instance!.m_recipes.Single(r => r.m_item!.name == "GB_FerretStick");
        Assert.Equal(("piece_workbench", 2, 1), (recipe.m_craftingStation!.name, recipe.m_minStationLevel, recipe.m_amount));
        Assert.Equal([("Honey", 8, 6), ("Wisp", 2, 1), ("YggdrasilWood", 2, 2)],
            recipe.m_resources.Select(r => (r.m_resItem!.name, r.m_amount, r.m_amountPerLevel)));
    }

    [Fact]
    public void WildFerrets_SpawnAndDropBoneFragments()
    {
        SpawnSystem.SpawnData[] spawns = Resources.FindObjectsOfTypeAll<SpawnSystem>().Single().m_spawners.ToArray();
        // Seven spawn entries must be wild ferrets, matched by name prefix and suffix.
        Assert.Equal(7, spawns.Count(s => s.m_prefab!.name.StartsWith("GB_Wild_") && s.m_prefab.name.EndsWith("_Ferret")));
        // Checks every entry in the list, so any other entry would have to carry the same biome,
        // chance, group sizes and drop.
        foreach (SpawnSystem.SpawnData spawn in spawns)
        {
            Assert.Same(spawn.m_prefab, ZNetScene.instance!.GetPrefab(spawn.m_prefab!.name));
            Assert.Equal((Heightmap.Biome.None, 100f, 1, 2, 1),
                (spawn.m_biome, spawn.m_spawnChance, spawn.m_groupSizeMin, spawn.m_groupSizeMax, spawn.m_maxSpawned));
            CharacterDrop.Drop drop = Assert.Single(spawn.m_prefab.GetComponent<CharacterDrop>()!.m_drops);
            Assert.Equal(("BoneFragments", 1, 2, 0.5f), (drop.m_prefab!.name, drop.m_amountMin, drop.m_amountMax, drop.m_chance));
        }
    }

    [Fact]
    public void CombatSettings_ReachTheAttackPrefabs()
    {
        // Reads the prefab again on each call, so it sees a value changed after a setting is
        // rebound.
        HitData.DamageTypes Damages(string attack) => Bundle.LoadAsset<GameObject>(attack)!.GetComponent<ItemDrop>()!.m_itemData.m_shared.m_damages;
        Assert.Equal((20f, 15f), (Damages("Ferret_AttackRoll").m_blunt, Damages("Ferret_Stink_Attack").m_poison));
        // Binding an existing section and key returns the plugin's live entry, so the 0f default
        // is ignored. Roll Damage stays at 42 for the checks that follow.
        World.Plugin.Config.Bind("Ferret Combat", "Roll Damage", 0f, new BepInEx.Configuration.ConfigDescription("")).Value = 42f;
        Assert.Equal(42f, Damages("Ferret_AttackRoll").m_blunt);
    }

    [Fact]
    public void Settings_AreSyncedWithTheLockAsLockingEntry()
    {
        // Reads private static fields on the plugin by reflection.
        object? Field(string name) => typeof(Plugin).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);
        ConfigSync sync = (ConfigSync)Field("configSync")!;
        Assert.Equal(14, sync.Entries.Count);
        Assert.Same(Field("serverConfigLocked"), sync.LockingEntry);
    }

    [Fact]
    public void ConfigFile_IsWrittenOnFirstRunAndReadOnTheNext()
    {
        // A fresh temp folder is the host's working directory, so its first run has no config file
        // to read.
        string folder = Directory.CreateTempSubdirectory().FullName;
        string RunHost()
        {
            // Starts Host.dll in a separate process, so each run loads the plugin from scratch and
            // reads whatever file the previous run left.
            ProcessStartInfo start = new("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
                { WorkingDirectory = folder, RedirectStandardOutput = true };
            using Process host = Process.Start(start)!;
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            Assert.Equal(0, host.ExitCode);
            return output;
        }

        // The trailing comma keeps a value such as 200 from matching.
        Assert.Contains("Ferret_AttackRoll blunt 20,", RunHost());
        string file = Path.Combine(folder, "BepInEx", "config", "org.bepinex.plugins.ferretstick.cfg");
        string[] settings = File.ReadAllLines(file);
        Assert.Equal(18, settings.Count(line => line.Contains(" = ")));
        // Raises Roll Damage from 20 to 33 and cuts Honey from 8 to 3. The second run must apply
        // both values and keep Honey's 6 per upgrade level.
        File.WriteAllLines(file, settings.Select(line => line
            .Replace("Roll Damage = 20", "Roll Damage = 33").Replace("Crafting Costs = Honey:8", "Crafting Costs = Honey:3")));
        string next = RunHost();
        Assert.Contains("Ferret_AttackRoll blunt 33,", next);
        Assert.Contains("  3 Honey, 6 per upgrade level", next);
    }

    [Fact]
    public void SoundRouting_SendsBundledSourcesToSfx()
    {
        // Collected before audio wakes, while none of them has a mixer group.
        AudioSource[] bundled = Bundle.LoadAllAssets<GameObject>().SelectMany(p => p.GetComponentsInChildren<AudioSource>(true)).ToArray();
        GameObject gamePrefab = new("sfx_game_hit");
        AudioSource unrouted = gamePrefab.AddComponent<AudioSource>();
        // A source that already has a group, here Ambient, must keep it.
        AudioSource routed = gamePrefab.AddComponent<AudioSource>();
        routed.outputAudioMixerGroup = new UnityEngine.Audio.AudioMixer("Ambient").FindMatchingGroups("")[0];
        // Routing must reach sources on prefabs referenced from bundled ones: gamePrefab's
        // unrouted source is expected to count as "1 referenced".
        Bundle.LoadAsset<GameObject>("vfx_ferret_hit")!.AddComponent<EffectRef>().m_prefab = gamePrefab;

        // With no SFX group present, waking audio only warns and leaves every source unassigned.
        Assert.Contains("SFX mixer group was not found", Capture(() => World.WakeAudio("Master", "Music")));
        Assert.All(bundled.Append(unrouted), s => Assert.Null(s.outputAudioMixerGroup));

        // The routed source is excluded from the count, and only the unrouted one on gamePrefab is
        // counted as referenced.
        Assert.Contains("routed 7 bundled and 1 referenced", Capture(() => World.WakeAudio("Master", "SFX", "Music")));
        Assert.All(bundled.Append(unrouted), s => Assert.Equal("SFX", s.outputAudioMixerGroup!.name));
        Assert.Equal("Ambient", routed.outputAudioMixerGroup.name);

        // A bundle not loaded yet comes from the embedded resource, whose stream the bundle keeps reading.
        AssetBundle loaded = Bundle;
        // Renamed so that no bundle is called "ferretstick" and PatchAssetBundle has to load it
        // from the embedded resource.
        loaded.name = "ferretstick-loaded";
        SoundMixManager.SoundMixMan.PatchAssetBundle("ferretstick");
        AssetBundle embedded = Bundle;
        (embedded.name, loaded.name) = ("ferretstick-embedded", "ferretstick");
        World.WakeAudio("Master", "SFX");
        Assert.All(embedded.LoadAllAssets<GameObject>().SelectMany(p => p.GetComponentsInChildren<AudioSource>(true)),
            s => Assert.Equal("SFX", s.outputAudioMixerGroup!.name));
    }

    [Fact]
    public void TamedFerret_GetsForagingOnce()
    {
        GameObject loaded = World.SpawnTamed("GB_Albino_Ferret", default);
        // Instantiate wakes the copy, unlike the prefab, which is an asset.
        GameObject wild = UnityEngine.Object.Instantiate(ZNetScene.instance!.GetPrefab("GB_Wild_Silver_Ferret")!, default, Quaternion.identity);
        Assert.Null(wild.GetComponent<ForageAI>());
        wild.GetComponent<MonsterAI>()!.MakeTame();
        // A second MakeTame must not add a second set of forage components.
        wild.GetComponent<MonsterAI>()!.MakeTame();
        foreach (GameObject ferret in new[] { loaded, wild })
        {
            Assert.Single(ferret.GetComponentsInChildren<ForageAI>(true));
            Assert.Single(ferret.GetComponentsInChildren<ForageCommand>(true));
            // The ferret's MonsterAI must end up disabled once it is tamed.
            Assert.False(ferret.GetComponent<MonsterAI>()!.enabled);
            ferret.SetActive(false);
        }
    }

    [Fact]
    public void ForageAI_WalksOutRummagesAndBringsTheFindToThePlayer()
    {
        // Interval 1 s, radius 5, success certain, rare chance zero: every trip yields Raspberry.
        Forage(1f, 5f, 1f, 0f, "Raspberry", "");
        Vector3 start = new(3f, 0f, 0f);
        GameObject ferret = World.SpawnTamed("GB_Sable_Ferret", start);
        ForageAI ai = ferret.GetComponent<ForageAI>()!;
        // -1 marks a state that has not been seen yet.
        float waitStart = -1f, returnStart = -1f, distance = 0f;
        int before = Dropped("Raspberry").Length;
        // Steps 0.1 s at a time for up to 30 s, stopping as soon as a new Raspberry exists.
        for (int i = 0; i < 300 && Dropped("Raspberry").Length == before; i++)
        {
            Engine.Step(0.1f);
            if (ai.m_aiState == ForageAI.AIStates.Wait && waitStart < 0f)
                (waitStart, distance) = (Time.time, (ferret.transform.position - start).magnitude);
            if (ai.m_aiState == ForageAI.AIStates.Returning && returnStart < 0f) returnStart = Time.time;
        }

        ferret.SetActive(false);
        Assert.InRange(distance, 4.49f, 5.51f);
        // Rummaging lasts about 1.5 s, with slack for 0.1 s step rounding.
        Assert.InRange(returnStart - waitStart, 1.45f, 1.65f);
        // The find lands at (0, 0.5, 0), not at the ferret's start point.
        Assert.Equal((0f, 0.5f, 0f), Dropped("Raspberry").Skip(before).Select(d => (d.transform.position.x, d.transform.position.y, d.transform.position.z)).Single());
    }

    [Fact]
    public void ForagedItem_WithUnknownName_WarnsAndDropsNothing()
    {
        int objects = Resources.FindObjectsOfTypeAll<GameObject>().Length;
        Assert.Contains("unknown prefab: \"NoSuchItem\"", Capture(() => ForageSystem.SpawnForagedItem("NoSuchItem", default)));
        // An unknown name must not create any GameObject.
        Assert.Equal(objects, Resources.FindObjectsOfTypeAll<GameObject>().Length);
    }

    [Fact]
    public void RollForageReward_FollowsChancesAndTables()
    {
        // Success chance 0 gives null even when the rare chance is 1.
        Forage(1000f, 5f, 0f, 1f, "Raspberry", "Amber");
        Assert.Null(ForageSystem.RollForageReward());
        Forage(1000f, 5f, 1f, 1f, "Raspberry", "Amber");
        Assert.Equal("Amber", ForageSystem.RollForageReward());
        Forage(1000f, 5f, 1f, 0f, "Raspberry", "Amber");
        Assert.Equal("Raspberry", ForageSystem.RollForageReward());
        // A table of only blanks and commas counts as empty, so with rare chance 0 the rare
        // table's Amber is returned.
        Forage(1000f, 5f, 1f, 0f, " , ", "Amber");
        Assert.Equal("Amber", ForageSystem.RollForageReward());
        // Both tables empty gives null.
        Forage(1000f, 5f, 1f, 0f, "", "");
        Assert.Null(ForageSystem.RollForageReward());
    }

    [Fact]
    public void ForageTrip_EndsInBaseAIOnAlertOrTimeout()
    {
        // Radius 100 keeps the ferret walking long enough to reach the timeout.
        Forage(1000f, 100f, 1f, 0f, "Raspberry", "");
        ForageAI ai = World.SpawnTamed("GB_Chocolate_Ferret", default).GetComponent<ForageAI>()!;
        ai.CommandForageNow();
        // An alerted MonsterAI ends the trip within a single step.
        ai.m_monsterAI.m_alerted = true;
        Engine.Step();
        Assert.Equal(ForageAI.AIStates.BaseAI, ai.m_aiState);

        ai.m_monsterAI.m_alerted = false;
        ai.CommandForageNow();
        // Still foraging after 11 s but back in BaseAI by 13 s, so the trip's timeout falls
        // between those times.
        for (int i = 0; i < 110; i++) Engine.Step(0.1f);
        Assert.Equal(ForageAI.AIStates.Foraging, ai.m_aiState);
        for (int i = 0; i < 20; i++) Engine.Step(0.1f);
        Assert.Equal(ForageAI.AIStates.BaseAI, ai.m_aiState);
        ai.gameObject.SetActive(false);
    }

    [Fact]
    public void ForageKey_OnHoveredFerret_StartsForagingAndShowsMessage()
    {
        Forage(1000f, 5f, 1f, 0f, "Raspberry", "");
        ForageAI hovered = World.SpawnTamed("GB_Milkmouth_Ferret", default).GetComponent<ForageAI>()!;
        ForageAI other = World.SpawnTamed("GB_Mistic_Ferret", default).GetComponent<ForageAI>()!;
        // The player's hovered object chooses which ferret the key press commands.
        World.Player.m_hovering = hovered.gameObject;
        Input.Press(KeyCode.LeftShift, KeyCode.F);
        Assert.Contains("[Center] Your ferret scurries off to forage!", Capture(() => Engine.Step()));
        // Only the hovered ferret starts foraging; the other stays in BaseAI.
        Assert.Equal((ForageAI.AIStates.Foraging, ForageAI.AIStates.BaseAI), (hovered.m_aiState, other.m_aiState));
        hovered.gameObject.SetActive(false);
        other.gameObject.SetActive(false);
    }

    [Fact]
    public void HoverText_EndsWithTheForageKeyHint()
    {
        GameObject ferret = World.SpawnTamed("GB_Champagne_Ferret", default);
        // The hint text comes from the localized $GB_FerretStick_ForageHint key, prefixed with the
        // key combination.
        Assert.EndsWith("\n[Shift+F] Send to forage", ferret.GetComponent<Tameable>()!.GetHoverText());
        ferret.SetActive(false);
    }
}
