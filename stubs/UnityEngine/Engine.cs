/*
 * Stand-in for the Unity engine's player loop and its small helpers (not the engine). The host
 * calls Engine.Step for each frame: it advances Time, runs Start once, then FixedUpdate and Update
 * of each live enabled MonoBehaviour, resumes coroutines whose wait has passed, and lets go of the
 * keys that the host pressed for that frame. A behaviour's StopAllCoroutines drops its waiting coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class Engine
{
    internal sealed class Routine(IEnumerator steps, MonoBehaviour owner)
    {
        public readonly IEnumerator Steps = steps;
        public readonly MonoBehaviour Owner = owner;
        public float ResumeAt;
    }

    private static readonly List<Routine> Routines = new();

    public static void Step(float dt = 0.02f)
    {
        Time.time += dt;
        Time.deltaTime = Time.fixedDeltaTime = dt;
        MonoBehaviour[] live = Object.all.OfType<MonoBehaviour>().Where(b => b.enabled && b.gameObject.Live).ToArray();
        foreach (MonoBehaviour behaviour in live.Where(b => !b.started))
        {
            behaviour.started = true;
            behaviour.Send("Start");
        }

        foreach (MonoBehaviour behaviour in live) behaviour.Send("FixedUpdate");
        foreach (MonoBehaviour behaviour in live) behaviour.Send("Update");
        foreach (Routine routine in Routines.Where(r => r.ResumeAt <= Time.time).ToArray()) Run(routine);
        Input.Release();
    }

    /// <summary>Runs a coroutine to its next yield, and keeps it until its wait has passed.</summary>
    internal static void Run(Routine routine)
    {
        Routines.Remove(routine);
        if (!routine.Steps.MoveNext()) return;
        routine.ResumeAt = Time.time + (routine.Steps.Current is WaitForSeconds wait ? wait.seconds : 0f);
        Routines.Add(routine);
    }

    internal static void Stop(MonoBehaviour owner) => Routines.RemoveAll(r => r.Owner == owner);
}

public static class Time
{
    public static float time;
    public static float deltaTime;
    public static float fixedDeltaTime = 0.02f;
}

public sealed class WaitForSeconds(float seconds)
{
    internal readonly float seconds = seconds;
}

public enum KeyCode
{
    None,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
}

public static class Input
{
    private static readonly HashSet<KeyCode> Pressed = new();

    /// <summary>The host presses keys; they count as held and as just gone down for the next frame.</summary>
    public static void Press(params KeyCode[] keys) => Pressed.UnionWith(keys);

    internal static void Release() => Pressed.Clear();

    public static bool GetKey(KeyCode key) => Pressed.Contains(key);
    public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
}

public static class Random
{
    private static readonly System.Random Source = new();

    public static float Range(float min, float max) => min + (float)Source.NextDouble() * (max - min);
    public static int Range(int min, int max) => Source.Next(min, max);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;

    public static readonly Vector3 up = new(0f, 1f, 0f);

    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : default;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion
{
    public static Quaternion identity => default;
}
