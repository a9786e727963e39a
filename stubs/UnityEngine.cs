// Stand-in for the Unity engine. Host plays the engine: scene, frames, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine;

public static class Host
{
    internal static readonly List<GameObject> objects = new();
    internal static readonly List<Coroutine> coroutines = new();
    internal static System.Random random;

    public static void NewScene()
    {
        objects.Clear();
        coroutines.Clear();
        random = new System.Random(1);
        NavMesh.walkableMin = new Vector3(float.MinValue, 0, float.MinValue);
        NavMesh.walkableMax = new Vector3(float.MaxValue, 0, float.MaxValue);
    }

    public static void RunFrame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        foreach (GameObject obj in objects)
            obj.GetComponent<NavMeshAgent>()?.Move(deltaTime);
        foreach (Coroutine coroutine in coroutines.ToArray())
        {
            if (coroutines.Contains(coroutine) && (coroutine.wait -= deltaTime) <= 0)
                coroutine.Step();
        }
    }
}

public class Object
{
    public string name;

    /// <summary>
    /// Only a null reference is false here; Unity also treats destroyed objects as false.
    /// </summary>
    public static implicit operator bool(Object obj) => obj != null;
}

public class GameObject : Object
{
    public int layer;
    public readonly Transform transform;
    internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Host.objects.Add(this);
    }

    public bool activeInHierarchy { get; private set; } = true;

    /// <summary>
    /// Sets only this object's flag: children stay active and no OnEnable or OnDisable runs, unlike
    /// Unity, where activeInHierarchy also follows the parents.
    /// </summary>
    public void SetActive(bool value) => activeInHierarchy = value;

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(component, null);
        return component;
    }

    public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>() where T : Component => GetComponentsInChildren<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>() where T : Component =>
        gameObject.components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();

    public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
}

public class Transform : Component
{
    public Vector3 position;
    public Vector3 forward = new Vector3(0, 0, 1);
    internal readonly List<Transform> children = new();

    public Transform parent;

    /// <summary>
    /// This does not remove the transform from an old parent's children and throws on null, whereas
    /// Unity moves it and accepts null to unparent.
    /// </summary>
    public void SetParent(Transform newParent)
    {
        parent = newParent;
        newParent.children.Add(this);
    }
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        Coroutine coroutine = new Coroutine { routine = routine };
        Host.coroutines.Add(coroutine);
        coroutine.Step();
        return coroutine;
    }

    // Also stops the running coroutine: it is not resumed
    public void StopCoroutine(Coroutine coroutine) => Host.coroutines.Remove(coroutine);
}

public class Coroutine
{
    internal IEnumerator routine;
    internal float wait;

    internal void Step()
    {
        if (!routine.MoveNext())
            Host.coroutines.Remove(this);
        else
            wait = routine.Current is WaitForSeconds delay ? delay.seconds : 0;
    }
}

public record WaitForSeconds(float seconds);

public static class Time
{
    public static float deltaTime;
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    public static float Angle(Vector3 from, Vector3 to) =>
        MathF.Acos(Math.Clamp((from.x * to.x + from.y * to.y + from.z * to.z) / (from.magnitude * to.magnitude), -1, 1)) * 180 / MathF.PI;

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct LayerMask
{
    public int value;

    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
}

public class Collider : Component { }

public class Rigidbody : Component
{
    public bool isKinematic;
}

public static class Physics
{
    /// <summary>
    /// Tests each active object's position against the sphere, not its collider's shape as Unity
    /// does, and gives at most one collider per object.
    /// </summary>
    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
        Host.objects.Where(o => o.activeInHierarchy && (layerMask & 1 << o.layer) != 0 && Vector3.Distance(o.transform.position, position) <= radius)
            .Select(o => o.GetComponent<Collider>()).Where(c => c).ToArray();
}

public class Animator : Behaviour
{
    public RuntimeAnimatorController runtimeAnimatorController;
    private readonly Dictionary<string, bool> _bools = new();
    private readonly Dictionary<int, float> _layerWeights = new();

    public void SetBool(string name, bool value) => _bools[name] = value;
    public bool GetBool(string name) => _bools.GetValueOrDefault(name);
    public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;
    public float GetLayerWeight(int layerIndex) => _layerWeights.GetValueOrDefault(layerIndex);
    public void Play(string stateName, int layer, float normalizedTime) => Console.WriteLine($"Animator: {stateName} plays on layer {layer}");
}

public class RuntimeAnimatorController : Object
{
    public AnimationClip[] animationClips;
}

public class AnimationClip : Object
{
    public float length;
}

public static class Random
{
    /// <summary>
    /// Draws from the scene's generator seeded with 1, so runs repeat; Unity's Random is not
    /// reseeded this way per scene.
    /// </summary>
    public static int Range(int minInclusive, int maxExclusive) => Host.random.Next(minInclusive, maxExclusive);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.WriteLine($"Error: {message}");
}

public class HeaderAttribute : Attribute
{
    public HeaderAttribute(string header) { }
}

public class SerializeField : Attribute { }

public record struct Color(float r, float g, float b, float a)
{
    public static Color green => new Color(0, 1, 0, 1);
}

public static class Gizmos
{
    public static Color color;

    public static void DrawWireSphere(Vector3 center, float radius) =>
        Console.WriteLine($"Gizmos: wire sphere at {center}, radius {radius}, {color}");
}
