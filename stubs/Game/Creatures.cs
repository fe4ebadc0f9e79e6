/*
 * Stand-in for the game's creature, player and network classes (not the game): only the members
 * that the mod calls. One machine owns every object here, so RPCs are delivered to the handler on
 * this machine. The game's own following, idling and fighting AI is not rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Character : MonoBehaviour
{
    public ZNetView m_nview = null!;
    /// <summary>Saved state: the creature is tamed.</summary>
    public bool m_tamed;
    public bool m_boss;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => m_nview = GetComponent<ZNetView>()!;

    public bool IsTamed() => m_tamed;
    public bool IsPlayer() => this is Player;
    public bool IsBoss() => m_boss;
}

public class Player : Character
{
    public static Player? m_localPlayer;
    /// <summary>What the player's cursor is on.</summary>
    public GameObject? m_hovering;

    public GameObject? GetHoverObject() => m_hovering;

    public void Message(MessageHud.MessageType type, string msg) => Debug.Log($"[{type}] {msg}");
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        Center
    }
}

public class BaseAI : MonoBehaviour
{
    public ZNetView m_nview = null!;
    public bool m_alerted;

    public void Awake() => m_nview = GetComponent<ZNetView>()!;

    public bool IsAlerted() => m_alerted;

    /// <summary>Walks (3 m/s) or runs (6 m/s) toward the point; true once within dist of it.</summary>
    public bool MoveTo(float dt, Vector3 point, float dist, bool run)
    {
        Vector3 way = point - transform.position;
        transform.position += way.normalized * Math.Min((run ? 6f : 3f) * dt, way.magnitude);
        return (point - transform.position).magnitude <= dist;
    }
}

public class MonsterAI : BaseAI
{
    public void Start()
    {
    }

    public void UpdateAI(float dt)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MakeTame() => GetComponent<Character>()!.m_tamed = true;
}

public class Tameable : MonoBehaviour
{
    public bool IsTamed() => GetComponent<Character>()!.IsTamed();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => name.Replace("(Clone)", "") + (IsTamed() ? " (tame)" : "");
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0;
    /// <summary>This machine's peer id, the sender of every RPC here.</summary>
    private const long LocalPeer = 1;

    private readonly Dictionary<string, Action<long>> m_functions = new();

    public bool IsValid() => true;
    public bool IsOwner() => true;

    public void Register(string name, Action<long> f) => m_functions[name] = f;

    public void InvokeRPC(long target, string method)
    {
        if (m_functions.TryGetValue(method, out Action<long>? f)) f(LocalPeer);
    }
}

public class Localization
{
    public static readonly Localization instance = new();

    private readonly Dictionary<string, string> m_translations = new();

    public void AddWord(string key, string value) => m_translations[key] = value;

    /// <summary>Replaces each $word with its translation; a word with none stays as it is.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string? word) ? word : m.Value);
}
