/*
 * Hooks game methods so a player's level stats and unlocked abilities change play. Spear hits,
 * escapes from a grab and a held L key feed AddEXP. The Jump, Speed and Range stats scale jump
 * boost, run speed and spear damage. Named abilities gate mauling, meat eating, a charged dash, an
 * escape mash, bite resistance and spear deflection. The player constructor reloads saved progress
 * into the per-player state before any of these hooks read it.
 */
using BepInEx;
using RWEXP.MMO_shit;
using UnityEngine;


namespace RWEXP;

[BepInPlugin(MOD_ID, "RwEXP", "0.1.1")]
class Plugin : BaseUnityPlugin
{
    private const string MOD_ID = "modauthor.rainworld.exp";
    
    /// <summary>
    /// Only for a player with Tough Skin II or IV, bitten by a lizard that isn't its friend and has
    /// a non-zero bite chance, the lizard's bite damage chance is lowered just for the original
    /// call.
    /// </summary>
    private void Lizard_Bite(On.Lizard.orig_Bite orig, Lizard liz, BodyChunk chunk)
    {
            if(
                chunk.owner is Player player && 
                (player.GetStats().Abilites.ContainsKey("Tough Skin II") || 
                 player.GetStats().Abilites.ContainsKey("Tough Skin IV")) && 
                liz.AI?.friendTracker?.friend != player &&
                liz.lizardParams.biteDamageChance > 0)
            {
                float Dchance = liz.lizardParams.biteDamageChance; // backup value
                try{
                liz.lizardParams.biteDamageChance = 0.05f;
                // IV overrides the II value, so having both gives 0.0005.
                if (player.GetStats().Abilites.ContainsKey("Tough Skin IV")) liz.lizardParams.biteDamageChance = 0.0005f;
                orig(liz, chunk);
                }
                finally
                {
                    // The finally block puts the chance back even if the original bite throws.
                    // Otherwise the lizard would keep the lowered value.
                    liz.lizardParams.biteDamageChance = Dchance; // reset the value!
                }
                return;
            }
            orig(liz, chunk);
    }
    
    private bool Player_CanMaulCreature(On.Player.orig_CanMaulCreature orig, Player self, Creature crit)
    {
        // Without Sharp Teeth I, mauling is refused for every creature. With it, the game's own
        // rules decide.
        if (self.GetStats().Abilites.ContainsKey("Sharp Teeth I"))
        {
            return orig(self, crit);
        }

        return false;
    }

    private bool SlugcatStats_SlugcatCanMaul(On.SlugcatStats.orig_SlugcatCanMaul orig, SlugcatStats.Name slugcatNum)
    {
        // Claims maul permission for every slugcat type, so the per-player check in
        // Player_CanMaulCreature is the one that decides.
        return true;
    }

    private bool Player_CanEatMeat(On.Player.orig_CanEatMeat orig, Player self, Creature crit)
    {
        if (self.GetStats().Abilites.ContainsKey("Sharp Teeth II"))
        {
            // With Sharp Teeth II, any dead creature counts as edible meat, skipping the original
            // checks entirely.
            return crit.dead;
        }
        return orig(self, crit);
    }

    private void Player_Update(On.Player.orig_Update orig, Player self, bool eu)
    {
        orig(self, eu);
        // Grants 8 XP on every update frame while L is held.
        if (Input.GetKey(KeyCode.L)) self.GetStats().AddEXP(8, self);

        // Because | binds tighter than &&, this reads as (C not held, or charge above 75) and Dash
        // unlocked and C held on the previous frame. So a dash fires on the frame C is released,
        // or is forced once the charge passes 75.
        if (!Input.GetKey(KeyCode.C) | self.GetAbilitesStuff().dashStrengh > 75 && self.GetStats().Abilites.ContainsKey("Dash") && self.GetAbilitesStuff().dashKeyToggle)
        {
            // canDash comes back only when the player can jump again, and dsahFrames is a 25-frame
            // cooldown. Both must allow it, or the charge is left as it is.
            if (self.GetAbilitesStuff().canDash && self.GetAbilitesStuff().dsahFrames == 0)
            {
                if (self.GetAbilitesStuff().dashStrengh >= 75)
                {
                    // The first overcharge stuns for 150 frames and arms dashdanger. A second one
                    // kills the player with an explosion. dashdanger is cleared only when the
                    // player is constructed again from save data.
                    if (self.GetAbilitesStuff().dashdanger)
                    {
                        self.Die();
                        self.room.AddObject(new Explosion(self.room,self,self.mainBodyChunk.pos,35, 60f,5f, 0f, 45f, 5f, null,0,0,12));
                        
                    } else
                    {
                        self.Stun(150);
                        self.GetAbilitesStuff().dashdanger = true;
                    }
                } else if (self.GetAbilitesStuff().dashStrengh >= 45)
                {
                    // Mid-range charges stun briefly. For example, a charge of 60 gives 60 / 8.5 =
                    // 7.06, floored to 7 frames.
                    self.Stun(Mathf.FloorToInt(self.GetAbilitesStuff().dashStrengh / 8.5f));
                }
                
                foreach (var chunk in self.bodyChunks)
                {
                    // The charge is split across the body chunks along the stick direction. With 2
                    // chunks and charge 30, a full-right input sets each chunk's x velocity to 15.
                    chunk.vel.y = self.input[0].analogueDir.y * self.GetAbilitesStuff().dashStrengh / self.bodyChunks.Length;
                    chunk.vel.x = self.input[0].analogueDir.x * self.GetAbilitesStuff().dashStrengh / self.bodyChunks.Length;
                }

                self.room.AddObject(new ExplosionSpikes(self.room, self.mainBodyChunk.pos, Mathf.FloorToInt(self.GetAbilitesStuff().dashStrengh / 7.5f), 1.5f, 15f, self.GetAbilitesStuff().dashStrengh / 5,self.GetAbilitesStuff().dashStrengh, Color.white));
                if (self.GetAbilitesStuff().dashStrengh < 25) self.room.PlaySound(SoundID.Cyan_Lizard_Small_Jump, self.mainBodyChunk);
                else if (self.GetAbilitesStuff().dashStrengh < 32.5f) self.room.PlaySound(SoundID.Cyan_Lizard_Medium_Jump, self.mainBodyChunk);
                else self.room.PlaySound(SoundID.Cyan_Lizard_Powerful_Jump, self.mainBodyChunk);
                if (self.GetAbilitesStuff().dashStrengh > 12.5f) self.animation = Player.AnimationIndex.Flip;
                // Clearing the charge and starting the cooldown here stops the release frame from
                // also charging or dashing again.
                self.GetAbilitesStuff().dsahFrames = 25;
                self.GetAbilitesStuff().canDash = false;
                self.GetAbilitesStuff().dashStrengh = 0;
            }
        } else if (Input.GetKey(KeyCode.C) && self.GetStats().Abilites.ContainsKey("Dash"))
        {
            if (self.GetAbilitesStuff().canDash && self.GetAbilitesStuff().dsahFrames == 0)
            {
                // Charges 0.75 per frame, so about 100 frames of holding reach the 75 overcharge
                // level.
                self.GetAbilitesStuff().dashStrengh += 0.75f;
                // dashKeyToggle still holds the previous frame's C state, so the prepare sound
                // plays only on the first frame of the hold.
                if (!self.GetAbilitesStuff().dashKeyToggle) self.room.PlaySound(SoundID.Cyan_Lizard_Prepare_Powerful_Jump, self.mainBodyChunk);
            }
        }

        if (self.canJump > 0) {
            self.GetAbilitesStuff().canDash = true;
        }

        if (self.GetAbilitesStuff().dsahFrames > 0) self.GetAbilitesStuff().dsahFrames -= 1;
        // Recorded after the dash logic so that, on the next frame, the checks above and
        // Player_MovementUpdate see this frame's key state as "previous".
        self.GetAbilitesStuff().dashKeyToggle = Input.GetKey(KeyCode.C);
        
        if (self.GetStats().Abilites.ContainsKey("Esacpe Artist"))
        {
            
            // The mash only counts while a living player is held by a danger grasp. The decay at
            // the bottom runs either way.
            if (self.dangerGrasp != null && !self.dead)
            {
                // Left and right arrows must alternate. toggleKey records which one is expected
                // next, so holding one key adds nothing.
                if ((Input.GetKey(KeyCode.LeftArrow) && self.GetAbilitesStuff().toggleKey) | (Input.GetKey(KeyCode.RightArrow) && !self.GetAbilitesStuff().toggleKey))
                {
                    self.mainBodyChunk.vel += RWCustom.Custom.RNV() * self.GetAbilitesStuff().wiggleShake;
                    // Each valid press adds 4 to 7. For example, Speed 1.03 gives (int)4.12 = 4,
                    // and Speed 1.5 gives 6.
                    self.GetAbilitesStuff().wiggleShake += Mathf.Clamp((int)(4 *  self.GetStats().Stats["Speed"]), 4, 7);
                    self.GetAbilitesStuff().toggleKey = !self.GetAbilitesStuff().toggleKey;
                    // Volume and pitch rise with progress toward wiggleNeeded, mapped from 0.01–1
                    // and 0.61–5.25.
                    self.room.PlaySound(SoundID.Spear_Bounce_Off_Creauture_Shell, self.mainBodyChunk, false, Mathf.Lerp(0.01f, 1, (float)self.GetAbilitesStuff().wiggleShake / self.GetAbilitesStuff().wiggleNeeded), Mathf.Lerp(0.61f, 5.25f, (float)self.GetAbilitesStuff().wiggleShake / self.GetAbilitesStuff().wiggleNeeded));
                    if (self.GetAbilitesStuff().wiggleShake > 9)
                    {
                        self.room.AddObject(new Spark(self.mainBodyChunk.pos, RWCustom.Custom.RNV() * 8,  Color.white, null, 25, 45));
                    }

                }
                if (self.GetAbilitesStuff().wiggleShake >= self.GetAbilitesStuff().wiggleNeeded)
                {
                    // Each escape makes the next one harder. For example, 19 becomes (int)33.25 =
                    // 33, and the value persists on this player instance.
                    self.GetAbilitesStuff().wiggleNeeded = (int)(self.GetAbilitesStuff().wiggleNeeded * 1.75f);
                    self.room.PlaySound(SoundID.Spear_Bounce_Off_Creauture_Shell, self.mainBodyChunk, false, 1.25f, 0.9f);
                    for (int i = 0, sparks = UnityEngine.Random.Range(13, 29); i < sparks; i++)
                    {
                        self.room.AddObject(new Spark(self.mainBodyChunk.pos, RWCustom.Custom.RNV() * 8,  Color.cyan, null, 50, 95));
                    }
                    self.room.ScreenMovement(null, Vector2.zero, 0.2f);
                    
                    // The grabber is hit with a light blunt hit that carries a long stun before
                    // every grasp on the player is released. The escape then grants 6 XP.
                    self.dangerGrasp.grabber.Violence(null, null, null, null, Creature.DamageType.Blunt, 0.01f, 145f);
                    
                    self.AllGraspsLetGoOfThisObject(false);
                    self.GetStats().AddEXP(6, self);
                    
                }
                    
                
            }
            
            
            // Decays by one per frame, so pauses in mashing lose progress.
            if (self.GetAbilitesStuff().wiggleShake > 0) self.GetAbilitesStuff().wiggleShake -= 1;
        }
    }

    private void Player_ctor(On.Player.orig_ctor orig, Player self, AbstractCreature abstractCreature, World world)
    {
        orig(self, abstractCreature, world);
            // Only story sessions carry save data; otherwise the defaults stay.
            if (world?.game != null && world.game.IsStorySession)
            {
                // Copies the saved progress into the fresh per-player state. Stats are not saved,
                // so SetupStats rebuilds them from the loaded level.
                if (SaveDataHooks.SaveData.TryGetValue(world.game.GetStorySession?.saveState?.miscWorldSaveData, out var data))
                {
                    self.GetStats().EXP = data.EXP;
                    self.GetStats().Lvl = data.LEVEL;
                    self.GetStats().NeededEXP = data.MAXEXP;
                    self.GetStats().skillPoints = data.SKILLPOINTS;

                    

                    foreach (string key in data.ABILITES)
                    {
                        // Each saved ability name becomes an unlocked key with value true.
                        if (!self.GetStats().Abilites.ContainsKey(key)) self.GetStats().Abilites.Add(key, true);
                    }
                    // Clears any overcharge danger and charge carried by this instance so a
                    // reloaded player starts with no pending dash.
                    self.GetAbilitesStuff().dashdanger = false;
                    self.GetStats().SetupStats();
                    self.GetAbilitesStuff().dashStrengh = 0;
                    self.GetAbilitesStuff().dashKeyToggle = false;
                }
                
            }
            

    }

    bool Spear_HitSomething(On.Spear.orig_HitSomething orig, Spear self, SharedPhysics.CollisionResult result, bool eu)
    {
        // Only living creatures hit by a spear a player threw earn XP and Bloodthirst food, and
        // the XP is granted before the original hit logic runs.
        if (result.obj is Creature thingHit && self.thrownBy is Player owner && !thingHit.dead)
        {
            int XP = 2;
            
                if (owner.GetStats().Abilites.ContainsKey("Bloodthirst I"))
                {
                    // Each owned Bloodthirst tier adds another quarter pip, so all four tiers
                    // together give one full food pip per hit.
                    owner.AddQuarterFood();
                }
                if (owner.GetStats().Abilites.ContainsKey("Bloodthirst II"))
                {
                    owner.AddQuarterFood();
                }
                if (owner.GetStats().Abilites.ContainsKey("Bloodthirst III"))
                {
                    owner.AddQuarterFood();
                }
                if (owner.GetStats().Abilites.ContainsKey("Bloodthirst IV"))
                {
                    owner.AddQuarterFood();
                }

            // The base XP is 2, lizards give 6, red lizards 36 and egg bugs 11.
            if (thingHit is Lizard)
            {
                XP = 6;
                if (thingHit.Template.type == CreatureTemplate.Type.RedLizard)
                {
                    XP = 36;
                }
            } else if (thingHit is EggBug) {
                XP = 11;
            }

            if (thingHit.State is HealthState state)
            {
                // Estimates from the health left after the spear bonus whether a quick-death
                // creature is killed outright, and doubles the XP if so. For example, health 0.5
                // and bonus 1.03 leave −0.53, which doubles on a roll under 0.53, or failing that,
                // a roll under 0.33.
                float health = state.health - self.spearDamageBonus;
                if (thingHit.Template.quickDeath && ((UnityEngine.Random.value < -health || health < -1f) || (health < 0f && UnityEngine.Random.value < 0.33f)))
                {
                    XP *= 2;
                }
            }
            owner.GetStats().AddEXP(XP, owner);
        } else if (result.obj is Player playerHit) {
            if (playerHit.GetStats().Abilites.ContainsKey("Tough Skin III")) {
                // Tough Skin III deflects 90% of these hits, and half of the deflections also stun
                // for 45 frames.
                if ((UnityEngine.Random.value > 0.1f)) {
                    if ((UnityEngine.Random.value > 0.5f)) {
                        playerHit.Stun(45);
                    }
                    // The deflection pushes the hit chunk by the spear's momentum relative to its
                    // mass, then sends the spear back at half speed plus a random sideways part.
                    // Returning false skips the original hit, so no damage is dealt.
                    result.chunk.vel += self.firstChunk.vel * self.firstChunk.mass / result.chunk.mass;
                    self.room.PlaySound(SoundID.Spear_Bounce_Off_Creauture_Shell, self.firstChunk);
                    self.vibrate = 20;
                    self.ChangeMode(Weapon.Mode.Free);
                    self.firstChunk.vel = self.firstChunk.vel * -0.5f + RWCustom.Custom.DegToVec(UnityEngine.Random.value * 360f) * UnityEngine.Mathf.Lerp(0.1f, 0.4f, UnityEngine.Random.value) * self.firstChunk.vel.magnitude;
                    self.SetRandomSpin();
                    return false;
                }
            } else if (playerHit.GetStats().Abilites.ContainsKey("Tough Skin I") && (UnityEngine.Random.value > 0.3f)) {
                    playerHit.Stun(165);
                    result.chunk.vel += self.firstChunk.vel * self.firstChunk.mass / result.chunk.mass;
                    self.room.PlaySound(SoundID.Spear_Bounce_Off_Creauture_Shell, self.firstChunk);
                    self.vibrate = 20;
                    self.ChangeMode(Weapon.Mode.Free);
                    self.firstChunk.vel = self.firstChunk.vel * -0.5f + RWCustom.Custom.DegToVec(UnityEngine.Random.value * 360f) * UnityEngine.Mathf.Lerp(0.1f, 0.4f, UnityEngine.Random.value) * self.firstChunk.vel.magnitude;
                    self.SetRandomSpin();
                    return false;

            }
        }

        return orig(self, result, eu);

        
    }

    private void Player_Jump(On.Player.orig_Jump orig, Player self)
    {
        orig(self);
        // Scales the boost set by the original jump. For example, Jump 1.03 makes it 3% larger.
        self.jumpBoost *= self.GetStats().Stats["Jump"];
    }

    private void Player_MovementUpdate(On.Player.orig_MovementUpdate orig, Player self, bool eu)
    {
        // Set before the original movement runs so it takes effect on this frame. While C was held
        // last frame, the run speed drops to Speed / 22.5, almost a stop during the dash charge.
        if (self.GetAbilitesStuff().dashKeyToggle) self.slugcatStats.runspeedFac = self.GetStats().Stats["Speed"] / 22.5f; else self.slugcatStats.runspeedFac = self.GetStats().Stats["Speed"];
        if (self.GetStats().Abilites.TryGetValue("Slient Footsteps", out var value))
        {
           // Loaded abilities are always stored as true, so owning Silent Footsteps means loudness
           // 0.3.
           if (value) self.slugcatStats.loudnessFac = 0.3f; else self.slugcatStats.loudnessFac = 1;
        }
        orig(self, eu);
    }

    private void Spear_Thrown(On.Spear.orig_Thrown orig, Spear self, Creature thrownBy, Vector2 thrownPos, Vector2? firstFrameTraceFromPos, RWCustom.IntVector2 throwDir, float frc, bool eu)
    {
        if (thrownBy is Player player)
        {
            // Replaces any existing damage bonus on the spear with the Range stat before the
            // throw, and Spear_HitSomething later reads it.
            self.spearDamageBonus = player.GetStats().Stats["Range"];
        }

        orig(self, thrownBy, thrownPos, firstFrameTraceFromPos, throwDir, frc, eu);
    }


    public void OnEnable()
    {
        // The wrapper makes LoadResources run once, after the game's own mod init.
        On.RainWorld.OnModsInit += Extras.WrapInit(LoadResources);
        On.Spear.HitSomething += Spear_HitSomething;
        On.Spear.Thrown += Spear_Thrown;
        On.Player.MovementUpdate += Player_MovementUpdate;
        On.Player.Jump += Player_Jump;
        On.Player.ctor += Player_ctor;
        On.Player.Update += Player_Update;
        On.Player.CanEatMeat += Player_CanEatMeat;
        On.SlugcatStats.SlugcatCanMaul += SlugcatStats_SlugcatCanMaul;
        On.Player.CanMaulCreature += Player_CanMaulCreature;
        On.Lizard.Bite += Lizard_Bite;
        // The skill tree and save-data hooks are registered here too. Player_ctor and AddEXP rely
        // on the save data being attached to MiscWorldSaveData.
        SkillTreeHooks.Init();
        SaveDataHooks.Init();
    }

    private void LoadResources(RainWorld rainWorld)
    {
        Logger.LogInfo("Mod Loaded lol");
    }
}
