// Stand-in for the parts of Unity's UnityEngine that the mod calls; not Unity itself.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum KeyCode { C, J, K, L, LeftArrow, RightArrow, UpArrow, DownArrow }

public static class Input
{
    /// <summary>Host side: the keys the host holds now.</summary>
    public static readonly HashSet<KeyCode> held = new();
    /// <summary>
    /// Reads the set the host fills; Unity reads the real keyboard.
    /// </summary>
    public static bool GetKey(KeyCode key) => held.Contains(key);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine("[Log] " + message);
    public static void LogException(Exception exception) => Console.WriteLine("[Exception] " + exception);
}

public static class Random
{
    private static System.Random rng = new();
    /// <summary>
    /// A seed gives System.Random's sequence, not Unity's.
    /// </summary>
    public static void InitState(int seed) => rng = new System.Random(seed);
    /// <summary>
    /// Can be 0 but never 1; Unity's Random.value includes both ends.
    /// </summary>
    public static float value => (float)rng.NextDouble();
    public static float Range(float min, float max) => min + (max - min) * value;
    public static int Range(int min, int max) => rng.Next(min, max);
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new(0, 0);
    public float magnitude => (float)Math.Sqrt(x * x + y * y);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
    public override string ToString() => $"({x:0.##}, {y:0.##})";
}

public struct Color
{
    public float r, g, b;
    public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
    public static Color white => new(1, 1, 1);
    public static Color cyan => new(0, 1, 1);
}
