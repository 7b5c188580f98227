/*
 * Hooks Player.Update so that, after the game's own update, it acts only on the frame K or J goes
 * down; the previous key state and the shown ability are kept per player in a weak table. Before
 * either key acts, every owned tier unlocks its next tier, and the offer list is made of the
 * abilities on offer but not yet owned. J spends the points, marks the ability owned and offers
 * its next tier at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RWEXP.MMO_shit;

/// <summary>
/// K steps through the abilities on offer, J learns the one shown for 7 skill points.
/// </summary>
public static class SkillTreeHooks
{
    private const int Cost = 7;
    private static readonly Dictionary<string, string> NextTier = new()
    {
        { "Bloodthirst I", "Bloodthirst II" }, { "Bloodthirst II", "Bloodthirst III" }, { "Bloodthirst III", "Bloodthirst IV" },
        { "Tough Skin I", "Tough Skin II" }, { "Tough Skin II", "Tough Skin III" }, { "Tough Skin III", "Tough Skin IV" },
        { "Sharp Teeth I", "Sharp Teeth II" }
    };
    private static readonly ConditionalWeakTable<Player, SkillTree> CWT_TREE = new();

    private class SkillTree
    {
        public string shown;
        public bool kKeyToggle;
        public bool jKeyToggle;
    }

    public static void Init()
    {
        On.Player.Update += Player_Update;
    }

    private static void Player_Update(On.Player.orig_Update orig, Player self, bool eu)
    {
        orig(self, eu);
        var tree = CWT_TREE.GetValue(self, _ => new SkillTree());
        bool k = Input.GetKey(KeyCode.K) && !tree.kKeyToggle, j = Input.GetKey(KeyCode.J) && !tree.jKeyToggle;
        // Saved now so the next frame sees only a new press.
        tree.kKeyToggle = Input.GetKey(KeyCode.K);
        tree.jKeyToggle = Input.GetKey(KeyCode.J);
        if (!k && !j) return;

        var stats = self.GetStats();
        OfferNextTiers(stats);
        // Owned means present as a key in Abilites, whatever its value.
        var offered = stats.abili.Where(name => !stats.Abilites.ContainsKey(name)).ToList();
        if (offered.Count == 0) return;
        if (k)
        {
            // With three on offer and none shown, IndexOf gives -1, so the first is shown, then
            // the second, the third and the first again; K wins if both keys go down on the same
            // frame.
            tree.shown = offered[(offered.IndexOf(tree.shown) + 1) % offered.Count];
            ShowMessage(self, tree.shown + " : " + Cost + " skill points, you have " + stats.skillPoints);
            return;
        }

        string name = offered.Contains(tree.shown) ? tree.shown : offered[0];
        if (stats.skillPoints < Cost)
        {
            ShowMessage(self, "Not enough skill points for " + name + " : " + stats.skillPoints + " of " + Cost);
            return;
        }
        stats.skillPoints -= Cost;
        stats.Abilites[name] = true;
        OfferNextTiers(stats);
        ShowMessage(self, "Learned " + name);
        // Adds no XP; it is called for AddEXP's other work, which includes writing the save data.
        stats.AddEXP(0, self);
    }

    /// <summary>
    /// Offers the next tier of every tier owned, also for a loaded player whose abili holds only the first six.
    /// </summary>
    private static void OfferNextTiers(Player_Exp.Slugcat_EXP_Stat stats)
    {
        foreach (string name in stats.Abilites.Keys.ToList())
        {
            if (NextTier.TryGetValue(name, out var next)) stats.AddAbility(next);
        }
    }

    private static void ShowMessage(Player self, string text)
    {
        // Needs the player to be placed in a room.
        self.room.game.cameras[0].hud.textPrompt.AddMessage(text, 0, 50, false, false);
    }
}
