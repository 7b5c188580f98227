// Stand-in for the game's RWCustom helpers that the mod calls; not the game's own.
using System;
using UnityEngine;

namespace RWCustom;

public struct IntVector2
{
    public int x, y;
    public IntVector2(int x, int y) { this.x = x; this.y = y; }
}

public static class Custom
{
    public static Vector2 DegToVec(float ang) => new((float)Math.Sin(ang * Math.PI / 180), (float)Math.Cos(ang * Math.PI / 180));
    public static Vector2 RNV() => DegToVec(UnityEngine.Random.value * 360f);
}
