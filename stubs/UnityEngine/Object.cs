/*
 * Stand-in for the Unity engine's object model (not the engine): GameObjects holding components.
 * An active scene object wakes a component (Awake) as it is added or as the object is activated;
 * prefabs loaded from a bundle are assets and never wake. Instantiate copies public and
 * [SerializeField] fields, as Unity's serialisation does, and wakes the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    /// <summary>Every object made so far; Resources and the frame step read it.</summary>
    internal static readonly List<Object> all = new();

    public Object() => all.Add(this);

    public virtual string name { get; set; } = "";

    public static implicit operator bool(Object? exists) => exists is not null;

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject clone = new(original.name + "(Clone)") { activeSelf = false };
        clone.transform.position = position;
        foreach (Component component in original.components)
        {
            Component copy = clone.AddComponent(component.GetType());
            for (Type? type = component.GetType(); type != typeof(Component); type = type!.BaseType)
                foreach (FieldInfo field in type!.GetFields(BindingFlags.Public | BindingFlags.NonPublic |
                                                            BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        field.SetValue(copy, field.GetValue(component));
        }

        clone.SetActive(original.activeSelf);
        return clone;
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    internal bool asset;

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
    }

    public Transform transform { get; }
    public bool activeSelf { get; internal set; } = true;
    internal bool Live => activeSelf && !asset;

    public void SetActive(bool value)
    {
        activeSelf = value;
        if (Live)
            foreach (Component component in components.ToArray()) component.Wake();
    }

    public Component AddComponent(Type type)
    {
        Component component = (Component)Activator.CreateInstance(type)!;
        component.gameObject = this;
        components.Add(component);
        if (Live) component.Wake();
        return component;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public T? GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>Prefabs here have no child objects, so this is the object's own components.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>().ToArray();
}

public class Component : Object
{
    private bool woken;

    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T? GetComponent<T>() => gameObject.GetComponent<T>();

    internal void Wake()
    {
        if (woken) return;
        woken = true;
        Send("Awake");
    }

    /// <summary>Calls a Unity message such as Awake or Update where the component declares it.</summary>
    internal void Send(string message) =>
        GetType().GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
}

public class Transform : Component
{
    public Vector3 position;
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool started;

    public void StartCoroutine(System.Collections.IEnumerator routine) => Engine.Run(new Engine.Routine(routine, this));
    public void StopAllCoroutines() => Engine.Stop(this);
}

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute
{
}
