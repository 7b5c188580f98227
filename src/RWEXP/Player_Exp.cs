/*
 * Keeps per-player experience, level, skill points, stat multipliers and dash or escape state in
 * weak tables keyed by the Player, so each instance gets its state lazily and drops it with the
 * player. AddEXP is the only path that levels up. It grows each stat, shows effects in the room,
 * and copies the progress into the save data that SaveDataHooks attaches to the story session's
 * misc world data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RWEXP;

public static class Player_Exp
{
    private static readonly ConditionalWeakTable<Player, Slugcat_EXP_Stat> CWT_STATS = new ();
    private static readonly ConditionalWeakTable<Player, Slugccat_EXP_Abilites> CWT_ABILITES = new ();

    public class Slugcat_EXP_Stat
    {
        /// <summary>
        /// A fresh instance always starts at level 1 with these values. The player constructor
        /// overwrites them from save data, which is why SetupStats must run after Lvl is loaded.
        /// </summary>
        public int EXP = 0;
        public int NeededEXP = 7;
        public int Lvl = 1;
        public int skillPoints = 0;

        /// <summary>
        /// Ability checks elsewhere read the keys of this dictionary. The abili list below is
        /// separate and is not consulted by those checks.
        /// </summary>
        public Dictionary<string, bool> Abilites = new Dictionary<string, bool>();
        public Dictionary<string, float> Stats = new Dictionary<string, float>{ { "Range", 1 }, { "Magic", 1 }, { "Speed", 1 }, { "Jump", 1 } };
        Dictionary<string, float> Stat_Additions = new Dictionary<string, float> { { "Range", 0.01f }, { "Magic", 0.0075f }, { "Speed", 0.006f }, { "Jump", 0.003f } };
        
        public List<string> abili = new List<string>{"Esacpe Artist", "Slient Footsteps", "Bloodthirst I", "Tough Skin I", "Sharp Teeth I", "Dash"};

        public void AddAbility(string Name)
        {
            // A name is skipped if it is already listed or already unlocked, so duplicates never
            // enter abili.
            if (abili.Contains(Name)) return;
            if (Abilites.ContainsKey(Name)) return;
            abili.Add(Name);
        }

        public void SetupStats()
        {
            foreach (string key in Stats.Keys.ToList())
            {
                    // Rebuilds the level bonus from the base value of 1. For example, Lvl 3 gives
                    // Range 1 + 0.01 × 3 = 1.03. Calling it twice on one instance adds the bonus
                    // twice.
                    Stats[key] += Stat_Additions[key] * Lvl;
            }
        }

        public void AddEXP(int xp = 1, Player owner = null)
        {
            EXP += xp;
            UnityEngine.Debug.Log("XP : " + EXP);
            // At most one level is gained per call, even when xp covers several thresholds. For
            // example, EXP 6 + 8 = 14 against 7 leaves EXP at 7 for the next call.
            if (EXP >= NeededEXP)
            {
                if (EXP - NeededEXP < 0)
                {
                    EXP = 0;
                } else { EXP -= NeededEXP; }
                skillPoints += 7;
                // The threshold grows by 7.5%, but never by less than 1, and the cast truncates.
                // From 7, the growth is 0.525, clamped to 1, giving 8. From 20, 1.5 truncates to
                // 1, giving 21.
                NeededEXP +=  (int)UnityEngine.Mathf.Clamp(NeededEXP * 0.075f, 1f, 1e11f);
                foreach (string key in Stats.Keys.ToList())
                {
                    Stats[key] += Stat_Additions[key];
                }
                
                Lvl++;
                owner?.room?.game?.cameras[0].hud.textPrompt.AddMessage("Now level " + Lvl, 0, 50, false, false);
                owner?.room?.game?.GetStorySession?.saveState?.SaveToString();
                UnityEngine.Debug.Log("LEVEL UP");
                UnityEngine.Debug.Log("CURRENT LEVEL : " + Lvl);
                foreach (string key in Stats.Keys.ToList())
                {
                    UnityEngine.Debug.Log(key + " : " + Stats[key]);
                }

                if (owner?.room != null)
                {
                    owner.room.PlaySound(SoundID.SS_AI_Give_The_Mark_Boom, 0, 0.8f, UnityEngine.Random.Range(3.85f, 4.15f));
                    for (int i = 0, sparks = UnityEngine.Random.Range(5, 9); i < sparks; i++)
                    {
                        owner.room.AddObject(new Spark(owner.mainBodyChunk.pos, RWCustom.Custom.RNV() * 8,  UnityEngine.Color.white, null, 50, 95));
                    }

                }
            }

            // This copy runs on every call, not only on level-up. Unlocked ability keys are
            // appended only if missing, so nothing is ever removed from the saved list.
            var saveData = owner?.room?.game?.GetStorySession?.saveState?.miscWorldSaveData;
            if (saveData != null && SaveDataHooks.SaveData.TryGetValue(saveData, out var data))
            {
                UnityEngine.Debug.Log("Stats Saved!");
                data.EXP = EXP;
                data.MAXEXP = NeededEXP;
                data.LEVEL = Lvl;
                data.SKILLPOINTS = skillPoints;
                if (Abilites.Count > 0)
                {
                    foreach (string key in Abilites.Keys.ToList())
                    {
                        if (data.ABILITES.Contains(key)) { continue;}
                        else { data.ABILITES.Add(key); } 
                    }
                }
                
                UnityEngine.Debug.Log(data.ABILITES.Count);
            }
        }
    }
    public class Slugccat_EXP_Abilites
    {
        /// <summary>
        /// Wiggle and toggle fields drive the escape-artist mash, and the dash fields hold the
        /// charge, the cooldown and the overcharge state for Player_Update.
        /// </summary>
        public int wiggleShake = 0;
        public int wiggleNeeded = 19;
        public bool toggleKey = false;
        public bool canDash = true;
        public int dsahFrames = 0;
        public bool dashKeyToggle = false;
        public float dashStrengh = 30;
        public bool dashdanger = false;
    }
    /// <summary>
    /// Both accessors create the state on the first call for a player, so callers never receive
    /// null.
    /// </summary>
    public static Slugcat_EXP_Stat GetStats(this Player player) => CWT_STATS.GetValue(player, _ => new Slugcat_EXP_Stat());
    public static Slugccat_EXP_Abilites GetAbilitesStuff(this Player player) => CWT_ABILITES.GetValue(player, _ => new Slugccat_EXP_Abilites());
}
