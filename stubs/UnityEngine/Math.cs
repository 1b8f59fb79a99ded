// Stand-in for the Unity engine, not Unity itself: vectors, rotations about z, Mathf, Random and Color,
// with only the members that the scripts and the example call.
using System;

namespace UnityEngine;

public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 zero { get { return new Vector2(0f, 0f); } }
    public float sqrMagnitude { get { return this.x * this.x + this.y * this.y; } }
    public float magnitude { get { return (float)Math.Sqrt(this.sqrMagnitude); } }
    public Vector2 normalized { get { return this.magnitude > 1e-5f ? this * (1f / this.magnitude) : zero; } }

    public void Normalize()
    {
        this = this.normalized;
    }

    public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
    public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
    public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
}

public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z = 0f)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
}

// 2D: a turn about z by an angle in degrees.
public struct Quaternion
{
    private readonly float angle;

    private Quaternion(float angle)
    {
        this.angle = angle;
    }

    public static Quaternion identity { get { return new Quaternion(0f); } }
    public Vector3 eulerAngles { get { return new Vector3(0f, 0f, ((this.angle % 360f) + 360f) % 360f); } }

    /// <summary>
    /// Only the z angle is kept; x and y are ignored, unlike Unity, whose Euler turns about all
    /// three axes.
    /// </summary>
    public static Quaternion Euler(Vector3 euler)
    {
        return new Quaternion(euler.z);
    }

    internal static Quaternion Inverse(Quaternion rotation)
    {
        return new Quaternion(-rotation.angle);
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a.angle + b.angle); }

    public static Vector3 operator *(Quaternion rotation, Vector3 point)
    {
        double radians = rotation.angle * Math.PI / 180.0;
        float cos = (float)Math.Cos(radians);
        float sin = (float)Math.Sin(radians);
        return new Vector3(point.x * cos - point.y * sin, point.x * sin + point.y * cos, point.z);
    }
}

public static class Mathf
{
    public static bool Approximately(float a, float b)
    {
        return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
    }

    public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }
    public static float Abs(float f) { return Math.Abs(f); }
    public static float Min(float a, float b) { return Math.Min(a, b); }
    public static int Min(int a, int b) { return Math.Min(a, b); }
    public static int Max(int a, int b) { return Math.Max(a, b); }
    public static int RoundToInt(float f) { return (int)Math.Round(f); }
}

public static class Random
{
    private static readonly System.Random random = new System.Random();

    // The maximum is excluded.
    public static int Range(int min, int max) { return random.Next(min, max); }

    // The maximum is included.
    public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
}

public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a = 1f)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static Color red { get { return new Color(1f, 0f, 0f); } }
    public static Color white { get { return new Color(1f, 1f, 1f); } }

    /// <summary>
    /// Prints two decimals per channel, while Unity's Color.ToString prints three.
    /// </summary>
    public override string ToString()
    {
        return string.Format("RGBA({0:0.00}, {1:0.00}, {2:0.00}, {3:0.00})", this.r, this.g, this.b, this.a);
    }
}
