// Stand-in for the game's generated On.* hook classes: `On.X.M += hook` wraps the game's X.M. Calling X.M runs the
// hooks around the method's own body, the last added outermost, each given an orig that calls the next one in.
using System;
using UnityEngine;
using G = global::SlugcatStats;

namespace On;

internal static class Hooks
{
    /// <summary>
    /// The chain is rebuilt from the current subscribers on every call and is used only where a
    /// stub method calls it; MonoMod instead patches the method once, when a hook is added, for
    /// every caller.
    /// </summary>
    public static TOrig Chain<THook, TOrig>(THook hooks, TOrig body, Func<THook, TOrig, TOrig> wrap) where THook : Delegate
    {
        if (hooks != null)
            foreach (THook hook in hooks.GetInvocationList()) body = wrap(hook, body);
        return body;
    }
}

public static class RainWorld
{
    public delegate void orig_OnModsInit(global::RainWorld self);
    public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
    public static event hook_OnModsInit OnModsInit;
    internal static orig_OnModsInit WrapOnModsInit(orig_OnModsInit body) => Hooks.Chain(OnModsInit, body, (h, o) => s => h(o, s));
}

public static class MiscWorldSaveData
{
    public delegate void orig_ctor(global::MiscWorldSaveData self, G.Name saveStateNumber);
    public delegate void hook_ctor(orig_ctor orig, global::MiscWorldSaveData self, G.Name saveStateNumber);
    public static event hook_ctor ctor;
    internal static orig_ctor WrapCtor(orig_ctor body) => Hooks.Chain(ctor, body, (h, o) => (s, n) => h(o, s, n));

    public delegate string orig_ToString(global::MiscWorldSaveData self);
    public delegate string hook_ToString(orig_ToString orig, global::MiscWorldSaveData self);
    public static new event hook_ToString ToString;
    internal static orig_ToString WrapToString(orig_ToString body) => Hooks.Chain(ToString, body, (h, o) => s => h(o, s));

    public delegate void orig_FromString(global::MiscWorldSaveData self, string s);
    public delegate void hook_FromString(orig_FromString orig, global::MiscWorldSaveData self, string s);
    public static event hook_FromString FromString;
    internal static orig_FromString WrapFromString(orig_FromString body) => Hooks.Chain(FromString, body, (h, o) => (s, t) => h(o, s, t));
}

public static class SlugcatStats
{
    public delegate bool orig_SlugcatCanMaul(G.Name slugcatNum);
    public delegate bool hook_SlugcatCanMaul(orig_SlugcatCanMaul orig, G.Name slugcatNum);
    public static event hook_SlugcatCanMaul SlugcatCanMaul;
    internal static orig_SlugcatCanMaul WrapSlugcatCanMaul(orig_SlugcatCanMaul body) => Hooks.Chain(SlugcatCanMaul, body, (h, o) => n => h(o, n));
}

public static class Lizard
{
    public delegate void orig_Bite(global::Lizard self, BodyChunk chunk);
    public delegate void hook_Bite(orig_Bite orig, global::Lizard self, BodyChunk chunk);
    public static event hook_Bite Bite;
    internal static orig_Bite WrapBite(orig_Bite body) => Hooks.Chain(Bite, body, (h, o) => (s, c) => h(o, s, c));
}

public static class Spear
{
    public delegate bool orig_HitSomething(global::Spear self, SharedPhysics.CollisionResult result, bool eu);
    public delegate bool hook_HitSomething(orig_HitSomething orig, global::Spear self, SharedPhysics.CollisionResult result, bool eu);
    public static event hook_HitSomething HitSomething;
    internal static orig_HitSomething WrapHitSomething(orig_HitSomething body) => Hooks.Chain(HitSomething, body, (h, o) => (s, r, e) => h(o, s, r, e));

    public delegate void orig_Thrown(global::Spear self, Creature thrownBy, Vector2 thrownPos, Vector2? firstFrameTraceFromPos, RWCustom.IntVector2 throwDir, float frc, bool eu);
    public delegate void hook_Thrown(orig_Thrown orig, global::Spear self, Creature thrownBy, Vector2 thrownPos, Vector2? firstFrameTraceFromPos, RWCustom.IntVector2 throwDir, float frc, bool eu);
    public static event hook_Thrown Thrown;
    internal static orig_Thrown WrapThrown(orig_Thrown body) => Hooks.Chain(Thrown, body, (h, o) => (s, b, p, t, d, f, e) => h(o, s, b, p, t, d, f, e));
}

public static class Player
{
    public delegate void orig_ctor(global::Player self, AbstractCreature abstractCreature, World world);
    public delegate void hook_ctor(orig_ctor orig, global::Player self, AbstractCreature abstractCreature, World world);
    public static event hook_ctor ctor;
    internal static orig_ctor WrapCtor(orig_ctor body) => Hooks.Chain(ctor, body, (h, o) => (s, a, w) => h(o, s, a, w));

    public delegate void orig_Update(global::Player self, bool eu);
    public delegate void hook_Update(orig_Update orig, global::Player self, bool eu);
    public static event hook_Update Update;
    internal static orig_Update WrapUpdate(orig_Update body) => Hooks.Chain(Update, body, (h, o) => (s, e) => h(o, s, e));

    public delegate void orig_MovementUpdate(global::Player self, bool eu);
    public delegate void hook_MovementUpdate(orig_MovementUpdate orig, global::Player self, bool eu);
    public static event hook_MovementUpdate MovementUpdate;
    internal static orig_MovementUpdate WrapMovementUpdate(orig_MovementUpdate body) => Hooks.Chain(MovementUpdate, body, (h, o) => (s, e) => h(o, s, e));

    public delegate void orig_Jump(global::Player self);
    public delegate void hook_Jump(orig_Jump orig, global::Player self);
    public static event hook_Jump Jump;
    internal static orig_Jump WrapJump(orig_Jump body) => Hooks.Chain(Jump, body, (h, o) => s => h(o, s));

    public delegate bool orig_CanEatMeat(global::Player self, Creature crit);
    public delegate bool hook_CanEatMeat(orig_CanEatMeat orig, global::Player self, Creature crit);
    public static event hook_CanEatMeat CanEatMeat;
    internal static orig_CanEatMeat WrapCanEatMeat(orig_CanEatMeat body) => Hooks.Chain(CanEatMeat, body, (h, o) => (s, c) => h(o, s, c));

    public delegate bool orig_CanMaulCreature(global::Player self, Creature crit);
    public delegate bool hook_CanMaulCreature(orig_CanMaulCreature orig, global::Player self, Creature crit);
    public static event hook_CanMaulCreature CanMaulCreature;
    internal static orig_CanMaulCreature WrapCanMaulCreature(orig_CanMaulCreature body) => Hooks.Chain(CanMaulCreature, body, (h, o) => (s, c) => h(o, s, c));
}
