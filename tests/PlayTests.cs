/*
 * Drives the mod through the stub game the way the example host does: spears are thrown and
 * resolved at once, sets of keys are held for a number of player updates, and console output is
 * captured. Each test then checks exact XP, level, save text, stat and ability values. Hooks,
 * input, random and Extras state are static and shared, so tests run one at a time, and each one
 * starts with no keys held, seed 1, and a fresh room and player.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using RWCustom;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RWEXP.Tests;

public class PlayTests
{
    // The hooks are static: the plugin is enabled once, as the host does.
    static PlayTests() => new Plugin().OnEnable();

    private readonly Room room = new(new RainWorldGame());
    private readonly Player player;
    private Player_Exp.Slugcat_EXP_Stat Stats => player.GetStats();

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own room and player; seed
    /// 1 makes random rolls such as bites repeat from run to run.
    /// </summary>
    public PlayTests()
    {
        Input.held.Clear();
        UnityEngine.Random.InitState(1);
        player = NewPlayer();
    }

    private Player NewPlayer()
    {
        var slugcat = new Player(new AbstractCreature(CreatureTemplate.Type.Slugcat), new World(room.game));
        room.AddObject(slugcat);
        return slugcat;
    }
    private Lizard NewLizard(CreatureTemplate.Type type = CreatureTemplate.Type.GreenLizard) => new(new AbstractCreature(type), null);
    private Creature NewFly(float health)
    {
        var fly = new Creature(new AbstractCreature(CreatureTemplate.Type.Fly), null);
        ((HealthState)fly.State).health = health;
        return fly;
    }

    private bool Hit(Creature thrower, PhysicalObject target)
    {
        var spear = new Spear();
        room.AddObject(spear);
        spear.Thrown(thrower, default, null, new IntVector2(1, 0), 1f, false);
        return spear.HitSomething(new SharedPhysics.CollisionResult(target, target.firstChunk), false);
    }

    /// <summary>
    /// Tests first raise NeededEXP to 1000, so a level-up cannot reset EXP between the two reads.
    /// </summary>
    private int XpFor(Creature target)
    {
        int before = Stats.EXP;
        Hit(player, target);
        return Stats.EXP - before;
    }

    /// <summary>
    /// Replaces the held keys rather than adding to them; Frames(1) with no keys releases
    /// everything, which K and J need before they count again. Only Update runs, not
    /// MovementUpdate.
    /// </summary>
    private void Frames(int count, params KeyCode[] keys)
    {
        Input.held.Clear();
        Input.held.UnionWith(keys);
        for (int i = 0; i < count; i++) player.Update(false);
    }

    /// <summary>
    /// Swaps standard output for a buffer and restores it in finally, so a throwing action leaves
    /// the console as it was and the exception still reaches the test.
    /// </summary>
    private static string Console(Action action)
    {
        var old = System.Console.Out;
        var log = new StringWriter();
        System.Console.SetOut(log);
        try { action(); } finally { System.Console.SetOut(old); }
        return log.ToString();
    }

    [Fact]
    public void ModLoadsOnceAfterTheGamesInitAndLogsALoaderThatThrows()
    {
        Assert.Single(Regex.Matches(Console(() => { new RainWorld().OnModsInit(); new RainWorld().OnModsInit(); }), "Mod Loaded lol"));

        // Resets the private guard by reflection so that WrapInit runs its loader again; the
        // message can appear in the output only if the hook logs the exception, since an exception
        // that escaped would fail the test.
        typeof(Extras).GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
        var hook = Extras.WrapInit(_ => throw new InvalidOperationException("loader failed"));
        Assert.Contains("loader failed", Console(() => hook(_ => { }, new RainWorld())));
    }

    [Fact]
    public void SpearHitsGiveXpByTarget()
    {
        Stats.NeededEXP = 1000;
        var dead = NewLizard();
        dead.Die();
        // A fly at health 5 survives the spear's 1 damage; a dead target gives nothing.
        Assert.Equal(2, XpFor(NewFly(5f)));
        Assert.Equal(6, XpFor(NewLizard()));
        Assert.Equal(36, XpFor(NewLizard(CreatureTemplate.Type.RedLizard)));
        Assert.Equal(11, XpFor(new EggBug(new AbstractCreature(CreatureTemplate.Type.EggBug), null)));
        Assert.Equal(0, XpFor(dead));
    }

    [Fact]
    public void LikelyLethalHitDoublesXpOnlyOnQuickDeathCreatures()
    {
        Stats.NeededEXP = 1000;
        // At health 0 the hit is lethal: the fly, which dies quickly, gives 4, double its usual 2,
        // while the lizard, which does not die quickly, still gives 6.
        Assert.Equal(4, XpFor(NewFly(0f)));
        var lizard = NewLizard();
        ((HealthState)lizard.State).health = 0f;
        Assert.Equal(6, XpFor(lizard));
    }

    [Fact]
    public void AddExpLevelsUpOnceCarryingTheLeftoverIntoTheSave()
    {
        // Worked case: NeededEXP starts at 7, so 100 XP leaves 93 at level 2, with NeededEXP 8 and
        // 7 skill points; only one level is gained, even though 93 passes 8.
        Stats.AddEXP(100, player);

        Assert.Equal((2, 93, 8, 7), (Stats.Lvl, Stats.EXP, Stats.NeededEXP, Stats.skillPoints));
        Assert.Equal(1.02, Stats.Stats["Range"], 4);
        Assert.Contains("Now level 2", room.game.cameras[0].hud.textPrompt.messages);
        Assert.Contains(room.updateList, o => o is Spark);
        SaveDataHooks.SaveData.TryGetValue(room.game.GetStorySession.saveState.miscWorldSaveData, out var data);
        Assert.Equal((93, 8, 2, 7), (data.EXP, data.MAXEXP, data.LEVEL, data.SKILLPOINTS));

        // Neither a player outside any room nor stats with no owner stop the level-up: 7 XP
        // exactly reaches level 2.
        var unplaced = new Player(new AbstractCreature(CreatureTemplate.Type.Slugcat), null);
        var ownerless = new Player_Exp.Slugcat_EXP_Stat();
        unplaced.GetStats().AddEXP(7, unplaced);
        ownerless.AddEXP(7);
        Assert.Equal((2, 2), (unplaced.GetStats().Lvl, ownerless.Lvl));
    }

    [Fact]
    public void HoldingLGivesEightXpAFrame()
    {
        Stats.NeededEXP = 1000;
        Frames(2, KeyCode.L);
        Assert.Equal(16, Stats.EXP);
    }

    [Fact]
    public void SaveTextLoadsBackIntoANewPlayer()
    {
        Stats.Abilites["Dash"] = true;
        Stats.AddEXP(9, player);
        var saveState = room.game.GetStorySession.saveState;
        string text = saveState.SaveToString();
        // The entry's fields, in order, are EXP 2 (9 less 7), NeededEXP 8, level 2 and skill
        // points 7, then the owned abilities, all separated by dots.
        Assert.Equal("RWEXPSaveData_2.8.2.7.Dash", text);

        saveState.miscWorldSaveData = new MiscWorldSaveData(SlugcatStats.Name.White);
        saveState.miscWorldSaveData.FromString(text);
        var loaded = NewPlayer().GetStats();

        Assert.Equal((2, 2, 8, 7), (loaded.EXP, loaded.Lvl, loaded.NeededEXP, loaded.skillPoints));
        Assert.True(loaded.Abilites["Dash"]);
        Assert.Equal(1.02, loaded.Stats["Range"], 4);
    }

    [Fact]
    public void SaveParseReadsAndRewritesTheLastEntry()
    {
        var misc = new MiscWorldSaveData(SlugcatStats.Name.White);
        // The last entry wins: its skill points text x reads as 0, and the repeated Dash becomes
        // one. Writing back changes only that entry and keeps the others in place.
        misc.FromString("RWEXPSaveData_1.7.1.0|other|RWEXPSaveData_3.9.2.x.Dash.Dash");
        SaveDataHooks.SaveData.TryGetValue(misc, out var data);

        Assert.Equal((3, 9, 2, 0), (data.EXP, data.MAXEXP, data.LEVEL, data.SKILLPOINTS));
        Assert.Equal(new[] { "Dash" }, data.ABILITES);
        Assert.Equal("RWEXPSaveData_1.7.1.0|other|RWEXPSaveData_3.9.2.0.Dash", misc.ToString());
    }

    [Fact]
    public void StatsSetJumpRunSpeedAndSpearDamage()
    {
        player.Jump();
        Assert.Equal(6f * Stats.Stats["Jump"], player.jumpBoost);
        player.MovementUpdate(false);
        Assert.Equal(Stats.Stats["Speed"], player.slugcatStats.runspeedFac);
        // Holding C, even without Dash owned, divides the run speed by 22.5 on the next
        // MovementUpdate.
        Frames(1, KeyCode.C);
        player.MovementUpdate(false);
        Assert.Equal(Stats.Stats["Speed"] / 22.5f, player.slugcatStats.runspeedFac);

        var spear = new Spear();
        spear.Thrown(player, default, null, new IntVector2(1, 0), 1f, false);
        Assert.Equal(Stats.Stats["Range"], spear.spearDamageBonus);
    }

    [Fact]
    public void SkillTreeLearnsTheShownAbilityForSevenPoints()
    {
        Stats.skillPoints = 7;
        // Each press is followed by a release frame, since only a new press counts; after five
        // presses the fifth offered ability, Sharp Teeth I, is shown.
        for (int i = 0; i < 5; i++) { Frames(1, KeyCode.K); Frames(1); }
        Frames(1, KeyCode.J);
        Frames(1);
        Frames(1, KeyCode.J);

        Assert.Equal(0, Stats.skillPoints);
        Assert.Equal(new[] { "Sharp Teeth I" }, Stats.Abilites.Keys);
        Assert.Contains("Sharp Teeth II", Stats.abili);
        Assert.True(player.CanMaulCreature(NewLizard()));
        Assert.StartsWith("Not enough skill points", room.game.cameras[0].hud.textPrompt.messages.Last());
    }

    [Fact]
    public void DashLaunchesOnReleaseAndASecondFullChargeKills()
    {
        Stats.Abilites["Dash"] = true;
        player.input[0].analogueDir = new Vector2(1, 0);
        // Sixty charged frames and then a release launch the player at 22.5 along analogueDir,
        // which Frames leaves as it was set; a second full charge kills the player and leaves an
        // Explosion in the room.
        Frames(60, KeyCode.C);
        Frames(1);
        Assert.Equal(22.5f, player.mainBodyChunk.vel.x);
        Assert.Equal(5, player.stun);
        Assert.Equal(24, player.GetAbilitesStuff().dsahFrames);

        Frames(300, KeyCode.C);
        Assert.True(player.dead);
        Assert.Contains(room.updateList, o => o is Explosion);
    }

    [Fact]
    public void EscapeArtistShakesFreeOfAGrab()
    {
        Stats.Abilites["Esacpe Artist"] = true;
        var lizard = NewLizard();
        lizard.Grab(player);
        // Six alternating frames of right and left break the grab: the lizard is stunned for 145,
        // 6 XP is earned and wiggleNeeded becomes 33.
        for (int i = 0; i < 3; i++) { Frames(1, KeyCode.RightArrow); Frames(1, KeyCode.LeftArrow); }

        Assert.Null(player.dangerGrasp);
        Assert.Equal(145, lizard.stun);
        Assert.Equal(6, Stats.EXP);
        Assert.Equal(33, player.GetAbilitesStuff().wiggleNeeded);
    }

    [Fact]
    public void SilentFootstepsQuietsThePlayer()
    {
        Stats.Abilites["Slient Footsteps"] = true;
        player.MovementUpdate(false);
        Assert.Equal(0.3f, player.slugcatStats.loudnessFac);
    }

    [Fact]
    public void BloodthirstTiersFeedAQuarterPipEach()
    {
        // Four tiers give four quarter pips, which AddQuarterFood rolls into one full food point.
        foreach (var tier in new[] { "I", "II", "III", "IV" }) Stats.Abilites["Bloodthirst " + tier] = true;
        Hit(player, NewLizard());
        Assert.Equal(1, player.foodInStomach);
    }

    [Fact]
    public void ToughSkinBouncesSpearsAndBluntsBites()
    {
        Stats.Abilites["Tough Skin I"] = true;
        // With seed 0 the lizard's spear bounces off; with seed 1 the bite leaves the player alive
        // and biteDamageChance is 0.5 again afterwards, but the same bite kills once the lizard's
        // friend is the player.
        UnityEngine.Random.InitState(0);
        Assert.False(Hit(NewLizard(), player));
        Assert.Equal(165, player.stun);

        Stats.Abilites["Tough Skin II"] = true;
        UnityEngine.Random.InitState(1);
        var lizard = NewLizard();
        lizard.Bite(player.mainBodyChunk);
        Assert.False(player.dead);
        Assert.Equal(0.5f, lizard.lizardParams.biteDamageChance);
        lizard.AI.friendTracker.friend = player;
        lizard.Bite(player.mainBodyChunk);
        Assert.True(player.dead);
    }

    [Fact]
    public void ToughSkinThreeTakesPriorityOverOne()
    {
        Stats.Abilites["Tough Skin I"] = true;
        Stats.Abilites["Tough Skin III"] = true;
        Assert.False(Hit(NewLizard(), player));
        Assert.Equal(0, player.stun);
    }

    [Fact]
    public void SharpTeethAllowMaulingAndEatingAnyDeadCreature()
    {
        var lizard = NewLizard();
        Assert.False(player.CanMaulCreature(lizard));
        Stats.Abilites["Sharp Teeth I"] = true;
        Assert.True(player.CanMaulCreature(lizard));

        lizard.Die();
        Assert.False(player.CanEatMeat(lizard));
        Stats.Abilites["Sharp Teeth II"] = true;
        Assert.True(player.CanEatMeat(lizard));
    }
}
