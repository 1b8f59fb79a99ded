// Stand-in for the Unity engine, not Unity itself: the frame loop, time and input, with only the members
// that the scripts and the example call.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class Engine
{
    public static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Object> doomed = new List<Object>();

    public static void Reset()
    {
        objects.Clear();
        doomed.Clear();
        Time.time = 0f;
        Input.axes.Clear();
        Input.pressed.Clear();
        SceneManagement.SceneManager.loadedScene = null;
    }

    // Runs frames of Time.fixedDeltaTime: Start where due, FixedUpdate, bodies, coroutines, destroys.
    public static void Run(int frames)
    {
        for (int frame = 0; frame < frames; frame++)
        {
            Time.time += Time.fixedDeltaTime;
            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>().Where(behaviour => !behaviour.started).ToList())
            {
                behaviour.started = true;
                behaviour.Message("Start");
            }
            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>().ToList())
            {
                behaviour.Message("FixedUpdate");
            }
            foreach (Rigidbody2D body in Active<Rigidbody2D>().ToList())
            {
                body.transform.position += new Vector3(body.velocity.x, body.velocity.y) * Time.deltaTime;
                body.transform.rotation *= Quaternion.Euler(new Vector3(0f, 0f, body.angularVelocity * Time.deltaTime));
            }
            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>().ToList())
            {
                var due = behaviour.routines.Where(routine => Time.time >= routine.due).ToList();
                behaviour.routines.RemoveAll(due.Contains);
                due.ForEach(routine => behaviour.StartCoroutine(routine.routine));
            }
            foreach (Object obj in doomed.ToList())
            {
                Remove(obj);
            }
            doomed.Clear();
            Input.pressed.Clear();
        }
    }

    // An inactive object's components get no more messages.
    private static IEnumerable<T> Active<T>()
    {
        return objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>());
    }

    // A destroyed GameObject goes with its components and children; a destroyed component leaves its
    // GameObject.
    private static void Remove(Object obj)
    {
        obj.destroyed = true;
        if (!(obj is GameObject go))
        {
            ((Component)obj).gameObject.components.Remove((Component)obj);
            return;
        }
        objects.Remove(go);
        go.components.ForEach(component => component.destroyed = true);
        foreach (Transform child in go.transform.children.ToList())
        {
            Remove(child.gameObject);
        }
        go.transform.SetParent(null);
    }
}

public static class Time
{
    public static float time { get; internal set; }
    public static float fixedDeltaTime { get { return 0.02f; } }
    public static float deltaTime { get { return fixedDeltaTime; } }
}

// The example stands in for the keyboard: it sets the axes and the buttons pressed for the next frame.
public static class Input
{
    public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    public static readonly HashSet<string> pressed = new HashSet<string>();

    public static float GetAxis(string axisName)
    {
        return axes.TryGetValue(axisName, out float value) ? value : 0f;
    }

    public static bool GetButtonDown(string buttonName)
    {
        return pressed.Contains(buttonName);
    }
}
