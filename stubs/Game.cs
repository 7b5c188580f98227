// Plain stand-in for the game's own types that the mod uses; not Rain World itself. Each game method runs its
// On.* hooks around a body that does the least that lets the mod's effect be seen.
using System;
using System.Collections.Generic;
using UnityEngine;

public class RainWorld
{
    public void OnModsInit() => On.RainWorld.WrapOnModsInit(self => { })(this);
}

public class RainWorldGame
{
    public RoomCamera[] cameras = { new RoomCamera() };
    public StoryGameSession GetStorySession = new();
    public bool IsStorySession => GetStorySession != null;
}

public class StoryGameSession
{
    public SaveState saveState = new();
}

public class SaveState
{
    public MiscWorldSaveData miscWorldSaveData = new(SlugcatStats.Name.White);
    /// <summary>The stand-in keeps nothing but the misc world data.</summary>
    public string SaveToString() => miscWorldSaveData.ToString();
}

public class MiscWorldSaveData
{
    public List<string> unrecognizedSaveStrings = new();
    public MiscWorldSaveData(SlugcatStats.Name saveStateNumber) => On.MiscWorldSaveData.WrapCtor((self, name) => { })(this, saveStateNumber);
    public override string ToString() => On.MiscWorldSaveData.WrapToString(self => string.Join("|", self.unrecognizedSaveStrings))(this);
    /// <summary>The stand-in knows no entry of its own: every one is kept as unrecognized.</summary>
    public void FromString(string s) => On.MiscWorldSaveData.WrapFromString((self, text) =>
        self.unrecognizedSaveStrings.AddRange(text.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)))(this, s);
}

public class RoomCamera { public HUD hud = new(); }
public class HUD { public TextPrompt textPrompt = new(); }

public class TextPrompt
{
    public List<string> messages = new();
    /// <summary>
    /// Prints at once and ignores wait, time, darken and hideHud; the game's prompt queues messages
    /// and shows them on the HUD over time.
    /// </summary>
    public void AddMessage(string text, int wait, int time, bool darken, bool hideHud)
    {
        messages.Add(text);
        Console.WriteLine("[HUD] " + text);
    }
}

public enum SoundID { SS_AI_Give_The_Mark_Boom, Cyan_Lizard_Small_Jump, Cyan_Lizard_Medium_Jump, Cyan_Lizard_Powerful_Jump, Cyan_Lizard_Prepare_Powerful_Jump, Spear_Bounce_Off_Creauture_Shell }

public class Room
{
    public RainWorldGame game;
    public List<UpdatableAndDeletable> updateList = new();
    public Room(RainWorldGame game) => this.game = game;
    public void AddObject(UpdatableAndDeletable obj)
    {
        obj.room = this;
        updateList.Add(obj);
    }
    /// <summary>
    /// Prints instead of playing a sound, and drops pan.
    /// </summary>
    public void PlaySound(SoundID soundId, float pan, float vol, float pitch) => Console.WriteLine($"[Sound] {soundId} vol {vol:0.##} pitch {pitch:0.##}");
    public void PlaySound(SoundID soundId, BodyChunk chunk) => PlaySound(soundId, 0, 1, 1);
    public void PlaySound(SoundID soundId, BodyChunk chunk, bool loop, float vol, float pitch) => PlaySound(soundId, 0, vol, pitch);
    /// <summary>
    /// Does nothing here; in the game it shakes the camera.
    /// </summary>
    public void ScreenMovement(Vector2? pos, Vector2 bump, float shake) { }
}

public class UpdatableAndDeletable { public Room room; }
public class Spark : UpdatableAndDeletable { public Spark(Vector2 pos, Vector2 vel, Color color, object lizard, int standardLifeTime, int exceptionalLifeTime) { } }
public class ExplosionSpikes : UpdatableAndDeletable { public ExplosionSpikes(Room room, Vector2 pos, int spikes, float innerRad, float lifeTime, float width, float length, Color color) { } }
/// <summary>
/// Like Spark and ExplosionSpikes, this does nothing here; in the game an explosion also pushes,
/// hurts and stuns creatures within its radius.
/// </summary>
public class Explosion : UpdatableAndDeletable
{
    public Explosion(Room room, PhysicalObject sourceObject, Vector2 pos, int lifeTime, float rad, float force, float damage, float stun, float deafen, Creature killTagHolder, float killTagHolderDmgFactor, float minStun, float backgroundNoise) { }
}

public class BodyChunk
{
    public PhysicalObject owner;
    public Vector2 pos, vel;
    public float mass = 1f;
    public BodyChunk(PhysicalObject owner) => this.owner = owner;
}

public class PhysicalObject : UpdatableAndDeletable
{
    public BodyChunk[] bodyChunks;
    public List<Creature.Grasp> grabbedBy = new();
    public BodyChunk firstChunk => bodyChunks[0];
    public PhysicalObject(int chunks)
    {
        bodyChunks = new BodyChunk[chunks];
        for (int i = 0; i < chunks; i++) bodyChunks[i] = new BodyChunk(this);
    }
    /// <summary>
    /// Only empties the list and ignores evenNonExlusive; in the game each grabber also lets go of
    /// its grasp.
    /// </summary>
    public void AllGraspsLetGoOfThisObject(bool evenNonExlusive) => grabbedBy.Clear();
}

public static class SharedPhysics
{
    public struct CollisionResult
    {
        public PhysicalObject obj;
        public BodyChunk chunk;
        public CollisionResult(PhysicalObject obj, BodyChunk chunk) { this.obj = obj; this.chunk = chunk; }
    }
}

public class World
{
    public RainWorldGame game;
    public World(RainWorldGame game) => this.game = game;
}

public class AbstractCreature
{
    public CreatureTemplate creatureTemplate;
    public AbstractCreature(CreatureTemplate.Type type) => creatureTemplate = new CreatureTemplate(type);
}

public class CreatureTemplate
{
    public enum Type { Slugcat, GreenLizard, RedLizard, EggBug, Fly }
    public Type type;
    /// <summary>In the stand-in only flies die at once.</summary>
    public bool quickDeath;
    public CreatureTemplate(Type type) { this.type = type; quickDeath = type == Type.Fly; }
}

public class CreatureState { }
public class HealthState : CreatureState { public float health = 1f; }

public class Creature : PhysicalObject
{
    public enum DamageType { Blunt, Stab }
    public class Grasp
    {
        public Creature grabber;
        public Grasp(Creature grabber) => this.grabber = grabber;
    }

    public CreatureTemplate Template;
    public CreatureState State = new HealthState();
    public bool dead;
    public int stun;
    public BodyChunk mainBodyChunk => bodyChunks[0];

    /// <summary>As in the game, a creature has no room until it is placed in one with Room.AddObject.</summary>
    public Creature(AbstractCreature abstractCreature, World world) : base(2) => Template = abstractCreature.creatureTemplate;
    public void Die() => dead = true;
    public void Stun(int st) => stun = Math.Max(stun, st);
    /// <summary>Host side: this creature takes hold of obj.</summary>
    public void Grab(PhysicalObject obj) => obj.grabbedBy.Add(new Grasp(this));
    public void Violence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, object hitAppendage, DamageType type, float damage, float stunBonus)
    {
        // Damage comes straight off health, with none of the game's per-creature damage
        // resistance, and the stun is simply stunBonus.
        if (State is HealthState state && (state.health -= damage) <= 0f) Die();
        Stun((int)stunBonus);
    }
}

public class LizardBreedParams { public float biteDamageChance = 0.5f; }
public class FriendTracker { public Creature friend; }
public class LizardAI { public FriendTracker friendTracker = new(); }

public class Lizard : Creature
{
    public LizardBreedParams lizardParams = new();
    public LizardAI AI = new();
    public Lizard(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { }
    public void Bite(BodyChunk chunk) => On.Lizard.WrapBite((self, c) =>
    {
        if (c.owner is Creature bitten && UnityEngine.Random.value < self.lizardParams.biteDamageChance) bitten.Die();
    })(this, chunk);
}

public class EggBug : Creature { public EggBug(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { } }

public class SlugcatStats
{
    public enum Name { White, Red }
    public Name name;
    public float runspeedFac = 1f, loudnessFac = 1f;
    /// <summary>In the stand-in only the hunter (Red) mauls and eats meat.</summary>
    public static bool SlugcatCanMaul(Name slugcatNum) => On.SlugcatStats.WrapSlugcatCanMaul(n => n == Name.Red)(slugcatNum);
}

public class Player : Creature
{
    public enum AnimationIndex { None, Flip }
    public struct InputPackage { public Vector2 analogueDir; }

    public InputPackage[] input = new InputPackage[10];
    public AnimationIndex animation;
    /// <summary>The stand-in's player stands on the floor.</summary>
    public int canJump = 5;
    public float jumpBoost;
    public SlugcatStats slugcatStats = new();
    public int foodInStomach, quarterFoodPoints;
    public Grasp dangerGrasp => grabbedBy.Count > 0 ? grabbedBy[0] : null;

    public Player(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) =>
        On.Player.WrapCtor((self, a, w) => { })(this, abstractCreature, world);
    /// <summary>
    /// Only counts stun down by one; the game's Player.Update runs the slugcat's whole frame.
    /// </summary>
    public void Update(bool eu) => On.Player.WrapUpdate((self, e) => { if (self.stun > 0) self.stun--; })(this, eu);
    public void MovementUpdate(bool eu) => On.Player.WrapMovementUpdate((self, e) =>
        self.mainBodyChunk.vel.x += self.input[0].analogueDir.x * self.slugcatStats.runspeedFac)(this, eu);
    /// <summary>
    /// Gives a fixed boost of 6 whatever the pose or footing; the game's Jump chooses the boost
    /// from the situation.
    /// </summary>
    public void Jump() => On.Player.WrapJump(self => self.jumpBoost = 6f)(this);
    public bool CanEatMeat(Creature crit) => On.Player.WrapCanEatMeat((self, c) => c.dead && self.slugcatStats.name == SlugcatStats.Name.Red)(this, crit);
    public bool CanMaulCreature(Creature crit) => On.Player.WrapCanMaulCreature((self, c) => SlugcatStats.SlugcatCanMaul(self.slugcatStats.name) && !c.dead)(this, crit);
    public void AddQuarterFood()
    {
        if (++quarterFoodPoints < 4) return;
        quarterFoodPoints = 0;
        foodInStomach++;
    }
}

public class Weapon : PhysicalObject
{
    public enum Mode { Free, Thrown }
    public Mode mode;
    public Creature thrownBy;
    public int vibrate;
    public float rotationSpeed;
    public Weapon() : base(1) { }
    public void ChangeMode(Mode newMode) => mode = newMode;
    public void SetRandomSpin() => rotationSpeed = UnityEngine.Random.Range(-50f, 50f);
}

public class Spear : Weapon
{
    public float spearDamageBonus = 1f;
    public void Thrown(Creature thrownBy, Vector2 thrownPos, Vector2? firstFrameTraceFromPos, RWCustom.IntVector2 throwDir, float frc, bool eu) =>
        On.Spear.WrapThrown((self, by, pos, trace, dir, f, e) =>
        {
            self.thrownBy = by;
            self.ChangeMode(Mode.Thrown);
            self.firstChunk.pos = pos;
            self.firstChunk.vel = new Vector2(dir.x, dir.y) * 40f * f;
        })(this, thrownBy, thrownPos, firstFrameTraceFromPos, throwDir, frc, eu);
    /// <summary>The spear's damage bonus is its whole damage; it hits only creatures.</summary>
    public bool HitSomething(SharedPhysics.CollisionResult result, bool eu) => On.Spear.WrapHitSomething((self, r, e) =>
    {
        if (r.obj is not Creature hit) return false;
        hit.Violence(self.firstChunk, self.firstChunk.vel, r.chunk, null, Creature.DamageType.Stab, self.spearDamageBonus, 20f);
        self.ChangeMode(Mode.Free);
        return true;
    })(this, result, eu);
}
