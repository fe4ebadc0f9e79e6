/*
 * Adds a foraging routine to tamed ferrets on top of the game's MonsterAI. Harmony postfixes on
 * MonsterAI.MakeTame and Character.Awake attach ForageAI and ForageCommand to tamed characters
 * whose name contains "Ferret". ForageAI disables MonsterAI and drives it itself from FixedUpdate
 * on the owning machine, moving from BaseAI through Foraging and Wait to Returning, or back to
 * BaseAI. A coroutine ends the Wait state by calling RollForageReward, and SpawnForagedItem drops
 * the reward when the ferret comes back. ForageCommand orders the hovered ferret to forage through
 * an RPC when the hotkey is pressed, and a hover-text postfix shows that key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using CreatureManager;
using HarmonyLib;
using UnityEngine;

namespace FerretStick.Patches;

/// <summary>
/// Per-ferret state machine that replaces MonsterAI's own update: BaseAI hands each tick to
/// MonsterAI, and the other states move the ferret itself.
/// </summary>
public class ForageAI : MonoBehaviour
{
    public enum AIStates
    {
        BaseAI,
        Foraging,
        Returning,
        Wait,
    }
    
    /// <summary>
    /// Holds every live ForageAI; an instance is added in Awake and removed in OnDestroy.
    /// </summary>
    public static readonly List<ForageAI> _forageAiList = new List<ForageAI>();
    
    public AIStates m_aiState;
    public MonsterAI m_monsterAI;
    /// <summary>
    /// Countdown that serves as the time limit of the current state: 12 s while heading to the
    /// forage point and while returning, and 3 s after an alert.
    /// </summary>
    public float m_stateTime;

    /// <summary>
    /// Counts down only in BaseAI while AI foraging is on; when it reaches zero, a forage trip
    /// starts.
    /// </summary>
    private float m_forageCooldown;
    private Vector3 m_foragePoint;

    private const float DistanceFromPlayer = 2f;

    /// <summary>
    /// Item chosen by the coroutine, held until GiveReward drops it.
    /// </summary>
    private string? m_pendingReward;
    
    /// <summary>
    /// Disabling MonsterAI stops Unity from running its own update; UpdateAI calls
    /// MonsterAI.UpdateAI by hand instead, so it is not stepped twice.
    /// </summary>
    public void Awake()
    {
        m_monsterAI = GetComponent<MonsterAI>();
        m_monsterAI.enabled = false;
        _forageAiList.Add(this);
        ResetForageTimer();
    }

    public void Start()
    {
        // A disabled component does not get Unity's Start call, so MonsterAI's setup is run here
        // by hand.
        m_monsterAI.Start();
    }
    
    private void OnDestroy() { _forageAiList.Remove(this); }

    public void FixedUpdate()
    {
        try
        {
            // Only the machine that owns the creature runs the AI; on other machines the ferret
            // does nothing here.
            if (!m_monsterAI.m_nview.IsValid() || !m_monsterAI.m_nview.IsOwner()) return;
            UpdateAI(Time.fixedDeltaTime);
        }
        catch
        {
            // ignored
        }
    }
    
    private void UpdateAI(float dt)
    {
        // Runs down on every tick in every state; only Foraging and Returning read it.
        m_stateTime -= dt;

        // Drop back to normal behaviour when alerted.
        if (m_monsterAI.IsAlerted() && m_aiState != AIStates.BaseAI)
        {
            m_aiState = AIStates.BaseAI;
            m_stateTime = 3f;
            ResetForageTimer();
            StopAllCoroutines();
        }

        switch (m_aiState)
        {
            case AIStates.BaseAI:
                // In BaseAI the ferret follows, idles and fights through the game's own MonsterAI.
                m_monsterAI.UpdateAI(dt);
                if (FerretStick.ForageAIEnabled)
                {
                    // Example: with an interval of 90 s and a fixedDeltaTime of 0.02 s, foraging
                    // starts after about 4500 ticks.
                    m_forageCooldown -= dt;
                    if (m_forageCooldown <= 0f && !m_monsterAI.IsAlerted())
                    {
                        StartForaging();
                    }
                }

                break;
            case AIStates.Foraging:
                // Walk to the forage point; MoveTo returns true when close enough.
                if (m_monsterAI.MoveTo(dt, m_foragePoint, 0.5f, false))
                {
                    m_aiState = AIStates.Wait;
                    StartCoroutine(RummageThenDecide());
                }
                else if (m_stateTime <= 0f)
                {
                    // Couldn't reach the point in time - abort, no reward.
                    m_aiState = AIStates.BaseAI;
                    ResetForageTimer();
                }

                break;
            case AIStates.Returning:
                // The ferret heads for the local player of the machine running this AI, which is
                // the ferret's owner.
                Player? player = Player.m_localPlayer;
                if (player == null)
                {
                    m_aiState = AIStates.BaseAI;
                    ResetForageTimer();
                    break;
                }

                // The reward is given when the ferret is within 2 m of the player or when the 12 s
                // return limit runs out, whichever comes first.
                if (m_monsterAI.MoveTo(dt, player.transform.position, DistanceFromPlayer, true) || m_stateTime <= 0f)
                {
                    GiveReward();
                    m_aiState = AIStates.BaseAI;
                    ResetForageTimer();
                }

                break;
            case AIStates.Wait:
                // Wait for the RummageThenDecide coroutine to advance us.
                break;
        }
    }
    
    private Vector3 PickForagePoint()
    {
        Vector3 direction = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f,
                                        UnityEngine.Random.Range(-1f, 1f)).normalized;
        float distance = UnityEngine.Random.Range(FerretStick.ForageMinRadius.Value,
                                                  FerretStick.ForageMaxRadius.Value);
        // The point lies on the ferret's horizontal plane, e.g. with radii of 5 to 15 a roll of 10
        // gives a point 10 m away in a random direction.
        return transform.position + direction * distance;
    }

    /// <summary>
    /// The 1.5 s pause uses scaled time; the coroutine then chooses between Returning with a reward
    /// and going back to BaseAI.
    /// </summary>
    private IEnumerator RummageThenDecide()
    {
        // The "foraging" pause: it stops, nose to the ground, before deciding whether it found anything.
        yield return new WaitForSeconds(1.5f);
        m_pendingReward = ForageSystem.RollForageReward();
        if (m_pendingReward != null)
        {
            m_aiState = AIStates.Returning;
            m_stateTime = 12f; // give up the return if it gets longer than this
        }
        else
        {
            m_aiState = AIStates.BaseAI; // nothing found: stop and carry on, no message
            ResetForageTimer();
        }
    }

    private void GiveReward()
    {
        // Nothing is pending, so nothing is dropped.
        if (m_pendingReward == null) return;
        ForageSystem.SpawnForagedItem(m_pendingReward, transform.position);
        m_pendingReward = null;
    }

    private void ResetForageTimer()
    {
        m_forageCooldown = UnityEngine.Random.Range(FerretStick.ForageMinInterval.Value,
                                                    FerretStick.ForageMaxInterval.Value);
    }

    private void StartForaging()
    {
        m_foragePoint = PickForagePoint();
        m_aiState = AIStates.Foraging;
        m_stateTime = 12f; // time limit for reaching the forage point
    }
    
    /// <summary>
    /// Skips the cooldown and the AI-enabled flag, but only works when the ferret is in BaseAI.
    /// </summary>
    public void CommandForageNow()
    {
        if (m_aiState != AIStates.BaseAI) return; // already busy
        StartForaging();
    }
}

/// <summary>
/// Turns the hotkey into a forage order for the ferret under the cursor; the order runs only on the
/// machine that owns the creature.
/// </summary>
public class ForageCommand : MonoBehaviour
{
    private Tameable? m_tameable;
    private ZNetView? m_nview;
    
    private void Awake()
    {
        m_tameable = GetComponent<Tameable>();
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid())
        {
            // The RPC handler is registered only if the ZNetView is already valid during Awake.
            m_nview.Register("RPC_CommandForage", RPC_CommandForage);
        }
    }

    private void Update()
    {
        // Local client just looks at the key.
        if (!FerretStick.ForageCommandsEnabled) return;
        if (!m_tameable || !m_tameable.IsTamed()) return;
        if (!Player.m_localPlayer) return;
        if (!FerretStick.ForageKey.Value.IsDown()) return;
        // Only the ferret the player is hovering over reacts to the key.
        if (Player.m_localPlayer.GetHoverObject() != gameObject) return;
        if (m_nview == null || !m_nview.IsValid()) return;

        // Sent to every peer; each one's handler at RPC_CommandForage drops the call unless it
        // owns the creature.
        m_nview.InvokeRPC(ZNetView.Everybody, "RPC_CommandForage");
        Player.m_localPlayer.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$GB_FerretStick_ForageMessage"));
    }

    private void RPC_CommandForage(long sender)
    {
        if (!FerretStick.ForageCommandsEnabled) return;
        if (m_nview == null || !m_nview.IsOwner()) return; // only the creature's own machine actually starts anything
        ForageAI ai = GetComponent<ForageAI>();
        if (ai != null)
        {
            ai.CommandForageNow();
        }
    }
}

[HarmonyPatch(typeof(Tameable), nameof(Tameable.GetHoverText))]
public static class Tameable_HoverText_ForageCommandPatch
{
    /// <summary>
    /// Example: a shortcut of LeftShift plus F adds the line "[Shift+F] &lt;localized hint&gt;" to
    /// the hover text.
    /// </summary>
    private static void Postfix(Tameable __instance, ref string __result)
    {
        if (!FerretStick.ForageCommandsEnabled) return;
        if (__instance.GetComponent<ForageCommand>() == null) return;
        if (!__instance.IsTamed()) return;

        string key = FormatKeyboardShortcut(FerretStick.ForageKey.Value);
        string action = Localization.instance.Localize("$GB_FerretStick_ForageHint");
        __result += $"\n[{key}] {action}";
    }

    // BepInEx's KeyboardShortcut.ToString() uses KeyCode.ToString(), which
    // reads "LeftShift"/"LeftControl"/"LeftAlt". Map those to the friendlier
    // names players actually recognise ("Shift", "Ctrl", "Alt").
    private static string FormatKeyboardShortcut(KeyboardShortcut shortcut)
    {
        // Modifiers come first and the main key last, joined with "+".
        IEnumerable<string> parts = shortcut.Modifiers.Select(KeyCodeToText).Append(KeyCodeToText(shortcut.MainKey));
        return string.Join("+", parts);
    }

    internal static string KeyCodeToText(KeyCode k) => k switch
    {
        KeyCode.LeftShift or KeyCode.RightShift => "Shift",
        KeyCode.LeftControl or KeyCode.RightControl => "Ctrl",
        KeyCode.LeftAlt or KeyCode.RightAlt => "Alt",
        _ => k.ToString()
    };
}

[HarmonyPatch]
public static class ForageSystem
{
    /// <summary>
    /// Removes "(Clone)" and then matches the substring case-sensitively, so "Ferret(Clone)"
    /// matches and "ferret" does not.
    /// </summary>
    private static bool IsFerret(string cloneName) =>
        cloneName.Replace("(Clone)", "").Contains("Ferret");
    
    [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.MakeTame))]
    [HarmonyPostfix]
    public static void MakeTame_Postfix(MonsterAI __instance)
    {
        // Catches ferrets that become tamed during play.
        if (!IsFerret(__instance.gameObject.name)) return;
        Character character = __instance.GetComponent<Character>();
        if (character != null && character.IsTamed())
        {
            AddForageAI(__instance.gameObject);
        }
    }
    
    [HarmonyPatch(typeof(Character), nameof(Character.Awake))]
    [HarmonyPostfix]
    public static void Character_Awake_Postfix(Character __instance)
    {
        // Skip unless this is a freshly loaded/spawned, already-tamed character.
        if (__instance == null || __instance.IsPlayer() || __instance.IsBoss()
                               || !__instance.m_nview.IsValid() || !__instance.IsTamed()) return;
        // The "Ferret" name check goes last: it's the only string compare in the chain.
        if (!IsFerret(__instance.name)) return;
        // Catches ferrets that were already tamed when loaded or spawned.
        AddForageAI(__instance.gameObject);
    }
    
    private static void AddForageAI(GameObject ferret)
    {
        // Each component is added only if it is missing, so both patches can reach the same ferret
        // without adding anything twice.
        if (!ferret.GetComponent<ForageAI>())
        {
            MonsterAI? monsterAI = ferret.GetComponent<MonsterAI>();
            if (monsterAI != null) monsterAI.enabled = false;
            ferret.AddComponent<ForageAI>();
        }

        if (!ferret.GetComponent<ForageCommand>())
        {
            ferret.AddComponent<ForageCommand>();
        }
    }
    
    // --- Foraging helpers --------------------------------------------------
    
    // Returns the prefab name of an item to bring back, or null if the forage came up empty for this ferret.
    public static string? RollForageReward()
    {
        // Example: with a success chance of 0.3, a roll above 0.3 comes back empty about 70% of
        // the time.
        if (UnityEngine.Random.Range(0f, 1f) > FerretStick.ForageSuccessChance.Value) return null;

        string[] rareTable = ParseLootTable(FerretStick.ForageRareLootTable.Value);
        string[] commonTable = ParseLootTable(FerretStick.ForageLootTable.Value);

        // A hit on the rare roll wins if that table has anything in it; otherwise fall back to the common table.
        if (rareTable.Length > 0 && (commonTable.Length == 0 || UnityEngine.Random.Range(0f, 1f) < FerretStick.ForageRareChance.Value))
        {
            return rareTable[UnityEngine.Random.Range(0, rareTable.Length)];
        }

        // Both tables empty gives null, which counts as finding nothing.
        return commonTable.Length > 0 ? commonTable[UnityEngine.Random.Range(0, commonTable.Length)] : null;
    }

    /// <summary>
    /// Example: "A, B,, " parses to the two entries A and B; blanks and spaces are dropped.
    /// </summary>
    private static string[] ParseLootTable(string value) =>
        (value ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
    
    // Spawns the reward as a loose world drop (a world item, at the player's
    // feet) rather than a pet-carried bag.
    public static void SpawnForagedItem(string prefabName, Vector3 fallbackPosition)
    {
        // The name is looked up among the prefabs ZNetScene knows; a missing scene or an unknown
        // name gives a warning and no drop.
        GameObject? itemPrefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
        if (itemPrefab == null)
        {
            Debug.LogWarning($"[FerretStick] Forage loot table references an unknown prefab: \"{prefabName}\". " +
                             "Check the \"Ferret Foraging -> Loot Table\" config entry against Valheim's actual item prefab names.");
            return;
        }
        
        Player? owner = Player.m_localPlayer;
        // Drops the item 0.5 m above the local player, or at the ferret's position if there is no
        // local player.
        Vector3 dropPosition = owner != null
                ? owner.transform.position + Vector3.up * 0.5f
                : fallbackPosition;
        
        UnityEngine.Object.Instantiate(itemPrefab, dropPosition, Quaternion.identity);
        
    }
}
