// The host's part: loads the mod as BepInEx does, then plays the game from typed commands (see README).
using System.Reflection;
using RWEXP;
using UnityEngine;

// Takes the first type in the RWEXP assembly that is marked with BepInPlugin; First throws if no
// type is marked.
var pluginType = Assembly.Load("RWEXP").GetTypes().First(t => t.GetCustomAttribute<BepInEx.BepInPlugin>() != null);
// Passing true allows a non-public constructor; OnEnable runs before OnModsInit, so any hooks it
// adds are in place when the game's init runs.
pluginType.GetMethod("OnEnable")!.Invoke(Activator.CreateInstance(pluginType, true), null);
new RainWorld().OnModsInit();

var room = new Room(new RainWorldGame());
// Fetched once: the load command swaps the misc data inside this same save state.
var saveState = room.game.GetStorySession.saveState;
var world = new World(room.game);
var player = NewPlayer();
const string usage = "usage: keys K... | frames N | jump | throw lizard|redlizard|eggbug|fly [dead] | speared | bite [friend] | grab | maul T | eat T | save | load TEXT | status";

// Spawned creatures are never added to the room; an unknown name gives null, which the when guards
// below turn into the usage text.
Creature Spawn(string name) => name switch
{
    "lizard" => new Lizard(new AbstractCreature(CreatureTemplate.Type.GreenLizard), null),
    "redlizard" => new Lizard(new AbstractCreature(CreatureTemplate.Type.RedLizard), null),
    "eggbug" => new EggBug(new AbstractCreature(CreatureTemplate.Type.EggBug), null),
    "fly" => new Creature(new AbstractCreature(CreatureTemplate.Type.Fly), null),
    _ => null
};

Player NewPlayer()
{
    var slugcat = new Player(new AbstractCreature(CreatureTemplate.Type.Slugcat), world);
    room.AddObject(slugcat);
    return slugcat;
}

// The spear is aimed along +x at force 1, and HitSomething is called on the target's first chunk
// straight away, with no flight in between.
void Throw(Creature by, PhysicalObject target)
{
    var spear = new Spear();
    room.AddObject(spear);
    spear.Thrown(by, by.mainBodyChunk.pos, null, new RWCustom.IntVector2(1, 0), 1f, false);
    Console.WriteLine(spear.HitSomething(new SharedPhysics.CollisionResult(target, target.firstChunk), false) ? "hit" : "bounced off");
}

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    // Tried for any second word, so frames 10 or load TEXT simply get null here.
    var target = words.Length > 1 ? Spawn(words[1]) : null;
    var stats = player.GetStats();
    switch (words[0])
    {
        // Enum.TryParse also accepts numbers, so keys 99 holds an undefined key; a bare keys
        // releases every key, because All is true on an empty list.
        case "keys" when words.Skip(1).All(k => Enum.TryParse<KeyCode>(k, out _)):
            Input.held.Clear();
            foreach (var key in words.Skip(1)) Input.held.Add(Enum.Parse<KeyCode>(key));
            break;
        case "frames" when words.Length > 1 && int.TryParse(words[1], out var frames):
            // Keys stay held across frames until the next keys line; RightArrow alone gives
            // direction (1, 0), and Left with Right gives 0.
            for (int i = 0; i < frames; i++)
            {
                int Held(KeyCode key) => Input.GetKey(key) ? 1 : 0;
                player.input[0].analogueDir = new Vector2(Held(KeyCode.RightArrow) - Held(KeyCode.LeftArrow), Held(KeyCode.UpArrow) - Held(KeyCode.DownArrow));
                player.Update(false);
                player.MovementUpdate(false);
            }
            break;
        case "jump":
            player.Jump();
            break;
        case "throw" when target != null:
            if (words.Length > 2 && words[2] == "dead") target.Die();
            Throw(player, target);
            break;
        case "speared":
            Throw(Spawn("lizard"), player);
            break;
        case "bite":
            var biter = (Lizard)Spawn("lizard");
            if (words.Length > 1 && words[1] == "friend") biter.AI.friendTracker.friend = player;
            // The stub's bite kills with chance biteDamageChance, so the printed result can differ
            // between runs.
            biter.Bite(player.mainBodyChunk);
            Console.WriteLine("dead: " + player.dead);
            break;
        case "grab":
            Spawn("lizard").Grab(player);
            break;
        case "maul" when target != null:
            Console.WriteLine("may maul: " + player.CanMaulCreature(target));
            break;
        case "eat" when target != null:
            // The body of CanEatMeat needs a dead creature.
            target.Die();
            Console.WriteLine("may eat: " + player.CanEatMeat(target));
            break;
        case "save":
            Console.WriteLine(saveState.SaveToString());
            break;
        case "load" when words.Length > 1:
            saveState.miscWorldSaveData = new MiscWorldSaveData(SlugcatStats.Name.White);
            // Skips the first load and the one character after it, then trims; a new player is
            // built because stats are read from the save data at that point, and the old player
            // stays in the room's update list.
            saveState.miscWorldSaveData.FromString(line.Substring(line.IndexOf("load") + 5).Trim());
            player = NewPlayer();
            break;
        case "status":
            Console.WriteLine($"level {stats.Lvl}, XP {stats.EXP}/{stats.NeededEXP}, skill points {stats.skillPoints}, abilities [{string.Join(", ", stats.Abilites.Keys)}]");
            Console.WriteLine($"stats {string.Join(", ", stats.Stats.Select(s => $"{s.Key} {s.Value:0.####}"))}; food {player.foodInStomach} + {player.quarterFoodPoints}/4, stun {player.stun}, dead {player.dead}");
            Console.WriteLine($"run speed {player.slugcatStats.runspeedFac:0.####}, loudness {player.slugcatStats.loudnessFac}, jump boost {player.jumpBoost:0.####}, velocity {player.mainBodyChunk.vel}");
            break;
        default:
            Console.WriteLine(usage);
            break;
    }
}
