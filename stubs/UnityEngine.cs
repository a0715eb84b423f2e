// Stand-in for the Unity engine, with a fixed-step loop.
namespace UnityEngine;

public class Object
{
    /// <summary>
    /// Only a null check; Unity also gives false for a destroyed object.
    /// </summary>
    public static implicit operator bool(Object o) => o != null;
}

public class GameObject : Object
{
    internal static readonly List<GameObject> all = new();
    readonly List<Component> components = new();

    public GameObject() => all.Add(this);

    public T AddComponent<T>() where T : Component, new()
    {
        // Unlike Unity, AddComponent here runs no Awake.
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component;

public static class Mathf
{
    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
}

public static class Time
{
    public static float fixedDeltaTime = 0.02f;

    // The engine loop: each fixed step runs every component's FixedUpdate.
    public static void Advance(float seconds)
    {
        for (var step = 0; step < Math.Round(seconds / fixedDeltaTime); step++)
        {
            foreach (var component in GameObject.all.SelectMany(o => o.GetComponents<Component>()))
            {
                component.GetType().GetMethod("FixedUpdate")?.Invoke(component, null);
            }
        }
    }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}
