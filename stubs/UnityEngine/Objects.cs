// Stand-in for the Unity engine, not Unity itself: objects, components, coroutines, bodies, colliders,
// contacts and sound, with only the members that the scripts and the example call. Engine.Run moves the
// bodies; the example delivers the contacts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    public static void Destroy(Object obj)
    {
        if (obj != null)
        {
            Engine.doomed.Add(obj);
        }
    }

    /// <summary>
    /// Copies only the name, position and rotation, giving an empty active object with no
    /// components or children, unlike Unity, which clones the whole object.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject clone = new GameObject(original.name + "(Clone)");
        clone.transform.position = position;
        clone.transform.rotation = rotation;
        return clone;
    }

    // As in Unity, a destroyed object equals null.
    public static bool operator ==(Object a, Object b)
    {
        return ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
    }

    public static bool operator !=(Object a, Object b)
    {
        return !(a == b);
    }

    public override bool Equals(object other)
    {
        return ReferenceEquals(this, other);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    public readonly Transform transform;
    public bool activeSelf { get; private set; } = true;

    public GameObject(string name)
    {
        this.name = name;
        this.transform = this.AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public bool activeInHierarchy
    {
        get { return this.activeSelf && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy); }
    }

    public T AddComponent<T>() where T : Component
    {
        return (T)this.AddComponent(typeof(T));
    }

    private Component AddComponent(Type type)
    {
        foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>())
        {
            if (this.GetComponent(required.type) == null)
            {
                this.AddComponent(required.type);
            }
        }
        Component component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        this.components.Add(component);
        component.Message("Awake");
        return component;
    }

    private Component GetComponent(Type type)
    {
        return this.components.FirstOrDefault(type.IsInstanceOfType);
    }

    public T GetComponent<T>()
    {
        return (T)(object)this.GetComponent(typeof(T));
    }

    public T[] GetComponentsInChildren<T>()
    {
        if (!this.activeInHierarchy)
        {
            return new T[0];
        }
        return this.components.OfType<T>().Concat(this.transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public void SetActive(bool value)
    {
        this.activeSelf = value;
    }

    /// <summary>
    /// A message that no component takes is dropped silently here, while Unity's SendMessage by
    /// default logs an error when there is no receiver.
    /// </summary>
    public void SendMessage(string methodName, object value)
    {
        foreach (Component component in this.components.ToArray())
        {
            component.Message(methodName, value);
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform { get { return this.gameObject.transform; } }

    internal void Message(string methodName, params object[] args)
    {
        MethodInfo method = this.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        method?.Invoke(this, args);
    }

    public T GetComponent<T>()
    {
        return this.gameObject.GetComponent<T>();
    }

    public T[] GetComponentsInChildren<T>()
    {
        return this.gameObject.GetComponentsInChildren<T>();
    }

    public T GetComponentInParent<T>()
    {
        T component = this.GetComponent<T>();
        return component != null || this.transform.parent == null ? component : this.transform.parent.GetComponentInParent<T>();
    }
}

// 2D: rotation is about z only.
public class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();
    public Transform parent { get; private set; }
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = new Vector3(1f, 1f, 1f);

    public Vector3 position
    {
        get { return this.parent == null ? this.localPosition : this.parent.position + this.parent.rotation * this.localPosition; }
        set { this.localPosition = this.parent == null ? value : Quaternion.Inverse(this.parent.rotation) * (value - this.parent.position); }
    }

    public Quaternion rotation
    {
        get { return this.parent == null ? this.localRotation : this.parent.rotation * this.localRotation; }
        set { this.localRotation = this.parent == null ? value : Quaternion.Inverse(this.parent.rotation) * value; }
    }

    public void SetParent(Transform newParent)
    {
        Vector3 position = this.position;
        Quaternion rotation = this.rotation;
        this.parent?.children.Remove(this);
        this.parent = newParent;
        newParent?.children.Add(this);
        this.position = position;
        this.rotation = rotation;
    }
}

public class MonoBehaviour : Component
{
    internal bool started;
    internal readonly List<(IEnumerator routine, float due)> routines = new List<(IEnumerator routine, float due)>();

    // Runs the routine at once up to its first yield; Engine resumes it when that yield is due.
    public void StartCoroutine(IEnumerator routine)
    {
        // A yield of null or WaitForEndOfFrame is due at once, so a routine started before
        // Engine's coroutine pass resumes in that same frame; Unity resumes after yield null in
        // the next frame. Unlike Unity, this method returns no Coroutine.
        if (routine.MoveNext())
        {
            WaitForSeconds wait = routine.Current as WaitForSeconds;
            this.routines.Add((routine, Time.time + (wait == null ? 0f : wait.seconds)));
        }
    }
}

public class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
        this.seconds = seconds;
    }
}

public class WaitForEndOfFrame
{
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent : Attribute
{
    internal readonly Type type;

    public RequireComponent(Type type)
    {
        this.type = type;
    }
}

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    // Degrees a second, counter-clockwise.
    public float angularVelocity;
}

public class Collider2D : Component
{
}

public class CompositeCollider2D : Collider2D
{
}

public class Collision2D
{
    public GameObject gameObject;
    public ContactPoint2D[] contacts;
}

public struct ContactPoint2D
{
    public Vector2 point;
    public float normalImpulse;
}

public class AudioSource : Component
{
    public float volume = 1f;
    public float pitch = 1f;
}
