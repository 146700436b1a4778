/*
 * Simulates a three-chunk insectoid whose third chunk is a shield bubble that grows in water,
 * absorbs hits, feeds air to creatures inside it and pops. Update runs bleedout, reactions to
 * being held, a general tick that calls Act, gravity cancelling while footed, carrying and then
 * the shield update, in that order. Act runs grab scans, the jump and spit state machines,
 * movement and the AI update. Most timing is kept in int counters on this object that tick toward
 * zero, while health, shield size and base bubble colour sit in the abstract creature's
 * WeaverState. Every tunable number is read from the BWBreedParams on that state.
 */
using BubbleWeavers.Fisobs;
using BubbleWeavers.Objects;
using BubbleWeavers.Trackers;
using MoreSlugcats;
using RWCustom;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BubbleWeavers.Creatures;

public partial class Weaver : InsectoidCreature, Weapon.INotifyOfFlyingWeapons
{
    /// <summary>
    /// Read by most behaviour code. Update returns before any physics while it is null, and
    /// MoveBackwards, CanBeGrabbed and Collide treat a null controller as having no AI.
    /// </summary>
    public WeaverAI AI;

    /// <summary>
    /// Null until InitiateGraphicsModule runs, or when the module is another type, so every use in
    /// this class is null-checked first.
    /// </summary>
    public WeaverGraphics BWGraphics => graphicsModule as WeaverGraphics;

    /// <summary>
    /// Health, shield size, breed parameters and base bubble colour are all read through this cast,
    /// so the abstract creature must carry a WeaverState.
    /// </summary>
    public WeaverState BWState => abstractCreature.state as WeaverState;

    public SocialMemory SocialMemory => BWState.socialMemory;

    public virtual bool StandardWeaver => Template.type == BWEnums.CreatureType.BubbleWeaver;

    /// <summary>
    /// True only for instances of the SapphiricWeaver subclass. SpitBubble copies it into each spat
    /// bubble's state.
    /// </summary>
    public virtual bool SapphiricWeaver => this is SapphiricWeaver;

    /// <summary>
    /// Chooses the cold colour set, the pale cyan bubble and shortcut tints, and the cold-themed
    /// pop sound.
    /// </summary>
    public bool Winterized => BWState.Winterized;

    /// <summary>
    /// Chooses the gold or alternate colour set, the burning pop effects and the extra drips off
    /// the shield.
    /// </summary>
    public bool Voided => BWState.Voided;

    public BWBreedParams Params => BWState.Params;

    /// <summary>
    /// Chunk 0 is the head, 1 the back and 2 the bubble, in the order the constructor builds them.
    /// </summary>
    public BodyChunk Head => bodyChunks[0];

    public BodyChunk Back => bodyChunks[1];
    /// <summary>
    /// Front and back swap while MoveBackwards holds, so movement, jump and turn code push
    /// whichever chunk leads. Head and Back themselves never swap.
    /// </summary>
    public virtual BodyChunk FrontChunk => MoveBackwards ? Back : Head;

    public virtual BodyChunk BackChunk => MoveBackwards ? Head : Back;

    /// <summary>
    /// Index 2, and also the main body chunk, so other code that aims at this creature's main chunk
    /// aims at the bubble.
    /// </summary>
    public BodyChunk Bubble => bodyChunks[2];

    /// <summary>
    /// Unit vector from the back chunk to the head. It is used for facing, spit direction, dodges
    /// and the facestab test in Violence.
    /// </summary>
    public Vector2 BodyDir => Custom.DirVec(Back.pos, Head.pos);

    /// <summary>
    /// Slot 0 is the only grasp this class grabs with, holds or releases. The null-conditional
    /// keeps it null when grasps is null.
    /// </summary>
    public Grasp Grip => grasps?[0];

    /// <summary>
    /// Footing is true while this is positive. It climbs by one per tick up to 40 and is zeroed by
    /// jumps and unconsciousness. Run sets it to -15 on drop connections, which forces 15 ticks
    /// without footing while it counts back up to zero.
    /// </summary>
    public int footingCounter;

    /// <summary>
    /// The head position pushed one head radius further along BodyDir. It is also the point tested
    /// by other weavers' bubbles and the origin for spits and sparks.
    /// </summary>
    public override Vector2 VisionPoint => Head.pos + (BodyDir * Head.rad);

    /// <summary>
    /// Blends from 1.25 with no shield toward 1 - 0.5×Submersion at full shield. For example, a
    /// full shield fully under water gives 0.5, and a half shield in air gives 1.125.
    /// </summary>
    public override float VisibilityBonus => Mathf.Lerp(1.25f, 1f - (0.5f * Submersion), Shield_FinalSize);

    /// <summary>
    /// Falls back to 3 when there is no graphics module or no footing array. Since
    /// CanTraverseOverTile needs 4 or more, legs alone never grant traversal without graphics.
    /// </summary>
    public int LegsWithFooting => BWGraphics?.legFooting == null ? 3 : BWGraphics.legFooting.Where(c => c).Count();

    /// <summary>
    /// Counts down from 40, set by Run for reach and diagonal connections. While positive, Act
    /// steers straight at specialMoveDestination instead of running MovementUpdate.
    /// </summary>
    public int specialMoveCounter;
    public IntVector2 specialMoveDestination;

    /// <summary>
    /// Run stores the last two connections. A change of axis between the current and the last
    /// connection counts as a turn and damps velocity.
    /// </summary>
    public MovementConnection lastFollowedConnection, secondlastFollowedConnection;
    /// <summary>
    /// Cleared at the start of every general tick and set only by Run when the path doubles back.
    /// While true, Act switches the head-back link to Normal and travelDir decays faster.
    /// </summary>
    public bool sitting;

    /// <summary>
    /// runSpeed scales move speed between 0.5 and 1 and is zeroed by SpitBubble. runCycle grows by
    /// 1/16 on each conscious tick in which the head moved 2 or more units, and is reset when dead.
    /// </summary>
    public float runSpeed, runCycle;
    public int speedBoost;
    /// <summary>
    /// A smoothed heading that Run and special moves pull 40% toward the goal. Each tick it shrinks
    /// by 0.9995, or halves while sitting.
    /// </summary>
    public Vector2 travelDir;

    #region BWJump Params

    /// <summary>
    /// Zero when idle. InitiateJump adds one Jump_ChargeRate step, JumpWindup launches once the
    /// value reaches 1, and Jump zeroes it. While it is non-zero, CanSpit and WantsToAttack are
    /// false.
    /// </summary>
    public float jump_charge;
    /// <summary>
    /// Target of the current or coming jump. While it is non-default, Jumpdate steers toward it and
    /// animates the legs.
    /// </summary>
    public Vector2 jump_aimPos;

    /// <summary>
    /// Ticks since launch. Jumpdate clears it when not jumping. Collide can push it forward to
    /// Jump_MaxDuration - 15 so that a blocked bite cuts the jump short.
    /// </summary>
    public int jump_time;

    /// <summary>
    /// -1 means inactive. A mid-air hit sets it to 10, or 20 after a successful grab. It then
    /// counts down each jumping tick, and the jump ends on the tick it reaches exactly 0.
    /// </summary>
    public int jump_impactBuffer = -1;
    /// <summary>
    /// Ticks down only while not jumping. While positive, CanAttack, and with it CanJump, CanSpit
    /// and WantsToAttack, are all false.
    /// </summary>
    public int jump_cooldown;

    /// <summary>
    /// A jump counts as an attack only when it is not a dodge, traversal or predictive jump. Only
    /// attacking jumps re-aim at the current prey.
    /// </summary>
    public bool Jump_Attacking => !jump_dodging && !jump_forTraversal && !jump_predictive;
    public bool jump_ing, jump_dodging, jump_forTraversal, jump_predictive;

    /// <summary>
    /// The volley size requested by InitiateSpit. Values of 1 or more mean a volley is in progress,
    /// which blocks bites and attack decisions and changes the mandible charge rate.
    /// </summary>
    public int bubbles_toSpit;
    /// <summary>
    /// Bubbles already spat in this volley. It selects which shots bounce and ends the volley once
    /// it reaches bubbles_toSpit.
    /// </summary>
    public int bubble_counter;
    public float bubble_charge;
    public int bubble_cooldown;
    /// <summary>
    /// The chunk the volley aims at. If its owner leaves the room, BubbleSpitUpdate aborts the
    /// volley.
    /// </summary>
    public BodyChunk bubbles_targetChunk;

    #endregion

    #region BWGrabbed Params

    public float grabCounter;

    /// <summary>
    /// Idle look target and timer. The timer counts down while idling. At 0 a look point is picked,
    /// and below 0 the body is tugged toward it.
    /// </summary>
    public Vector2 idleLookPos;
    public int idleLookCounter;

    /// <summary>
    /// Bites already delivered while held this time. It resets once nothing holds the creature and
    /// caps the struggling in GrabbedUpdate.
    /// </summary>
    public int grabbedBitesCount;

    #endregion

    /// <summary>
    /// Starts at 1 for living creatures and 0 otherwise. While it is positive and the creature is
    /// unconscious, touching chunks are kicked. It only decays once dead, by 1/160 per tick on
    /// average.
    /// </summary>
    public float deathConvulsions;
    /// <summary>
    /// Handle to the rustle started by InitiateJump or InitiateSpit. The general tick fades it out
    /// once charging stops.
    /// </summary>
    public ChunkSoundEmitter warningSound;
    /// <summary>
    /// Each bump-dodge in Collide lowers it by 0.2. It recovers by 1/120 per tick and sets the
    /// dodge sound volume between 0.1 and 0.5.
    /// </summary>
    float bounceSoundVol = 1f;

    #region BWBubble Params

    /// <summary>
    /// Whether the shield was active at the start of this tick's shield update. SpearStick and the
    /// freeing of stuck spears go by this earlier value.
    /// </summary>
    public bool shield_lastActive;

    /// <summary>
    /// Pop pressure between 0 and 1. BubbleViolence adds to it, the shield pops when it reaches 1,
    /// and it decays by 1/120 per tick while the shield is up.
    /// </summary>
    public float shield_Pop = 0f;
    /// <summary>
    /// True during the initial growth phase. In that phase regen uses Shield_BaseRegenRate and
    /// giving air costs nothing. It becomes false once the shield is full or takes a hit, and true
    /// again when the shield is empty and re-arming is allowed.
    /// </summary>
    public bool shield_CanRegen = true;
    /// <summary>
    /// Set to Shield_BaseCooldown on a pop. While it is positive, no regrowth or underwater
    /// bubbling happens.
    /// </summary>
    public int shield_Cooldown;

    /// <summary>
    /// The AI's current utility while its behaviour is GetUnstuck, otherwise 0. Act, Run,
    /// MoveTowards and CarryObject scale their jitter, speed and drag handling by it.
    /// </summary>
    public virtual float IM_FUCKING_STUCK_HELP_ME
    {
        get
        {
            if (AI != null && AI.behavior == WeaverAI.Behavior.GetUnstuck)
            {
                return AI.CurrentUtility;
            }
            else return 0;
        }
    }

    /// <summary>
    /// Active means the final size is above zero, which needs both stored size and inflation, so a
    /// shield that is growing but not yet inflated does not count.
    /// </summary>
    public bool shield_Active => Shield_FinalSize > 0f;

    /// <summary>
    /// Sum of the head and back radii times 2.5 and the breed multiplier. At body size 1 and
    /// multiplier 1 that is (4 + 6) × 2.5 = 25.
    /// </summary>
    public virtual float Shield_MaxRadius => (Head.rad + Back.rad) * 2.5f * Params.Shield_SizeMult;
    /// <summary>
    /// The stored shield size from 0 to 1 on WeaverState. RegrowBubbleShield,
    /// ReplenishAirToCreature and BubbleViolence change it.
    /// </summary>
    public float shield_Amount => BWState.bubbleSize;

    /// <summary>
    /// Rises by 0.05 per tick, so 20 ticks to full, once the stored size is at least 0.2. It drops
    /// straight to 0 when the size reaches 0.
    /// </summary>
    public float shield_Inflate;
    /// <summary>
    /// Set to 60 on a pop and counted down in the shield update. While positive, CanBite is false.
    /// </summary>
    public int shield_JustPopped = 0;
    /// <summary>
    /// While shield_JustPopped is positive the value is InverseLerp(50, 0, counter), so 0 for the
    /// first 10 ticks and 0.5 at 25. After that it follows the cooldown: 0.5 at 50 ticks left and 1
    /// at 100 or more.
    /// </summary>
    public float shield_JustPoppedVisualCues => (shield_JustPopped > 0 ? Mathf.InverseLerp(50f, 0f, shield_JustPopped) : shield_Cooldown > 0 ? Mathf.InverseLerp(0f, 100f, shield_Cooldown) : 0);

    /// <summary>
    /// Stored size times inflation, or 0 for breeds that cannot form a shield. For example, size
    /// 0.8 at inflation 0.5 gives 0.4.
    /// </summary>
    public virtual float Shield_FinalSize => Params.CanFormShield ? shield_Amount * shield_Inflate : 0f;

    /// <summary>
    /// bounce runs from 0.6 without a shield to 0.9 at full size, so this maps roughly to the
    /// shield's final size. For example, bounce 0.75 gives 0.5.
    /// </summary>
    public virtual float BounceFac => Mathf.InverseLerp(0.6f, 0.9f, bounce);

    public Color BodyColor, AccentColor;

    /// <summary>
    /// Recomputed from DefaultBubbleColor each tick while the shield shows. Drops, sparks and pop
    /// spikes use it.
    /// </summary>
    public Color currentBubbleColor;

    /// <summary>
    /// Kept on WeaverState rather than here, so the value stays with the abstract creature.
    /// SetColors writes it only for voided creatures.
    /// </summary>
    public Color DefaultBubbleColor
    {
        get
        {
            return BWState.baseBubbleColor;
        }
        set
        {
            BWState.baseBubbleColor = value;
        }
    }

    /// <summary>
    /// Voided creatures never take water tint, whatever the breed flag says.
    /// </summary>
    public bool BubbleColorAffectedByWater => !Voided && Params.Shield_ColorAffectedByWater;

    #endregion

    /// <summary>
    /// See footingCounter for how the counter is driven.
    /// </summary>
    public bool Footing => footingCounter > 0;

    //Grab Values
    public int canBite;
    /// <summary>
    /// While positive, both grab scans are blocked, along with CanBite and held bites. It counts
    /// down one per tick in the general update. canBite, above it, counts down too but builds up
    /// from contact and jumps.
    /// </summary>
    public int biteCooldown;

    /// <summary>
    /// All of these must hold: shield state allows biting, no recent pop, conscious, built-up
    /// contact (canBite), no bite cooldown, mandibles over 80% charged, not mid-cooldown unless
    /// jumping, and no spit volley.
    /// </summary>
    public virtual bool CanBite
    {
        get
        {
            if (CanUseAbilityAccordingToShield(Params.CanBite) && shield_JustPopped <= 0 && Consious && canBite > 0 && biteCooldown < 1 && mandibleCharge > 0.8f && (jump_cooldown < 1 || jump_ing) && bubbles_toSpit < 1)
            {
                return true;
            }
            else return false;
        }
    }

    /// <summary>
    /// Consciousness and an expired jump cooldown are the base for CanJump and CanSpit.
    /// </summary>
    public virtual bool CanAttack
    {
        get
        {
            if (Consious && jump_cooldown < 1)
            {
                return true;
            }
            else return false;
        }
    }

    /// <summary>
    /// Mandible charge from 0 to 1. CanBite needs more than 0.8. It fills while charging a jump,
    /// biting or spitting and drains otherwise (see the general update).
    /// </summary>
    public float mandibleCharge;

    /// <summary>
    /// Also refused while a volley has spat at least one bubble, or while holding something heavier
    /// than ComfyWeightLimit.
    /// </summary>
    public virtual bool CanJump
    {
        get
        {
            if (CanUseAbilityAccordingToShield(Params.CanJump) && CanAttack && bubble_counter < 1 && (Grip?.grabbed == null || Grip.grabbed.TotalMass <= ComfyWeightLimit))
            {
                return true;
            }
            else return false;
        }
    }

    /// <summary>
    /// Needs the shield up and holding more than one shot's drain, no spit cooldown, no jump
    /// charging and nothing held.
    /// </summary>
    public virtual bool CanSpit
    {
        get
        {
            if (CanUseAbilityAccordingToShield(Params.CanSpit) && bubble_cooldown < 1 && Shield_FinalSize > 0 && shield_Amount > Params.Bubbles_ShieldDrainPerShot && CanAttack && jump_charge <= 0f && Grip?.grabbed == null)
            {
                return true;
            }
            else return false;
        }
    }

    /// <summary>
    /// Requires footing, an available jump or spit, and no jump or volley already under way. It
    /// does not choose between them.
    /// </summary>
    public virtual bool WantsToAttack
    {
        get
        {
            if (Footing && (CanJump || CanSpit) && !jump_ing && jump_charge == 0f && bubbles_toSpit < 1)
            {
                return true;
            }
            else return false;
        }
    }

    /// <summary>
    /// Needs CanJump plus the shield condition for dodging, which uses the same with-shield or
    /// without-shield pair as the other abilities.
    /// </summary>
    public virtual bool CanDodge
    {
        get
        {
            if (CanJump && CanUseAbilityAccordingToShield(Params.CanDodge))
            {
                return true;
            }
            else return false;
        }
    }

    /// <summary>
    /// The array is read as index 0 meaning allowed without a shield and index 1 meaning allowed
    /// with one, so it needs at least two entries. For example, {true, false} permits the ability
    /// only while the shield is down.
    /// </summary>
    public virtual bool CanUseAbilityAccordingToShield(bool[] abilityParams)
    {
        if ((abilityParams[0] && !shield_Active) || (abilityParams[1] && shield_Active))
        {
            return true;
        }
        else return false;
    }

    /// <summary>
    /// True when the AI asks to run backwards, or when dragging something over ComfyWeightLimit
    /// while the stuck tracker reports no need to get unstuck. It is false without an AI.
    /// </summary>
    public virtual bool MoveBackwards
    {
        get
        {
            if (AI == null)
            {
                return false;
            }
            else if (AI.ShouldRunBackwards)
            {
                return true;
            }
            else if (Grip?.grabbed != null && Grip.grabbed.TotalMass > ComfyWeightLimit && AI.stuckTracker.Utility() == 0f)
            {
                return true;
            }
            else return false;
        }
    }

    /// <summary>
    /// Multiples of the creature's own mass. At body multipliers of 1 the mass is 0.255 + 0.1275 +
    /// 0.001 = 0.3835, giving about 1.92 comfy and 19.2 max.
    /// </summary>
    public virtual float ComfyWeightLimit => TotalMass * 5f;
    public virtual float MaxWeightLimit => ComfyWeightLimit * 10f;

    public DamageType ShieldDmgType => Params.Shield_Element;
    /// <summary>
    /// While shielded, bites take the shield's element when it has one. Otherwise they are plain
    /// Bite damage.
    /// </summary>
    public virtual DamageType BiteDmgType => shield_Active ? ShieldDmgType ?? DamageType.Bite : DamageType.Bite;

    /// <summary>
    /// False without water. With MSC lethal water it is true only for lava-immune creatures, and
    /// any other water counts as safe.
    /// </summary>
    public virtual bool RoomHasSafeWater
    {
        get
        {
            if (room?.waterObject != null)
            {
                if (ModManager.MSC && room.waterObject.WaterIsLethal)
                {
                    return abstractCreature.lavaImmune;
                }
                else return true;
            }
            else return false;
        }
    }

    /// <param name="absBW">The AbstractCreature of Weaver.</param>
    public Weaver(AbstractCreature absBW, World world) : base(absBW, world)
    {
        // The two `mass /= 2` below halve in sequence. At a multiplier of 1 the head gets 0.255
        // and the back 0.1275, so the back is half the head.
        float mass = 0.51f * Params.Body_MassMult;
        float bodySize = Params.Body_SizeMult;

        #region Body Parts

        bodyChunks = new BodyChunk[3];
        bodyChunks[0] = new BodyChunk(this, 0, default, 4f * bodySize, mass /= 2);
        bodyChunks[1] = new BodyChunk(this, 1, default, 6f * bodySize, mass /= 2);
        // The bubble chunk has to be built after the head and back because Shield_MaxRadius reads
        // their radii. Inflation is still 0 here, so it starts at radius 0.001 with negligible
        // mass.
        bodyChunks[2] = new BodyChunk(this, 2, default, Mathf.Lerp(0.001f, Shield_MaxRadius, Shield_FinalSize), 0.001f);
        // Making the bubble the main chunk means anything aiming at this creature's main chunk
        // targets the bubble.
        mainBodyChunkIndex = Bubble.index;

        bodyChunkConnections = new PhysicalObject.BodyChunkConnection[3];
        // The head-back rest length is (head rad + back rad) × 1.5 × bodySize. The radii already
        // include bodySize, so the length scales with its square: 15 at size 1 and 60 at size 2.
        bodyChunkConnections[0] = new PhysicalObject.BodyChunkConnection(Head, Back, (Head.rad + Back.rad) * 1.5f * bodySize, PhysicalObject.BodyChunkConnection.Type.Normal, 1f, 0.33f);
        // Pull links only act when stretched, so the bubble is held within a short leash of both
        // head and back without pushing them apart.
        bodyChunkConnections[1] = new PhysicalObject.BodyChunkConnection(Bubble, Head, Back.rad * bodySize, PhysicalObject.BodyChunkConnection.Type.Pull, 1.1f, 1f);
        bodyChunkConnections[2] = new PhysicalObject.BodyChunkConnection(Bubble, Back, Head.rad * bodySize, PhysicalObject.BodyChunkConnection.Type.Pull, 1.1f, 1f);

        #endregion

        collisionLayer = 1;

        airFriction = 0.999f;
        waterFriction = Consious ? 0.999f : 0.97f;
        surfaceFriction = !shield_Active ? 0.2f : Mathf.Lerp(0.2f, 0.6f, Shield_FinalSize);
        // These match what BubbleShieldUpdate recomputes each tick. At construction the shield is
        // down and no jump is under way, so gravity is 0.9 and bounce 0.6.
        buoyancy = Consious ? 0 : 1;
        bounce = !shield_Active ? 0.6f : Mathf.Lerp(0.6f, 0.9f, Shield_FinalSize);
        gravity = !jump_ing ? 0.9f : Mathf.Lerp(0.9f, 0.45f, BounceFac);
        waterRetardationImmunity = Params.Movement_WaterRetardationImmunity;

        deathConvulsions = BWState.alive ? 1 : 0;

        // The global random state is seeded from the creature ID for SetColors and then restored.
        // The same ID always gets the same colours without disturbing other random draws.
        var state = UnityEngine.Random.state;
        UnityEngine.Random.InitState(absBW.ID.RandomSeed);
        SetColors();
        UnityEngine.Random.state = state;
    }

    /// <summary>
    /// Must run under the seeded random state set up in the constructor. The order and number of
    /// Random calls decide the result, so inserting a draw changes every later colour.
    /// </summary>
    public virtual void SetColors()
    {
        HSLColor bodyA, bodyB;
        // Creatures that are both winterized and voided get their own body, accent and bubble set.
        // Only voided creatures overwrite the stored bubble colour.
        if (Winterized && Voided)
        {
            bodyA = new HSLColor(Custom.WrappedRandomVariation(260f / 360f, 20f / 360f, 0.33f), UnityEngine.Random.Range(0.5f, 0.6f), Custom.ClampedRandomVariation(0.4f, 0.05f, 0.25f));
            bodyB = new HSLColor(bodyA.hue - (20f / 360f), bodyA.saturation / 2, UnityEngine.Random.Range(0.45f, 0.55f));

            BodyColor = bodyA.rgb;
            AccentColor = bodyB.rgb;

            DefaultBubbleColor = new Color(Custom.WrappedRandomVariation(130f / 360f, 20f / 360f, 0.3f), UnityEngine.Random.Range(0.45f, 0.55f), UnityEngine.Random.Range(0.45f, 0.55f));
        }
        else
        {
            bodyA = new HSLColor(Custom.WrappedRandomVariation(30f / 360f, 12f / 360f, 0.33f), Mathf.Abs(Custom.ClampedRandomVariation(0.2f, 0.2f, 0.2f) - 0.1f) + .6f, Custom.ClampedRandomVariation(0.4f, 0.05f, 0.25f));
            if (!Winterized)
            {
                bodyB = new HSLColor(Custom.WrappedRandomVariation(180f / 360f, 30f / 360f, 0.33f), Custom.ClampedRandomVariation(0.75f, 0.15f, 0.25f), Custom.ClampedRandomVariation(0.35f, 0.05f, 0.25f));
            }
            else
            {
                bodyB = new HSLColor(Custom.WrappedRandomVariation(200f / 360f, 30f / 360f, 0.33f), Custom.ClampedRandomVariation(0.7f, 0.2f, 0.25f), Custom.ClampedRandomVariation(0.45f, 0.075f, 0.25f));
            }

            if (!Voided)
            {
                BodyColor = bodyA.rgb;
                // A 25% roll tweaks the accent lightness. Plain creatures darken only when
                // lightness is already near the bottom: at 0.35 it drops by nothing, at 0.325 by
                // 0.0625 and at 0.3 or below by 0.125. Winterized creatures brighten by 0.125 ×
                // value³, usually a small amount.
                if (UnityEngine.Random.value < 0.25f)
                {
                    if (!Winterized)
                    {
                        bodyB.lightness -= Mathf.InverseLerp(0.35f, 0.3f, bodyB.lightness) * 0.125f;
                    }
                    else
                    {
                        bodyB.lightness += 0.125f * Mathf.Pow(UnityEngine.Random.value, 3);
                    }
                }
                AccentColor = bodyB.rgb;
            }
            else
            {
                // Voided-only creatures use a dark gold body with gold accent and bubble, and skip
                // the random accent tweak.
                BodyColor = RainWorld.SaturatedGold * 0.2f;
                AccentColor = RainWorld.SaturatedGold;
                DefaultBubbleColor = RainWorld.SaturatedGold;
            }
        }
    }

    /// <summary>
    /// Builds the graphics module only once and resets it on every call.
    /// </summary>
    public override void InitiateGraphicsModule()//Called from the game to make the graphics module; custom
    {
        if (graphicsModule == null)
        {
            graphicsModule = new WeaverGraphics(this);
        }
        graphicsModule.Reset();
    }

    public override void Update(bool eu)
    {
        // With dev tools on, holding the key while the first camera shows this room flings the
        // front chunk toward the mouse by 7 and stuns for 12 ticks.
        if (room.game.devToolsActive && Input.GetKey("b") && room.game.cameras[0].room == room)
        {
            FrontChunk.vel += Custom.DirVec(Head.pos, (Vector2)Futile.mousePosition + room.game.cameras[0].pos) * 7;

            this.Stun(12);
        }
        // Weighting flips when moving backwards so the head-back link pulls mostly on the chunk
        // that trails.
        bodyChunkConnections[0].weightSymmetry = !MoveBackwards ? 0.33f : 0.67f;
        // Without an AI this returns before base.Update, so health, physics and the rest of the
        // tick are all skipped.
        if (AI == null)
        {
            return;
        }
        // Bleedout runs only for living creatures below full health. HealthUpdate on the state
        // runs every tick either way, before physics.
        if (!dead && BWState.health < 1f)
        {
            BleedoutUpdate();
        }
        BWState.HealthUpdate();
        base.Update(eu);
        // Being held by a Pack-related creature never triggers struggling or biting.
        if (grabbedBy.Count > 0 && AI.ObjectRelationship(grabbedBy[0].grabber.abstractPhysicalObject).type != CreatureTemplate.Relationship.Type.Pack)
        {
            GrabbedUpdate();
        }
        if (grabbedBitesCount > 0 && grabbedBy.Count == 0)
        {
            grabbedBitesCount = 0;
        }
        // Checked after base.Update, which can leave room null. Everything below needs a room.
        if (room == null)
        {
            return;
        }
        GeneralUpdate_IDK_this_shit_was_just_thrown_wherever_and_i_dont_know_how_to_organize_it();
        DEFYGRAVITY();
        // A fleeing creature with no footing but traversable terrain nearby gets random kicks of
        // up to 6 on every chunk.
        if (Consious && !Footing && AI.behavior == WeaverAI.Behavior.Flee && CanTraverseOverTile())
        {
            for (int i = 0; i < bodyChunks.Length; i++)
            {
                bodyChunks[i].vel += Custom.RNV() * UnityEngine.Random.value * 6;
            }
        }

        // Sitting halves travelDir each tick. Otherwise it fades very slowly.
        travelDir *= sitting ? 0.5f : 0.9995f;

        if (Grip != null)
        {
            CarryObject(eu);
        }

        // Breeds that cannot form a shield have any stored size forced to zero, so it cannot carry
        // into checks that read BWState.bubbleSize.
        if (Params.CanFormShield)
        {
            BubbleShieldUpdate();
        }
        else if (BWState.bubbleSize > 0f)
        {
            BWState.bubbleSize = 0f;
        }
    }

    /// <summary>
    /// Called from Update only while alive and below full health. It can kill, jolt the body and
    /// play pain sounds.
    /// </summary>
    public virtual void BleedoutUpdate()
    {
        // Below zero health, two independent rolls give a death chance per tick of about -health ×
        // 0.025. For example, health -0.4 gives 1%.
        if (BWState.health < 0f && UnityEngine.Random.value < -BWState.health && UnityEngine.Random.value < 0.025f)
        {
            this.Die();
        }
        if (BWState.health < Params.Health_BleedoutThreshold)
        {
            // Strength runs from 0 at the threshold to 10 one full health point below it. At half
            // a point below, that is 5, giving jitter of 1 per tick and a 25% sound chance. The
            // loop skips the bubble chunk.
            float mult = Custom.LerpMap(BWState.health, Params.Health_BleedoutThreshold, Params.Health_BleedoutThreshold - 1f, 0f, 10f);
            for (int i = 0; i < bodyChunks.Length - 1; i++)
            {
                bodyChunks[i].vel += Custom.RNV() * mult * 0.2f;
            }
            if (UnityEngine.Random.value < mult * 0.05f)
            {
                MakeSound(SoundID.Big_Spider_Take_Damage);
            }
        }
    }

    /// <summary>
    /// Runs while held by a non-Pack grabber. It chooses between a rare counter-bite, repeated
    /// bites, struggling and a dodge.
    /// </summary>
    public virtual void GrabbedUpdate()
    {
        if (grabbedBy.Count == 0)
        {
            return;
        }

        Creature who;

        // This branch covers the dead, heavily stunned (80 or more), and non-pacifying
        // non-exclusive grasps. Only the last can lead to a bite, and only while stun is under 35.
        if (dead || stun >= 80 || (!grabbedBy[0].pacifying && grabbedBy[0].shareability == Grasp.Shareability.NonExclusive))
        {
            // The AI tries a bite on 1% of ticks. A player tries on a fresh pickup press while
            // holding nothing.
            bool tryBite = !inputWithDiagonals.HasValue ? UnityEngine.Random.value < 0.01f : inputWithDiagonals.Value.pckp && !lastInputWithDiagonals.Value.pckp && Grip == null;
            if (tryBite && biteCooldown < 1 && !dead && stun < 35 && !grabbedBy[0].pacifying && grabbedBy[0].shareability == Grasp.Shareability.NonExclusive)
            {
                who = grabbedBy[0].grabber;

                // Linear scan for the grabber's chunk nearest the head. That chunk receives the
                // bite.
                BodyChunk closestChunk = who.firstChunk;
                float closestDist = Custom.Dist(Head.pos, closestChunk.pos);
                for (int i = 1; i < who.bodyChunks.Length; i++)
                {
                    if (Custom.DistLess(Head.pos, who.bodyChunks[i].pos, closestDist))
                    {
                        closestDist = Vector2.Distance(Head.pos, who.bodyChunks[i].pos);
                        closestChunk = who.bodyChunks[i];
                    }
                }

                GetThisShitOffMe(who, closestChunk);
            }
        }
        else
        {
            who = grabbedBy[0].grabber;

            // Here the grasp is exclusive or pacifying. Bites need a breed that allows them, an
            // expired cooldown, and either AI control or a player pressing pickup with an empty
            // grasp.
            if (Params.Bites_WhileGrabbed > 0 && biteCooldown < 1 && (!inputWithDiagonals.HasValue || inputWithDiagonals.Value.pckp && Grip == null))
            {
                // The chance of skipping a bite is 0 at or above the bleedout threshold and 1 a
                // full point below it. For example, half a point below gives 50%. Skipping only
                // sets a shorter random cooldown and adds fear.
                if (UnityEngine.Random.value < Custom.LerpMap(BWState.health, Params.Health_BleedoutThreshold, Params.Health_BleedoutThreshold - 1f, 0f, 1f))
                {
                    biteCooldown = UnityEngine.Random.Range(Params.Bite_DelayBetweenGrabbedBites / 2, Params.Bite_DelayBetweenGrabbedBites + 1);
                    SocialMemory.GetOrInitiateRelationship(who.abstractCreature.ID).InfluenceTempFear(AI.StressRate * 6);
                }
                else
                {
                    // A real bite counts toward Bites_WhileGrabbed and takes the full grabbed-bite
                    // delay.
                    grabbedBitesCount++;
                    biteCooldown = Params.Bite_DelayBetweenGrabbedBites;

                    BodyChunk closestChunk = who.firstChunk;
                    float closestDist = Custom.Dist(Head.pos, closestChunk.pos);
                    for (int i = 1; i < who.bodyChunks.Length; i++)
                    {
                        if (Custom.DistLess(Head.pos, who.bodyChunks[i].pos, closestDist))
                        {
                            closestDist = Vector2.Distance(Head.pos, who.bodyChunks[i].pos);
                            closestChunk = who.bodyChunks[i];
                        }
                    }

                    SocialMemory.GetOrInitiateRelationship(who.abstractCreature.ID).InfluenceTempFear(AI.StressRate * 3);
                    GetThisShitOffMe(who, closestChunk);
                }

                // If the bite made the grabber let go, stun is cleared so the creature can act at
                // once.
                if (grabbedBy.Count == 0)
                {
                    stun = 0;
                }
            }
            else if (grabbedBitesCount < Params.Bites_WhileGrabbed)
            {
                // With no bite available yet and the bite limit not reached, head and back jitter
                // by up to 6 in position and velocity. This stops once the bites are used up.
                Head.pos += Custom.RNV() * UnityEngine.Random.value * 6;
                Back.pos += Custom.RNV() * UnityEngine.Random.value * 6;

                Head.vel += Custom.RNV() * UnityEngine.Random.value * 6;
                Back.vel += Custom.RNV() * UnityEngine.Random.value * 6;
            }

            // Only AI-controlled creatures dodge out of a grasp, away from the grabber's main
            // chunk.
            if (!inputWithDiagonals.HasValue && CanUseAbilityAccordingToShield(Params.CanDodge) && CanDodge)
            {
                bool dodge = true;
                // A second grasp by the grabber itself cancels the dodge.
                for (int i = 1; i < grabbedBy.Count; i++)
                {
                    if (grabbedBy[i]?.grabber != null && grabbedBy[i].grabber == who)
                    {
                        dodge = false;
                        break;
                    }
                }
                if (dodge)
                {
                    Vector2 jdir = Custom.DirVec(MainBodyChunkOfObject(who).pos, Bubble.pos);
                    JumpDodge(jdir, 1);
                }
            }
        }
    }

    /// <summary>
    /// Per-tick housekeeping: counters, sound fading, the footing counter and mandible charge.
    /// While conscious it runs Act; while not, it runs the reset and convulsion handling.
    /// </summary>
    public virtual void GeneralUpdate_IDK_this_shit_was_just_thrown_wherever_and_i_dont_know_how_to_organize_it()
    {
        if (canBite > 0)
        {
            canBite--;
        }
        if (biteCooldown > 0)
        {
            biteCooldown--;
        }
        bounceSoundVol = Mathf.Min(1f, bounceSoundVol + (1f / 120f));
        // Cleared before Act so that sitting holds only if Run sets it again this tick.
        sitting = false;
        // The rustle fades by 0.3 per tick, gone in 4 ticks from full, once charging is idle,
        // complete or a jump is under way.
        if (warningSound != null && (jump_charge == 0f || jump_charge == 1f || jump_ing))
        {
            if (warningSound.slatedForDeletetion)
            {
                warningSound = null;
            }
            else
            {
                warningSound.volume = Mathf.Max(0f, warningSound.volume - 0.3f);
                if (warningSound.volume <= 0f)
                {
                    warningSound.Destroy();
                    warningSound = null;
                }
            }
        }
        if (Consious)
        {
            // A negative counter, the drop window, counts back up by one per tick and is snapped
            // to 0 if mostly submerged. A non-negative counter grows, up to 40, only while terrain
            // is traversable and no jump is active.
            if (footingCounter < 0 || (CanTraverseOverTile() && !jump_ing))
            {
                if (footingCounter < 0 && Submersion > 0.5f)
                {
                    footingCounter = 0;
                }
                else if (footingCounter < 40)
                {
                    footingCounter++;
                }
            }
            Act();

            // The rate is 1/Jump_ChargeRate, or 1/Bubbles_ChargeRate while spitting, e.g. 0.05
            // gives 20, so mandibles charge by 1/20 per tick.
            float chargeRate = bubbles_toSpit < 1 ? 1f / Params.Jump_ChargeRate : Params.Bubbles_ChargeRate / Mathf.Pow(Params.Bubbles_ChargeRate, 2f);
            // Mandibles drain when idle and fill while biting, charging or spitting. With
            // Jump_ChargeRate 0.05 they drain by 0.1 per tick and fill by 0.05 plus 1% of the gap
            // to 1.
            if (bubbles_toSpit < 1 && jump_charge == 0f && canBite == 0)
            {
                mandibleCharge -= 2f / chargeRate;
            }
            else
            {
                mandibleCharge = Mathf.Lerp(mandibleCharge, 1f, 0.01f);
                mandibleCharge += 1f / chargeRate;
            }
            mandibleCharge = Mathf.Clamp01(mandibleCharge);
        }
        else
        {
            // Unconsciousness cancels any jump or volley in progress and decays mandible charge by
            // 20% per tick.
            footingCounter = 0;
            jump_charge = 0f;
            jump_ing = false;
            bubble_charge = 0f;
            bubbles_toSpit = 0;
            mandibleCharge *= 0.8f;

            if (deathConvulsions > 0)
            {
                if (dead)
                {
                    deathConvulsions = Mathf.Max(0f, deathConvulsions - (UnityEngine.Random.value / 80f));
                }

                // Only chunks touching terrain convulse. The head kicks up to 8 × √convulsions and
                // the back up to 4.
                if (Head.ContactPoint != default)
                {
                    Head.vel += Custom.RNV() * UnityEngine.Random.value * 8 * Mathf.Pow(deathConvulsions, 0.5f);
                }
                if (Back.ContactPoint != default)
                {
                    Back.vel += Custom.RNV() * UnityEngine.Random.value * 4 * Mathf.Pow(deathConvulsions, 0.5f);
                }
                if (UnityEngine.Random.value < 0.025f)
                {
                    MakeSound(SoundID.Big_Spider_Take_Damage);
                }
            }
            // Unconscious creatures drop whatever they hold every tick.
            this.LoseAllGrasps();
        }
    }

    /// <summary>
    /// While footed, adding gravity to each chunk's vertical velocity offsets the pull. The same
    /// goes for conscious swimmers, scaled by submersion and Jump_Floatiness.
    /// </summary>
    public virtual void DEFYGRAVITY()
    {
        if (Footing)
        {
            // Full submersion or health at or above the threshold always holds on. Below the
            // threshold the chance runs from 1.1 down to 0.9 at zero health, so gravity slips
            // through on about 10% of ticks when near death.
            if (Submersion == 1f || BWState.health >= Params.Health_BleedoutThreshold || UnityEngine.Random.value < Custom.LerpMap(BWState.health, Params.Health_BleedoutThreshold, 0f, 1.1f, 0.9f))
            {
                for (int c = 0; c < bodyChunks.Length; c++)
                {
                    // Velocity is damped to 80% during the first 4 ticks of footing and to 90%
                    // after that.
                    bodyChunks[c].vel *= footingCounter < 5 ? 0.8f : 0.9f;
                    bodyChunks[c].vel.y += gravity;
                }
            }
        }
        else if (Consious && Submersion > 0f)
        {
            for (int c = 0; c < bodyChunks.Length; c++)
            {
                if (!jump_ing)
                {
                    bodyChunks[c].vel *= footingCounter < 5 ? 0.8f : 0.9f;
                }

                // Gravity is offset in proportion to submersion. Positive floatiness moves it
                // toward full offset and negative toward none. For example, 0.9 gravity at half
                // submersion with floatiness 0.5 gives 0.675.
                float gravityDelta = gravity * Submersion;

                if (Params.Jump_Floatiness > 0f)
                {
                    gravityDelta = Mathf.Lerp(gravityDelta, gravity, Params.Jump_Floatiness);
                }
                else if (Params.Jump_Floatiness < 0f)
                {
                    gravityDelta = Mathf.Lerp(gravityDelta, 0, Mathf.Abs(Params.Jump_Floatiness));
                }

                bodyChunks[c].vel.y += gravityDelta;
            }
        }
    }

    /// <summary>
    /// Per-tick shield step. It refreshes physics values, counts down cooldowns, regrows or bubbles
    /// the shield, inflates it, sizes the bubble chunk, frees stuck weapons and applies effects to
    /// creatures inside.
    /// </summary>
    public virtual void BubbleShieldUpdate()
    {
        shield_lastActive = shield_Active;

        // The bubble chunk passes through terrain and only collides with objects. Terrain contact
        // is left to the head and back.
        Bubble.goThroughFloors = true;
        Bubble.collideWithTerrain = false;
        Bubble.collideWithSlopes = false;
        Bubble.collideWithObjects = true;

        waterFriction = Consious ? 0.999f : 0.97f;
        buoyancy = Consious ? 0 : 1;
        bounce = !shield_Active ? 0.6f : Mathf.Lerp(0.6f, 0.9f, Shield_FinalSize);
        // Surface friction is 1 during a jump. Otherwise it and bounce rise with shield size, and
        // gravity drops to as low as 0.45 while jumping with a bouncy shield.
        surfaceFriction = jump_ing ? 1f : !shield_Active ? 0.2f : Mathf.Lerp(0.2f, 0.6f, Shield_FinalSize);
        gravity = !jump_ing ? 0.9f : Mathf.Lerp(0.9f, 0.45f, BounceFac);

        if (shield_JustPopped > 0)
        {
            shield_JustPopped--;
        }
        if (shield_Cooldown > 0)
        {
            shield_Cooldown--;
        }

        #region Shield Bubbling

        Vector2 dropPos;
        // Out of water, a visible shield sheds drip sparks on 0.5% to 1.25% of ticks. In water
        // with no cooldown, it regrows or bubbles instead.
        if (Submersion == 0f)
        {
            if (Shield_FinalSize > 0f && UnityEngine.Random.value < Mathf.Lerp(0.005f, 0.0125f, Shield_FinalSize))
            {
                dropPos = Bubble.pos + Custom.RNV() * UnityEngine.Random.value * Bubble.rad;
                WaterDrop(dropPos, Custom.DirVec(Bubble.pos, dropPos) * 2f + Custom.DirVec(Bubble.pos, Bubble.pos + new Vector2(0f, 1f)));
            }
        }
        else if (shield_Cooldown < 1)
        {
            if (shield_Amount < 1f)
            {
                // Growth is re-armed only from empty, and for breeds that need water only while
                // less than half submerged. Breeds with a post-growth rate keep topping up any
                // non-empty shield.
                if (!shield_CanRegen && shield_Amount <= 0f && (Params.Shield_NeedsWaterToRegen == 0f || Submersion < 0.5f))
                {
                    shield_CanRegen = true;
                }
                if (shield_CanRegen || (Params.Shield_BaseRegenRateAfterFullyGrowing > 0f && shield_Amount > 0f))
                {
                    RegrowBubbleShield();
                }
                if (UnityEngine.Random.value < Mathf.Lerp(0.005f, 0.0125f, shield_Amount))
                {
                    EmitBubble();
                }
            }
            else
            {
                // Reaching full size ends the growth phase. After that, regen uses the post-growth
                // rate and giving air drains the shield.
                if (shield_CanRegen)
                {
                    shield_CanRegen = false;
                }
                if (Submersion == 1f && UnityEngine.Random.value < 0.025f)
                {
                    EmitBubble();
                }
            }
        }
        #endregion

        if (!shield_Active)
        {
            if (shield_Pop > 0f)
            {
                shield_Pop = 0f;
            }
        }
        else
        {
            if (shield_Pop > 0f)
            {
                shield_Pop = Mathf.Max(0f, shield_Pop - (1f / 120f));
            }
        }
        // Inflation starts only once the stored size reaches 0.2. The first step from 0 triggers a
        // graphics wobble.
        if (shield_Inflate < 1f && shield_Amount >= 0.2f)
        {
            if (shield_Inflate == 0f && BWGraphics != null)
            {
                BWGraphics.Boioioing(null, BodyDir * 15f);
            }
            shield_Inflate += 0.05f;
        }
        else if (shield_Inflate > 0f && shield_Amount <= 0f)
        {
            shield_Inflate = 0f;
        }

        // The 0.8 power makes the bubble swell early: final size 0.5 gives about 57% of the max
        // radius.
        Bubble.rad = Mathf.Lerp(0.001f, Shield_MaxRadius, Mathf.Pow(Shield_FinalSize, 0.8f));

        // Any active shield sets lungs straight to full.
        if (lungs < 1f && shield_Active)
        {
            lungs += (1f - lungs);
        }

        // While the shield was up at the start of the tick, stuck spears are set free and dart
        // maggots unstuck. The walk runs backwards so indices stay valid if freeing removes the
        // entry.
        if (shield_lastActive && abstractCreature.stuckObjects.Count > 0)
        {
            for (int i = abstractCreature.stuckObjects.Count - 1; i >= 0; i--)
            {
                var stickObj = abstractCreature.stuckObjects[i];
                if (stickObj is AbstractPhysicalObject.AbstractSpearStick bubbledSpear && bubbledSpear.Spear?.realizedObject is Weapon weapon)
                {
                    weapon.ChangeMode(Weapon.Mode.Free);
                }
                else if (stickObj is DartMaggot.DartMaggotStick bubbledDart && bubbledDart.A?.realizedObject is DartMaggot dart)
                {
                    dart.Unstuck();
                }
            }
        }

        if (Shield_FinalSize > 0f)
        {
            if (lungs < 1f)
            {
                lungs = Mathf.Min(1f, lungs + 10f / Template.lungCapacity);
            }

            UpdateBubbleDisplayColor();

            // Air, chill and damage for creatures inside the bubble all run from this call each
            // tick.
            CheckForCreaturesInsideBubble();

            if (Voided && UnityEngine.Random.value < 0.15f * Shield_FinalSize)
            {
                WaterDrop(Bubble.pos, Custom.RNV() * UnityEngine.Random.Range(4f, 8f) + new Vector2(0f, 3f));
            }
        }
    }

    /// <summary>
    /// Restarts from the default each tick so the winter tint is applied once, never stacked.
    /// </summary>
    public virtual void UpdateBubbleDisplayColor()
    {
        currentBubbleColor = DefaultBubbleColor;

        if (Winterized)
        {
            // Winterized bubbles are blended halfway toward the midpoint of cyan and white.
            currentBubbleColor = Color.Lerp(currentBubbleColor, Color.Lerp(Color.cyan, Color.white, .5f), .5f);
        }
    }

    /// <summary>
    /// A creature counts as inside when its VisionPoint is within the bubble radius. Giving air can
    /// pop the shield, so the loop stops as soon as the final size is 0.
    /// </summary>
    public virtual void CheckForCreaturesInsideBubble()
    {
        for (int i = 0; i < room.abstractRoom.creatures.Count; i++)
        {
            if (Shield_FinalSize == 0f)
            {
                return;
            }

            var creature = room.abstractRoom.creatures[i]?.realizedCreature;

            if (creature == null || creature == this || !Custom.DistLess(Bubble.pos, creature.VisionPoint, Bubble.rad))
            {
                continue;
            }

            // Air is given only while the shield holds more than one tick's drain and the creature
            // is not the one being held.
            if (shield_Amount > Params.Shield_Health / Params.Shield_MaxAirTime && (Grip?.grabbed == null || Grip.grabbed != creature))
            {
                ReplenishAirToCreature(creature);
            }

            if (Params.Shield_ChillRate != 0f && !creature.abstractCreature.HypothermiaImmune)
            {
                ChillCreature(creature);
            }

            // Dead creatures are skipped only when their state is a NoHealthState. Dead creatures
            // with a health state are still damaged.
            if (Params.Shield_DPSToCreaturesInside != 0f && (creature.State is not NoHealthState || !creature.dead))
            {
                DamageCreature(creature);
            }
        }
    }

    /// <summary>
    /// Adds one tick of regen to the stored size, clamped to 0 to 1. Lethal MSC water blocks it
    /// unless the creature is lava-immune.
    /// </summary>
    public virtual void RegrowBubbleShield()
    {
        if (ModManager.MSC && room.waterObject != null && room.waterObject.WaterIsLethal && !abstractCreature.lavaImmune)
        {
            return;
        }

        float regenRate = shield_CanRegen ? Params.Shield_BaseRegenRate : Params.Shield_BaseRegenRateAfterFullyGrowing;
        if (Params.Shield_NeedsWaterToRegen != 0f)
        {
            // Water need blends the rate toward submersion⁴, and its sign can make regen negative.
            // For example, need 1 at half submersion gives 0.0625×, and need 0.5 gives about
            // 0.53×. Viscous water raises it by up to 1.75×.
            regenRate *= Mathf.Lerp(1f, Mathf.Pow(Submersion, 4f), Mathf.Abs(Params.Shield_NeedsWaterToRegen));
            regenRate *= Mathf.Sign(Params.Shield_NeedsWaterToRegen);
            if (ModManager.MSC && room.waterObject != null && room.waterObject.viscosity > 0f)
            {
                regenRate *= Mathf.Lerp(1f, 1.75f, room.waterObject.viscosity);
            }
        }

        BWState.bubbleSize = Mathf.Clamp01(BWState.bubbleSize + regenRate);
    }

    /// <summary>
    /// Release is the final size during growth and 1 afterwards. Creature kinds with no handling
    /// below return before any drain.
    /// </summary>
    public virtual void ReplenishAirToCreature(Creature ctr)
    {
        float release = shield_CanRegen ? Shield_FinalSize : 1f;
        bool eatsLung = false;

        if (ctr is Player player && player.airInLungs < 1f)
        {
            // Players gain release × 10 × lungsFac / 360 per tick. For example, release 1 with
            // lungsFac 1 adds about 0.028.
            release *= 10f * player.slugcatStats.lungsFac / 360f;

            player.airInLungs = Mathf.Min(1f, player.airInLungs + release);
        }
        else if (ctr is AirBreatherCreature airBreather && airBreather.lungs < 1f)
        {
            release *= 10f / airBreather.Template.lungCapacity;

            airBreather.lungs = Mathf.Min(1f, airBreather.lungs + release);
        }
        else if (ctr is VultureGrub grub && grub.lungs < 1f)
        {
            // Grubs, tube worms and leeches count as lung eaters. Their drain on the shield is a
            // quarter of the normal amount.
            grub.lungs = Mathf.Min(1f, grub.lungs + (10f * release));
            eatsLung = true;
        }
        else if (ctr is TubeWorm tubeworm && tubeworm.lungs < 1f)
        {
            tubeworm.lungs = Mathf.Min(1f, tubeworm.lungs + (10f * release));
            eatsLung = true;
        }
        else if (ctr is Leech)
        {
            ctr.Stun((int)(Params.Shield_BasePopStun * release));
            eatsLung = true;
        }
        else return;

        if (UnityEngine.Random.value < 0.05f) EmitBubble();
        // During the growth phase giving air costs nothing.
        if (shield_CanRegen) return;

        // Each tick drains Shield_Health / Shield_MaxAirTime. When what is left is at or below one
        // tick's drain, the shield pops harmlessly and is zeroed.
        float bubbleShieldLocalDrain = Params.Shield_Health / Params.Shield_MaxAirTime;
        if (eatsLung) bubbleShieldLocalDrain /= 4f;
        BWState.bubbleSize -= Mathf.Max(0, bubbleShieldLocalDrain);
        if (BWState.bubbleSize <= bubbleShieldLocalDrain)
        {
            PopBubbleShield(true, Shield_FinalSize);
            BWState.bubbleSize = 0f;
        }
    }
    public virtual void ChillCreature(Creature ctr)
    {
        ctr.Hypothermia += Params.Shield_ChillRate;
    }
    /// <summary>
    /// Applies one tick of shield damage to a creature inside. MSC players build permanent damage,
    /// health-state creatures lose health, and others face a per-tick kill roll.
    /// </summary>
    public virtual void DamageCreature(Creature ctr)
    {
        bool killThatFuckingPerson = false;

        if (ModManager.MSC && ctr.State is PlayerState playerState)
        {
            // Players take the full per-tick value into permanent damage tracking and die at 1.0
            // or more only if the breed allows it.
            playerState.permanentDamageTracking += Params.Shield_DPSToCreaturesInside;

            if (!ctr.dead && Params.Shield_CanKillPlayers && playerState.permanentDamageTracking >= 1.0)
            {
                killThatFuckingPerson = true;
            }
        }
        else if (ctr.State is HealthState healthState)
        {
            // Damage is divided by the base damage resistance and, when it is positive, by the
            // resistance to the shield's element. Creatures with an element resistance of 20 or
            // more are not killed here even at zero health.
            float ctrResistance = Params.Shield_DPSToCreaturesInside / ctr.Template.baseDamageResistance;
            if (ctr.Template.damageRestistances[(ShieldDmgType ?? DamageType.None).Index, 0] > 0f)
            {
                ctrResistance /= ctr.Template.damageRestistances[(ShieldDmgType ?? DamageType.None).Index, 0];
            }

            healthState.health -= ctrResistance;

            if (!ctr.dead && healthState.health <= 0f && ctr.Template.damageRestistances[(ShieldDmgType ?? DamageType.None).Index, 0] < 20f)
            {
                killThatFuckingPerson = true;
            }
        }
        else if (!ctr.dead && UnityEngine.Random.value < Params.Shield_DPSToCreaturesInside / ctr.Template.baseDamageResistance) 
        {
            killThatFuckingPerson = true;
        }

        if (killThatFuckingPerson)
        {
            ctr.Die();
            room.PlaySound(SoundID.Firecracker_Burn, ctr.mainBodyChunk, false, 0.4f, 0.5f + UnityEngine.Random.value * 1.5f);
        }
    }

    /// <summary>
    /// One conscious tick of behaviour. The order matters: grab scan, jump step, spit step, body
    /// link type, unstuck jitter, movement, AI, then idle look and run cycle.
    /// </summary>
    public virtual void Act()
    {
        // Scans for nearby things only with empty jaws, no bite cooldown, no jump in progress, and
        // either AI control or pickup held.
        if (Grip == null && biteCooldown < 1 && !jump_ing && (!inputWithDiagonals.HasValue || inputWithDiagonals.Value.pckp))
        {
            TryGrabNearbyObjects();
        }

        Jumpdate();
        BubbleSpitUpdate();

        // Pull only resists stretching, so a moving body can fold. Normal also holds the distance
        // while sitting.
        if (bodyChunkConnections[0].type != PhysicalObject.BodyChunkConnection.Type.Pull && !sitting)
        {
            bodyChunkConnections[0].type = PhysicalObject.BodyChunkConnection.Type.Pull;
        }
        else if (bodyChunkConnections[0].type != PhysicalObject.BodyChunkConnection.Type.Normal && sitting)
        {
            bodyChunkConnections[0].type = PhysicalObject.BodyChunkConnection.Type.Normal;
        }

        // While getting unstuck, head and back jitter in velocity and position by up to 12 × the
        // stuck factor. The bubble is skipped.
        if (IM_FUCKING_STUCK_HELP_ME > 0f && !inputWithDiagonals.HasValue)
        {
            for (int i = 0; i < bodyChunks.Length - 1; i++)
            {
                bodyChunks[i].vel += Custom.RNV() * UnityEngine.Random.value * 12f * IM_FUCKING_STUCK_HELP_ME;
                bodyChunks[i].pos += Custom.RNV() * UnityEngine.Random.value * 12f * IM_FUCKING_STUCK_HELP_ME;
            }
        }

        if (specialMoveCounter > 0)
        {
            specialMoveCounter--;
            // A special move keeps footing at 30 or more and ends early once the head is within 5
            // units of the tile centre.
            footingCounter = Mathf.Max(footingCounter, 30);
            MoveTowards(room.MiddleOfTile(specialMoveDestination));
            travelDir = Vector2.Lerp(travelDir, Custom.DirVec(Head.pos, room.MiddleOfTile(specialMoveDestination)), 0.4f);
            if (Custom.DistLess(Head.pos, room.MiddleOfTile(specialMoveDestination), 5f))
            {
                specialMoveCounter = 0;
            }
        }
        else
        {
            MovementUpdate();
        }

        AI.Update();

        // The look timer counts down only while idling, footed and sitting, and only after the AI
        // has held its idle spot for over 120 ticks.
        if (AI.behavior == WeaverAI.Behavior.Idle && Consious && Footing && sitting && AI.idlePosCounter > 120)//custom idle behavior ehh??? so unique to Weaver
        {
            idleLookCounter--;
            if (idleLookCounter == 0)
            {
                idleLookPos = Bubble.pos + Custom.RNV() * 100f;
            }
            else if (idleLookCounter < 0)
            {
                Vector2 via = Custom.DirVec(Head.pos, idleLookPos);
                // The tug weakens each tick: 9.5 at -1 and 0.5 at -19. Head and back are pulled in
                // opposite directions to turn the body.
                Head.vel += via * (10f + idleLookCounter * 0.5f);
                Back.vel -= via * (10f + idleLookCounter * 0.5f);
                // After 20 ticks of tugging the idle timer restarts.
                if (idleLookCounter <= -20)
                {
                    idleLookCounter = UnityEngine.Random.Range(160, 321);
                }
            }
        }
        else if (idleLookCounter <= 0)
        {
            // Outside idle sitting, an expired timer is rearmed at 160 to 500 ticks.
            idleLookCounter = UnityEngine.Random.Range(160, 501);
        }

        if (Consious && !Custom.DistLess(Head.pos, Head.lastPos, 2f))
        {
            runCycle += 0.0625f;
        }
        else if (dead && runCycle != 0f)
        {
            runCycle = 0f;
        }
    }

    /// <summary>
    /// Follows one pathfinder connection. It hands off to pipes, player input, straight special
    /// moves or steered walking, and always records the connection as the last one followed.
    /// </summary>
    public virtual void Run(MovementConnection connection, bool WilingToChasePrey)
    {
        if (connection.type == MovementConnection.MovementType.ReachUp)
        {
            // Clearing past connections on a ReachUp means the pathfinder's record of earlier
            // steps starts fresh.
            AI.Pathfinder.pastConnections.Clear();
        }
        if (shortcutDelay < 1 && (connection.type == MovementConnection.MovementType.ShortCut || connection.type == MovementConnection.MovementType.NPCTransportation))
        {
            EnteringPipe(connection);
        }
        else if (inputWithDiagonals.HasValue)
        {
            if (inputWithDiagonals.Value.AnyDirectionalInput)
            {
                // A player-controlled creature ignores the connection and heads 100 units along
                // the stick.
                MoveTowards(Bubble.pos + inputWithDiagonals.Value.analogueDir * 100);
            }
        }
        else if ((!room.PointSubmerged(room.MiddleOfTile(connection.StartTile)) || room.PointSubmerged(room.MiddleOfTile(connection.DestTile))) && (connection.type is MovementConnection.MovementType.OpenDiagonal or MovementConnection.MovementType.ReachOverGap or MovementConnection.MovementType.ReachDown or MovementConnection.MovementType.ReachUp || connection.type == MovementConnection.MovementType.SemiDiagonalReach))
        {
            specialMoveCounter = 40;
            specialMoveDestination = connection.DestTile;
        }
        else
        {
            MovementConnection followedConnection = connection;
            Vector2? followGoal = null;
            if (WilingToChasePrey)
            {
                followGoal = MainBodyChunkOfObject(AI.CurrentPrey.realizedObject).lastLastPos;
                // Chasing targets the prey's position from two ticks ago. The target is dropped
                // when both head and back are far from it, unless both are in water that is not
                // lethal, or when no straight line reaches it.
                if (!Custom.DistLess(Head.pos, followGoal.Value, 40f + Head.rad) && !Custom.DistLess(Back.pos, followGoal.Value, 40f + Back.rad) && (Submersion < 0.5f || AI.CurrentPrey.realizedObject.Submersion < 0.5f || ModManager.MSC && room.waterObject.WaterIsLethal && !abstractCreature.lavaImmune))
                {
                    followGoal = null;
                }
                else if (!CanMoveStraightToGoal(followedConnection.startCoord, room.GetWorldCoordinate(MainBodyChunkOfObject(AI.CurrentPrey.realizedObject).lastLastPos)))
                {
                    followGoal = null;
                }
            }
            if (followGoal == null && IM_FUCKING_STUCK_HELP_ME == 0f)
            {
                // Looks two steps ahead on the path. If the second step comes back to this
                // connection's start, the path is doubling back, and a non-chasing creature sits
                // instead of moving.
                var alternativePathingCon1 = AI.Pathfinder.FollowPath(followedConnection.destinationCoord, false);
                var alternativePathingCon2 = AI.Pathfinder.FollowPath(alternativePathingCon1.destinationCoord, false);
                if (alternativePathingCon2 != default)
                {
                    if (alternativePathingCon2.destinationCoord == connection.startCoord && room.GetTile(connection.DestTile).Terrain != Room.Tile.TerrainType.ShortcutEntrance && !WilingToChasePrey)
                    {
                        sitting = true;
                        return;
                    }
                    else if (CanMoveStraightToGoal(followedConnection.startCoord, AI.Pathfinder.GetDestination))
                    {
                        followedConnection.destinationCoord = AI.Pathfinder.GetDestination;
                    }
                    else if (CanMoveStraightToGoal(followedConnection.startCoord, alternativePathingCon2.destinationCoord))
                    {
                        followedConnection.destinationCoord = alternativePathingCon2.destinationCoord;
                    }
                }
            }

            Vector2 goalPos = followGoal ?? room.MiddleOfTile(followedConnection.destinationCoord);
            travelDir = Vector2.Lerp(travelDir, Custom.DirVec(FrontChunk.pos, goalPos), 0.4f);

            // A change of axis from the last connection counts as a turn and damps front and back
            // velocity while footed or over accessible ground.
            if (lastFollowedConnection != default
                    && (Footing || TileAccessibleAndNotOverAir(FrontChunk.pos, Template))
                    && (connection.startCoord.x != connection.destinationCoord.x && lastFollowedConnection.startCoord.x == lastFollowedConnection.destinationCoord.x
                        || connection.startCoord.y != connection.destinationCoord.y && lastFollowedConnection.startCoord.y == lastFollowedConnection.destinationCoord.y))
            {
                FrontChunk.vel *= 0.925f;
                BackChunk.vel *= 0.875f;
            }
            // Drop connections above y 150 give 15 ticks without footing, so gravity is not offset
            // while falling.
            if (FrontChunk.pos.y > 150f && (connection.type == MovementConnection.MovementType.DropToFloor || connection.type == MovementConnection.MovementType.DropToClimb || connection.type == MovementConnection.MovementType.DropToWater))
            {
                footingCounter = -15;
            }
            MoveTowards(goalPos);
        }
        secondlastFollowedConnection = lastFollowedConnection;
        lastFollowedConnection = connection;
    }

    /// <summary>
    /// Marks the pipe entrance. For NPC transport it also picks where the creature comes out.
    /// </summary>
    public virtual void EnteringPipe(MovementConnection connection)
    {
        enteringShortCut = connection.StartTile;

        if (connection.type != MovementConnection.MovementType.NPCTransportation)
        {
            return;
        }

        if (!inputWithDiagonals.HasValue)
        {
            NPCTransportationDestination = connection.destinationCoord;
        }
        else
        {
            // A player-controlled creature entering a transport pipe exits at a random other
            // transport pipe in the room, or at the connection's own destination when there is no
            // other. If the start tile is not a transport pipe, no destination is set.
            bool GoThroughThisPipe = false;
            List<IntVector2> pipesInThisRoom = new List<IntVector2>();
            ShortcutData[] shorties = room.shortcuts;
            for (int i = 0; i < shorties.Length; i++)
            {
                ShortcutData shortcut = shorties[i];

                if (shortcut.shortCutType == ShortcutData.Type.NPCTransportation && shortcut.StartTile != connection.StartTile)
                {
                    pipesInThisRoom.Add(shortcut.StartTile);
                }

                if (shortcut.shortCutType == ShortcutData.Type.NPCTransportation && shortcut.StartTile == connection.StartTile)
                {
                    GoThroughThisPipe = true;
                }
            }
            if (GoThroughThisPipe)
            {
                if (pipesInThisRoom.Count > 0)
                {
                    RXRandom.Shuffle(pipesInThisRoom);
                    NPCTransportationDestination = room.GetWorldCoordinate(pipesInThisRoom[0]);
                }
                else
                {
                    NPCTransportationDestination = connection.destinationCoord;
                }
            }
        }
    }

    /// <summary>
    /// Pushes the front chunk toward the point and the back slightly away. Speed is scaled by load,
    /// run speed, terrain, water and the stuck factor.
    /// </summary>
    public virtual void MoveTowards(Vector2 moveTo)
    {
        // With health slowdown, a tick is skipped with chance 1 - Lerp(1, health, factor). For
        // example, factor 1 at health 0.6 skips 40% of ticks.
        if (Params.Health_AffectsMovementSpeed > 0f && UnityEngine.Random.value > Mathf.Lerp(1f, BWState.health, Params.Health_AffectsMovementSpeed))
        {
            return;
        }
        Vector2 moveDir = Custom.DirVec(FrontChunk.pos, moveTo);
        if (!Footing)
        {
            moveDir *= 0.3f;
        }

        float gripWeight = Grip?.grabbed?.TotalMass ?? 0f;
        // The load factor is 1 up to ComfyWeightLimit and falls to 0.25 at MaxWeightLimit when not
        // stuck, or less steeply while stuck. Run speed then scales it between 0.5 and 1.
        float speed = Custom.LerpMap(gripWeight, ComfyWeightLimit, MaxWeightLimit, 1f, Mathf.Lerp(0.25f, 1f, IM_FUCKING_STUCK_HELP_ME)) * Mathf.Lerp(0.5f, 1, runSpeed);
        if (IM_FUCKING_STUCK_HELP_ME > 0f)
        {
            speed *= 1f + (IM_FUCKING_STUCK_HELP_ME / 2f);
        }
        speed *= Mathf.Lerp(Params.Movement_LandSpeed, Params.Movement_SwimSpeed, Submersion);
        if (ModManager.MSC && Submersion > 0f && room.waterObject.viscosity > 0f)
        {
            speed *= Mathf.Lerp(1f, 1.5f, room.waterObject.viscosity * Submersion);
        }

        // With solid ground under the back chunk, and a move against the way the head points by
        // more than 5 units, the front chunk gets 1.3×speed away from the move direction and the
        // back 0.5×speed toward it before the normal push.
        if (!MoveBackwards && IsTileSolid(1, 0, -1) && (moveDir.x < -0.5 && Head.pos.x > Back.pos.x + 5f || moveDir.x > 0.5 && Head.pos.x < Back.pos.x - 5f))
        {
            FrontChunk.vel.x -= (moveDir.x < 0 ? -1f : 1f) * 1.3f * speed;
            BackChunk.vel.x += (moveDir.x < 0 ? -1f : 1f) * 0.5f * speed;
        }

        moveDir *= speed * 1.5f;
        FrontChunk.vel += moveDir;
        BackChunk.vel -= moveDir * 0.25f;

        // Falls through platforms only when the target is more than 5 units below the front chunk.
        GoThroughFloors = moveTo.y < FrontChunk.pos.y - 5f;
    }

    /// <summary>
    /// Samples points from the start tile centre toward the goal, one per tile of distance, and
    /// fails on any it cannot traverse. For a distance of 3 it checks fractions 0, 1/3 and 2/3. A
    /// solid goal fails at once.
    /// </summary>
    public virtual bool CanMoveStraightToGoal(WorldCoordinate start, WorldCoordinate goal)
    {
        if (!goal.TileDefined || room.aimap.getAItile(goal).acc >= AItile.Accessibility.Solid)
        {
            return false;
        }

        float distance = start.Tile.FloatDist(goal.Tile);
        var storePos = new Vector2[3];
        storePos[1] = room.MiddleOfTile(start);
        storePos[2] = room.MiddleOfTile(goal);
        for (int i = 0; i < distance; i++)
        {
            storePos[0] = Vector2.Lerp(storePos[1], storePos[2], i / distance);
            if (!CanTraverseOverTile(storePos[0]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Starts the charge with one step and plays a warning rustle that the general tick later
    /// fades.
    /// </summary>
    public virtual void InitiateJump(Vector2 target)
    {
        jump_charge += Params.Jump_ChargeRate;
        jump_aimPos = target;
        warningSound = MakeSound(SoundID.Big_Spider_Jump_Warning_Rustle);
    }

    /// <summary>
    /// Returns false when the windup should stop and true while it is still charging or has just
    /// jumped.
    /// </summary>
    public virtual bool JumpWindup()//chardge
    {
        if (inputWithDiagonals != null)
        {
            if (!CanJump)
            {
                return false;
            }
        }
        else
        {
            // An AI jump needs line of sight to the aim in both the room and the AI.
            if (!CanJump || !room.VisualContact(FrontChunk.pos, jump_aimPos) || !AI.VisualContact(jump_aimPos))
            {
                return false;
            }
            if (Jump_Attacking)
            {
                if (Params.Jump_NeedsPreyVisualForAttacks && (!AI.PreyVisual(0) || AI.CurrentPrey.realizedObject?.room == null || AI.CurrentPrey.realizedObject.room != room))
                {
                    return false;
                }
                // Below this charge level the aim follows the prey. Above it the aim is locked.
                if (jump_charge < Params.Jump_PreJumpTrackingAccuracy)
                {
                    jump_aimPos = MainBodyChunkOfObject(AI.CurrentPrey.realizedObject).pos;
                }
            }
        }

        if (jump_charge < 1)
        {
            return true;
        }

        var WeaverJumpDir = Custom.DirVec(FrontChunk.pos, jump_aimPos);
        if (inputWithDiagonals != null && inputWithDiagonals.Value.AnyDirectionalInput)
        {
            WeaverJumpDir = Custom.DirVec(FrontChunk.pos, FrontChunk.pos + (inputWithDiagonals.Value.analogueDir.normalized * 40f));
        }
        else if (!jump_dodging && inputWithDiagonals == null && AI.CurrentPrey?.realizedObject != null)
        {
            // An AI never leaps at prey it already holds.
            if (Grip?.grabbed != null && Grip.grabbed == AI.CurrentPrey.realizedObject)
            {
                return false;
            }

            if (Params.Jump_NeedsPreyVisualForAttacks)
            {
                var dirToPrey = MainBodyChunkOfObject(AI.CurrentPrey.realizedObject).pos;
                // Far prey has its aim point raised by up to 40, rising from 200 to 400 units
                // away. The range check then shrinks with the angle: facing directly allows 1.25 ×
                // visual radius, perpendicular about 62% of that, and facing away none.
                dirToPrey += new Vector2(0, Mathf.InverseLerp(200f, 400f, Vector2.Distance(FrontChunk.pos, dirToPrey)) * 40f);
                float dot = Vector2.Dot(WeaverJumpDir, Custom.DirVec(FrontChunk.pos, dirToPrey));
                dot = Mathf.Pow((dot + 1f) / 2f, 0.7f);
                if (!Custom.DistLess(FrontChunk.pos, dirToPrey, Template.visualRadius * 1.25f * dot))
                {
                    return false;
                }
            }
        }

        // Jumps partly out of water with open space 20 above head and back get tilted upward. The
        // tilt is 0.2 at 250 units and 0.5 at 750, fading to none for jumps aimed almost straight
        // down.
        if (Submersion < 1f && !room.GetTile(Head.pos + new Vector2(0f, 20f)).Solid && !room.GetTile(Back.pos + new Vector2(0f, 20f)).Solid)
        {
            float vertDirLimit = Custom.LerpMap(Vector2.Distance(FrontChunk.pos, jump_aimPos), 250f, 750f, 0.2f, 0.5f);
            vertDirLimit *= Custom.LerpMap(Vector2.Dot(WeaverJumpDir, new Vector2(0f, 1f)), -0.6f, -1f, 1f, 0f);
            WeaverJumpDir = Vector3.Slerp(WeaverJumpDir, new Vector2(0f, 1f), vertDirLimit);
        }

        if (!jump_dodging)
        {
            Jump(WeaverJumpDir, 1f);
        }
        else
        {
            JumpDodge(WeaverJumpDir, 1f);
        }

        // Opens a short bite window for the flight.
        canBite = 10;
        return true;
    }

    /// <summary>
    /// Launches a jump: halves current velocity, then adds a jump vector of base 24 scaled by
    /// direction, shield bounce, land or water strength and health. It sets cooldowns and clears
    /// footing.
    /// </summary>
    public virtual void Jump(Vector2 jumpDir, float soundVol)
    {
        jump_charge = 0f;
        jump_ing = true;
        MakeSound(SoundID.Drop_Bug_Jump, soundVol);

        // Upward jumps get up to 1.1^1.5 ≈ 1.15× and downward ones 0.9^1.5 ≈ 0.85×. Full bounce
        // shrinks the jump to 75%.
        float inOrOutBuff = Mathf.Pow(Custom.LerpMap(jumpDir.y, -1f, 1f, 0.9f, 1.1f), 1.5f);
        float gravBonus = Mathf.Lerp(1f, 0.75f, BounceFac);
        var jump = jumpDir * 24f * inOrOutBuff * gravBonus;
        jump *= Mathf.Lerp(Params.Jump_Strength, Params.Jump_StrengthInWater, Submersion);
        if (Params.Health_AffectsJumpStrength != 0f)
        {
            // The health factor is √|health| with its sign, blended from 1 by the breed factor and
            // then mapped onto 0.6 to 1. For example, factor 1 at health 0.25 gives 0.8×.
            float healthMod = Mathf.Pow(Mathf.Abs(BWState.health), 0.5f);
            healthMod *= Mathf.Sign(BWState.health);
            healthMod = Mathf.LerpUnclamped(1f, healthMod, Params.Health_AffectsJumpStrength);
            jump *= Mathf.Clamp(Mathf.LerpUnclamped(0.6f, 1f, healthMod), -10f, 10f);
        }

        FrontChunk.vel *= 0.5f;
        BackChunk.vel *= 0.5f;

        FrontChunk.vel += jump;
        // The back gets 75% of the push, so the body stretches along the jump.
        BackChunk.vel += jump * 0.75f;

        if (BWGraphics != null)
        {
            for (int i = 0; i < BWGraphics.legs.GetLength(0); i++)
            {
                for (int j = 0; j < BWGraphics.legs.GetLength(1); j++)
                {
                    BWGraphics.legs[i, j].mode = Limb.Mode.Dangle;
                    // The first two joints of each leg are thrown along the jump and the rest
                    // against it.
                    BWGraphics.legs[i, j].vel += jumpDir * 30 * (j < 2 ? 1f : -1f);
                    BWGraphics.legFooting = new bool[BWGraphics.legs.Length];
                }
            }
        }

        footingCounter = 0;
        specialMoveCounter = 0;
        // Cooldown is the land or underwater base plus Jump_MaxCooldownVariation, and spits are
        // held off for at least Jump_BubblesCooldown.
        jump_cooldown = (Submersion == 1f ? Params.Jump_UnderwaterCooldown : Params.Jump_BaseCooldown) + Params.Jump_MaxCooldownVariation;
        bubble_cooldown = Mathf.Max(bubble_cooldown, Params.Jump_BubblesCooldown);
    }

    /// <summary>
    /// The dodge flag is set after Jump, so it only changes the following ticks: quicker landing
    /// and no mid-air bite scan.
    /// </summary>
    public virtual void JumpDodge(Vector2 jumpDir, float soundVol)
    {
        Jump(jumpDir, soundVol);
        jump_dodging = true;
        if (Params.Dodge_ExtraJumpForce != 0f)
        {
            Head.vel += jumpDir * Params.Dodge_ExtraJumpForce;
            Back.vel += jumpDir * Params.Dodge_ExtraJumpForce;
        }
        if (Params.Dodge_ExtraJumpCooldown > 0)
        {
            jump_cooldown += Params.Dodge_ExtraJumpCooldown;
        }
    }

    /// <summary>
    /// Affects jumping function
    /// </summary>
    public virtual void Jumpdate()
    {
        if (!jump_ing)
        {
            if (jump_time > 0)
            {
                jump_time = 0;
            }
            if (jump_impactBuffer > -1)
            {
                jump_impactBuffer = -1;
            }
            if (jump_cooldown > 0)
            {
                jump_cooldown--;
            }
            if (jump_dodging && jump_charge <= 0f)//this happens very early even though it should happen at the end BUT it is helpful enough that you shouldnt complain
            {
                jump_dodging = false;
            }
        }
        else
        {
            // canBite is topped up by 3 per tick while below 10, so it can reach 12 mid-air.
            jump_time++;
            if (canBite < 10)
            {
                canBite += 3;
            }
            if (jump_impactBuffer > -1)
            {
                jump_impactBuffer--;
            }
            if (Jump_Attacking && AI.CurrentPrey?.realizedObject?.room != null && AI.CurrentPrey.realizedObject.room == room)
            {
                jump_aimPos = MainBodyChunkOfObject(AI.CurrentPrey.realizedObject).lastLastPos;
            }

            // Water gives footing after Lerp(20, 40, BounceFac) ticks, and dodges after a quarter
            // of that. Contact with accessible terrain counts after Lerp(20, 80) ticks, scaled the
            // same way.
            bool footing = Submersion > 0.5f && jump_time > Mathf.Lerp(20f, 40f, BounceFac) * (jump_dodging ? 0.25f : 1f);

            if (!footing && jump_time > Mathf.Lerp(20f, 80f, BounceFac) * (jump_dodging ? 0.25f : 1f))//resting on foot
            {
                for (int i = 0; i < bodyChunks.Length - 1; i++) //"resting" on foot means the weaver ends up slowing down a lot
                {
                    if (bodyChunks[i].ContactPoint != default && TileAccessibleAndNotOverAir(bodyChunks[i].pos, Template))
                    {
                        footing = true;
                        break;
                    }
                    // Being within one tile of climbable terrain counts after Lerp(30, 80,
                    // BounceFac) ticks. This threshold is not shortened for dodges.
                    if (jump_time > Mathf.Lerp(30f,80f,BounceFac) && DistToNearbyClimbableTerrain(bodyChunks[i].pos) <= 1)
                    {
                        footing = true;
                        break;
                    }
                }
            }

            if (footing)
            {
                footingCounter++;
            }
            else
            {
                footingCounter = 0;
            }

            if (jump_aimPos != default(Vector2))
            {
                // Steering force is Jump_TrackingSpeed × BounceFac, down to 70% in water. Without
                // a shield the force is zero even in the first 20 ticks.
                if (BounceFac > 0f || jump_time < 20)
                {
                    float jumpTrackingSpeed = Params.Jump_TrackingSpeed * BounceFac;
                    if (Submersion > 0f)
                    {
                        jumpTrackingSpeed *= Mathf.Lerp(1f, 0.7f, Submersion);
                    }

                    Vector2 dir = inputWithDiagonals != null ? inputWithDiagonals.Value.analogueDir : Custom.DirVec(FrontChunk.pos, jump_aimPos);

                    FrontChunk.vel += dir * (jumpTrackingSpeed);
                    BackChunk.vel -= dir * (jumpTrackingSpeed * 0.5f);
                }

                if (BWGraphics != null)
                {

                    for (int i = 0; i < BWGraphics.legs.GetLength(0); i++)
                    {
                        for (int j = 0; j < BWGraphics.legs.GetLength(1) / 2; j++)
                        {

                            BWGraphics.legs[i, j].mode = Limb.Mode.Dangle;

                            BWGraphics.legFlips[i, j, 0] = i == 0 ? -1f : 1f;

                            BWGraphics.legs[i, j].vel += (Vector2)Vector3.Slerp(Custom.DirVec(FrontChunk.pos, jump_aimPos), Custom.PerpendicularVector(FrontChunk.pos, jump_aimPos) * (i == 0 ? -1f : 1f), j == 0 ? 0.1f : 0.5f) * 3;
                        }
                    }
                }
            }


            bool grabbed = false;
            // Dodges never bite. The scan checks the creature's own collision layer only with
            // extra reach, using the head radius there and 3 head radii on other layers.
            if (Grip == null && !jump_dodging)
            {
                for (int i = 0; i < room.physicalObjects.Length; i++)
                {
                    if (i != collisionLayer || Params.Bite_ExtraReach > 0f)
                    {
                        float biteRange = i == collisionLayer ? Head.rad : Head.rad * 3;
                        for (int j = 0; j < room.physicalObjects[i].Count; j++)
                        {
                            if (IgnoreForBiting(room.physicalObjects[i][j]))
                            {
                                continue;
                            }
                            PhysicalObject physicalObject = room.physicalObjects[i][j];
                            foreach (BodyChunk chunk in physicalObject.bodyChunks)
                            {
                                // Reach is measured from a point two head radii ahead along the
                                // head's velocity.
                                if (Custom.DistLess(Head.pos + Head.vel.normalized * Head.rad * 2f, chunk.pos, chunk.rad + biteRange + Params.Bite_ExtraReach))
                                {
                                    bool giveImpBuffer = false;
                                    // Unwanted objects are slashed: creatures take bite damage,
                                    // other objects are nudged by up to 10, and the head rebounds
                                    // at 50% to 75% of its speed.
                                    if (!AI.WantsToGrab(physicalObject.abstractPhysicalObject))
                                    {
                                        jump_impactBuffer = 10;
                                        giveImpBuffer = true;
                                        Vector2 recoil = Custom.DirVec(chunk.pos, Head.pos) * 4f;
                                        MakeSound(SoundID.Big_Spider_Slash_Creature);
                                        if (physicalObject is Creature otherCreature)
                                        {
                                            otherCreature.Violence(Head, -recoil, chunk, null, Creature.DamageType.Bite, Params.Bite_Damage, Params.Bite_Stun);
                                        }
                                        else
                                        {
                                            chunk.vel += Vector2.ClampMagnitude(-recoil / chunk.mass, 10f);
                                        }
                                        Head.vel = recoil.normalized * Head.vel.magnitude * UnityEngine.Random.Range(0.5f, 0.75f);
                                    }
                                    else if (!StandardGrab(chunk, Head.vel))
                                    {
                                        jump_impactBuffer = 10;
                                        giveImpBuffer = true;
                                    }
                                    else
                                    {
                                        jump_impactBuffer = 20;
                                    }
                                    // Hitting without holding opens a closed seed cob. In MSC
                                    // blizzard rooms, hits under speed 20 instead spawn food with
                                    // a chance rising with the cob's freezing counter.
                                    if (giveImpBuffer && physicalObject is SeedCob cob && !cob.AbstractCob.opened)
                                    {
                                        if (ModManager.MSC && room.roomSettings.DangerType == MoreSlugcatsEnums.RoomRainDangerType.Blizzard && Head.vel.magnitude < 20f)
                                        {
                                            if (UnityEngine.Random.Range(0.5f, 0.8f) < cob.freezingCounter)
                                            {
                                                cob.spawnUtilityFoods();
                                            }
                                        }
                                        else
                                        {
                                            cob.Open();
                                        }
                                    }
                                    // Any contact counts as handled, whether or not a grasp was
                                    // made, and ends the jump below.
                                    canBite = 0;
                                    biteCooldown = 40;
                                    grabbed = true;
                                    break;
                                }
                            }
                            if (grabbed)
                            {
                                break;
                            }
                        }
                        if (grabbed)
                        {
                            break;
                        }
                    }
                }
            }
            // The jump ends on contact, on regaining footing, when the impact buffer reaches 0, or
            // past Jump_MaxDuration ticks.
            if (grabbed || Footing || jump_impactBuffer == 0 || jump_time > Params.Jump_MaxDuration)
            {
                jump_ing = false;
            }
        }
    }

    public virtual void InitiateSpit(int BubblesToSpit, BodyChunk targetChunk)
    {
        // A small non-zero charge marks the volley as started.
        bubble_charge = 0.01f;
        bubbles_toSpit = BubblesToSpit;
        warningSound = MakeSound(SoundID.Big_Spider_Jump_Warning_Rustle);
        bubbles_targetChunk = targetChunk;
    }

    public virtual void BubbleSpitUpdate()
    {
        if (bubbles_toSpit < 1)
        {
            if (bubble_counter > 0)
            {
                bubble_counter = 0;
            }
            if (bubble_cooldown > 0)
            {
                bubble_cooldown--;
            }
            if (bubble_charge > 0f)
            {
                bubble_charge = 0f;
            }
            if (bubbles_targetChunk != null)
            {
                bubbles_targetChunk = null;
            }
        }
        else
        {
            // The volley aborts when spitting becomes impossible, the target chunk leaves the
            // room, the head enters a corridor tile, or sight is lost before the first bubble. An
            // abort costs Bubbles_InterruptCooldown.
            if (!CanSpit || bubbles_targetChunk?.owner?.room == null || bubbles_targetChunk.owner.room != room || room.aimap.getAItile(Head.pos).acc == AItile.Accessibility.Corridor || bubble_counter < 1 && !AI.VisualContact(bubbles_targetChunk))
            {
                bubble_charge = 0f;
                bubble_counter = 0;
                bubbles_toSpit = 0;
                bubble_cooldown = Params.Bubbles_InterruptCooldown;
                bubbles_targetChunk = null;
            }
            else
            {
                float chargeRate = Params.Bubbles_ChargeRate;
                if (bubble_counter > 0 && Params.Bubbles_ChargeRateMultiplierAfterFirstBubble != 0f)
                {
                    chargeRate *= Params.Bubbles_ChargeRateMultiplierAfterFirstBubble;
                }
                // Health slowdown maps onto 0.2 to 1. For example, factor 1 at health 0.5 charges
                // at 0.6×.
                if (Params.Health_AffectsSpitChargeRate > 0f)
                {
                    float healthMod = Mathf.Lerp(1f, BWState.health, Params.Health_AffectsSpitChargeRate);
                    chargeRate *= Mathf.Lerp(0.2f, 1f, healthMod);
                }

                bubble_charge += chargeRate;
                if (bubble_charge >= 1f)
                {
                    // A target of its own head means spitting straight along the body.
                    Vector2 dirAtWisp = bubbles_targetChunk == Head ? BodyDir : Custom.DirVec(Head.pos, bubbles_targetChunk.pos);

                    SpitBubble(dirAtWisp, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Fires one bubble. It stalls movement, builds and adds an ImpactBubble creature, drains the
    /// shield through a harmless self-hit, and ends the volley when its count is reached.
    /// </summary>
    public virtual void SpitBubble(Vector2 spitDir, float volMult)
    {
        bubble_charge = 0f;

        if (Footing)
        {
            Head.vel = default;
            Back.vel = default;
        }
        runSpeed = 0f;
        speedBoost = -20;
        Vector2 spitForceDir = spitDir * UnityEngine.Random.Range(5f, 7f);
        spitForceDir += Custom.RNV() * UnityEngine.Random.value * Params.Bubbles_SpitDirVariance;
        // In air an upward spit gains up to 2 extra lift. Under water a downward spit is pushed
        // down by up to 2. The vertical part is then scaled 0.8× to 1.2× by aim.
        spitForceDir.y += 2f * Mathf.Lerp(Mathf.InverseLerp(-1f, 1f, spitDir.y), -Mathf.InverseLerp(1f, -1f, spitDir.y), Submersion);
        spitForceDir.y *= Custom.LerpMap(spitDir.y, -1, 1, 0.8f, 1.2f);

        // Float Random.Range with variation + 1 as the top gives a radius up to Bubbles_Radius +
        // Bubbles_RadiusVariation + 1.
        float radius = Params.Bubbles_Radius + UnityEngine.Random.Range(0f, Params.Bubbles_RadiusVariation + 1);
        AbstractCreature impactBubbo = new AbstractCreature(room.world, StaticWorld.GetCreatureTemplate(BWEnums.CreatureType.ImpactBubble), null, abstractCreature.pos, room.game.GetNewID());
        ImpactBubbleState spitBubState = (ImpactBubbleState)impactBubbo.state;
        spitBubState.sapphiric = SapphiricWeaver;
        spitBubState.MaxRadius = radius;
        spitBubState.damaging = !Params.Bubbles_Ensnare;
        // Only the first Bubbles_AmountOfBouncers shots of a volley bounce. Ensnaring breeds spit
        // non-damaging bubbles.
        spitBubState.bounces = bubble_counter < Params.Bubbles_AmountOfBouncers;
        spitBubState.color = DefaultBubbleColor;
        spitBubState.cold = Winterized;
        spitBubState.voided = Voided;
        spitBubState.colorAffectedByWater = Params.Shield_ColorAffectedByWater;

        impactBubbo.realizedObject = new ImpactBubble(impactBubbo, VisionPoint + spitDir * Head.rad, spitForceDir, Head, Params.Bubbles_Lifetime + UnityEngine.Random.Range(0, Params.Bubbles_LifetimeVariation));
        ((impactBubbo.realizedObject as ImpactBubble).Bubble).rad = radius;

        room.AddObject(impactBubbo.realizedObject);

        if (BWGraphics != null)
        {
            for (int i = 0; i < BWGraphics.scales.Length; i++)
            {
                for (int j = 0; j < BWGraphics.scales[i].GetLength(0); j++)
                {
                    BWGraphics.scales[i][j, 2] += Custom.DirVec(Bubble.pos, BWGraphics.scales[i][j, 0]) * (j + 5f);
                }
            }
        }

        // The shot's cost goes through BubbleViolence as damage to the own shield, flagged
        // harmless so a resulting pop does not hurt nearby creatures.
        BubbleViolence(Head, spitDir, Params.Shield_Element ?? DamageType.None, Params.Bubbles_ShieldDrainPerShot, 0f, true);

        bubble_counter++;
        // The volley also ends early when a draining shot empties the shield. Ending sets the spit
        // cooldown and holds jumps off for at least Bubbles_JumpCooldown plus variation.
        if (bubble_counter >= bubbles_toSpit || Params.Bubbles_ShieldDrainPerShot > 0f && shield_Amount <= 0f)
        {
            bubbles_toSpit = 0;
            bubble_cooldown = Params.Bubbles_BaseCooldown + UnityEngine.Random.Range(0, Params.Bubbles_CooldownVariation + 1);
            jump_cooldown = Mathf.Max(jump_cooldown, Params.Bubbles_JumpCooldown + Params.Jump_MaxCooldownVariation);
        }
    }

    /// <summary>
    /// Handles the first reachable object and returns. Objects are found with the same reach rules
    /// as the mid-air scan.
    /// </summary>
    public virtual void TryGrabNearbyObjects()
    {
        bool grabbed = false;
        float biteRange;
        for (int i = 0; i < room.physicalObjects.Length; i++)
        {
            if (i != collisionLayer || Params.Bite_ExtraReach > 0f)
            {
                biteRange = i == collisionLayer ? Head.rad : Head.rad * 3;
                for (int j = 0; j < room.physicalObjects[i].Count; j++)
                {
                    if (IgnoreForBiting(room.physicalObjects[i][j]))
                    {
                        continue;
                    }
                    PhysicalObject physicalObject = room.physicalObjects[i][j];
                    foreach (BodyChunk chunk in physicalObject.bodyChunks)
                    {
                        if (Custom.DistLess(Head.pos + Head.vel.normalized * Head.rad * 2f, chunk.pos, chunk.rad + biteRange + Params.Bite_ExtraReach))
                        {
                            // An AI that cannot bite yet builds canBite by 2 per tick. Its
                            // mandibles charge only against non-creatures or dead creatures, then
                            // scanning stops.
                            if (!CanBite && !inputWithDiagonals.HasValue)
                            {
                                canBite += 2;
                                if (mandibleCharge < 1f && (physicalObject is not Creature creature || creature.dead))
                                {
                                    float chargeRate = bubbles_toSpit < 1 ? 1f / Params.Jump_ChargeRate : Params.Bubbles_ChargeRate / Mathf.Pow(Params.Bubbles_ChargeRate, 2f);
                                    mandibleCharge = Mathf.Clamp01(mandibleCharge + 1f / chargeRate);
                                }
                                grabbed = true;
                                break;
                            }
                            if (!AI.WantsToGrab(physicalObject.abstractPhysicalObject))
                            {
                                Vector2 recoil = Custom.DirVec(chunk.pos, Head.pos) * 4f;
                                MakeSound(SoundID.Big_Spider_Slash_Creature);
                                if (physicalObject is Creature otherCreature)
                                {
                                    otherCreature.Violence(Head, -recoil, chunk, null, Creature.DamageType.Bite, Params.Bite_Damage, Params.Bite_Stun);
                                }
                                else
                                {
                                    chunk.vel += Vector2.ClampMagnitude(-recoil / chunk.mass, 10f);
                                }
                                Head.vel = recoil.normalized * Head.vel.magnitude * UnityEngine.Random.Range(0.5f, 0.75f);
                            }
                            else if (!StandardGrab(chunk, Head.vel))
                            {
                                Vector2 recoil = Custom.DirVec(chunk.pos, Head.pos) * 4f;
                                Head.vel = recoil.normalized * Head.vel.magnitude * UnityEngine.Random.Range(0.5f, 0.75f);
                            }
                            canBite = 0;
                            biteCooldown = 30;
                            grabbed = true;
                            break;
                        }
                    }
                    if (grabbed)
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Objects the AI does not want are skipped for AI control, and for players too when some AI
    /// tracker follows them. Players in shortcut delay are always skipped.
    /// </summary>
    public virtual bool IgnoreForBiting(PhysicalObject obj)
    {
        if (obj == null || obj == this)
        {
            return true;
        }
        if (!AI.WantsToGrab(obj.abstractPhysicalObject) && (inputWithDiagonals == null || AI?.TrackerUsedForEntity(obj.abstractPhysicalObject) != null))
        {
            return true;
        }
        if (obj is Player player && player.shortcutDelay > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tries to grasp the chunk with slot 0 and hits it either way. A grab halves bite damage and
    /// stun, with player stun capped at 30 instead of halved when above 30.
    /// </summary>
    public virtual bool StandardGrab(BodyChunk chunk, Vector2 vel)
    {
        bool grabbed = Grab(chunk.owner, 0, chunk.index, Grasp.Shareability.CanOnlyShareWithNonExclusive, Params.Bite_Dominance, Params.Bite_OverpowerRivalGrabs, true);

        if (grabbed)
        {
            MakeSound(SoundID.Big_Spider_Grab_Creature, 0.8f);
        }
        else
        {
            Head.vel *= -0.8f;
            Back.vel *= -0.4f;
        }

        MakeSound(SoundID.Big_Spider_Slash_Creature);

        if (chunk.owner is Creature target)
        {
            var dmg_stun_mult = new float[] { Params.Bite_Damage, Params.Bite_Stun };
            if (grabbed)
            {
                dmg_stun_mult[0] *= 0.5f;
                // For example, stun 50 becomes 30 for players and 25 for others, while stun 20
                // becomes 10 for both.
                if (chunk.owner is Player && dmg_stun_mult[1] > 30f)
                {
                    dmg_stun_mult[1] = 30f;
                }
                else
                {
                    dmg_stun_mult[1] *= 0.5f;
                }
            }
            target.Violence(Head, vel, chunk, null, BiteDmgType, dmg_stun_mult[0], dmg_stun_mult[1]);
        }
        else
        {
            chunk.vel += Vector2.ClampMagnitude(vel / chunk.mass, 10f);
        }

        if (room != null)
        {
            // Spark count rises from 0 to 8 as impact speed goes from 6 to 18, plus 2 to 4 more.
            int sparkCount = (int)Custom.LerpMap(vel.magnitude, 6f, 18f, 0f, 8f) + UnityEngine.Random.Range(2, 5);
            for (int i = sparkCount; i > 0; i--)
            {
                room.AddObject(new Spark(VisionPoint, BodyDir * 8 + Custom.RNV() * UnityEngine.Random.Range(2f, 4f), AccentColor, null, 30, 60));
            }
        }
        return grabbed;
    }

    /// <summary>
    /// Holds the gripped chunk just ahead of the head each tick. It drops it when the AI stops
    /// wanting it or it drifts too far, and drags objects over MaxWeightLimit.
    /// </summary>
    public virtual void CarryObject(bool eu)
    {
        // The AI drops an item it no longer wants, checked every tick when the grasp is empty and
        // otherwise on 2.5% of ticks.
        if (!inputWithDiagonals.HasValue && (Grip?.grabbed == null || UnityEngine.Random.value < 0.025f) && !AI.WantsToGrab(Grip?.grabbed?.abstractPhysicalObject))
        {
            LoseAllGrasps();
            return;
        }
        PhysicalObject grabbedObj = Grip.grabbed;
        BodyChunk chunk = grabbedObj.bodyChunks[Grip.chunkGrabbed];
        float distance = Head.rad + chunk.rad;

        if (grabbedObj.TotalMass > MaxWeightLimit)
        {
            // Objects over MaxWeightLimit are not moved directly. Head and chunk close the gap by
            // mass share times 0.2 (less while stuck), and the chunk takes the rest.
            var dir = Custom.DirVec(chunk.pos, Head.pos) * (distance - Vector2.Distance(chunk.pos, Head.pos));
            float headShare = chunk.mass / (Head.mass + chunk.mass);
            headShare *= Mathf.InverseLerp(ComfyWeightLimit, MaxWeightLimit, grabbedObj.TotalMass);
            headShare *= .2f * (1f - IM_FUCKING_STUCK_HELP_ME);
            Head.pos += dir * headShare;
            Head.vel += dir * headShare;
            chunk.pos -= dir * (1f - headShare);
            chunk.vel -= dir * (1f - headShare);
        }

        Vector2 outSpawn = Head.pos + BodyDir * distance;

        chunk.vel = Head.vel;
        // Outside a shortcut, anything more than 100 units plus its radius from the hold point is
        // dropped.
        if (enteringShortCut == null && !Custom.DistLess(outSpawn, chunk.pos, 100f + chunk.rad))
        {
            LoseAllGrasps();
            return;
        }
        else if (grabbedObj.TotalMass <= MaxWeightLimit)
        {
            chunk.MoveFromOutsideMyUpdate(eu, outSpawn);
        }

        // Re-checked because the move above can end the grasp.
        if (Grip == null)
        {
            return;
        }

        grabbedObj.PushOutOf(Head.pos, Head.rad, Grip.chunkGrabbed);
        grabbedObj.PushOutOf(Back.pos, Back.rad, Grip.chunkGrabbed);

        if (grabbedObj is WaterNut nut)
        {
            // A held water nut swells after its counter drops below 5. The swollen copy takes its
            // position, velocity and freshness, and is grabbed by the same chunk index.
            nut.swellCounter--;
            if (nut.swellCounter < 5)
            {
                nut.AbstrNut.swollen = true;
                room.PlaySound(SoundID.Water_Nut_Swell, nut.firstChunk.pos);
                SwollenWaterNut swollenWaterNut = new SwollenWaterNut(nut.AbstrNut)
                {
                    plop = 0.01f,
                    lastPlop = 0f,
                    rotation = nut.rotation,
                    lastRotation = nut.lastRotation,
                    addAbstractEntity = true
                };
                room.AddObject(swollenWaterNut);
                swollenWaterNut.firstChunk.HardSetPosition(nut.firstChunk.pos);
                swollenWaterNut.AbstrConsumable.isFresh = nut.AbstrNut.isFresh;
                swollenWaterNut.firstChunk.vel = nut.firstChunk.vel;
                nut.Destroy();
                ReleaseGrasp(0);
                Grab(swollenWaterNut, 0, chunk.index, Grasp.Shareability.CanOnlyShareWithNonExclusive, Params.Bite_Dominance, Params.Bite_OverpowerRivalGrabs, true);
            }
        }
    }

    /// <summary>
    /// Reacts to theft with a jolt and a head turn, raises fear of the thief halfway toward 1, and
    /// reports the theft to every weaver AI in the room.
    /// </summary>
    public override void GrabbedObjectSnatched(PhysicalObject grabbedObject, Creature thief)
    {
        Back.pos += Custom.RNV() * 4;
        Head.vel += Custom.DirVec(Head.pos, thief.DangerPos) * 10f;
        if (BWGraphics != null)
        {
            for (int l = 0; l < BWGraphics.legs.GetLength(0); l++)
            {
                for (int m = 0; m < BWGraphics.legs.GetLength(1); m++)
                {
                    BWGraphics.legs[l, m].pos = Vector2.Lerp(BWGraphics.legs[l, m].pos, Head.pos, UnityEngine.Random.value);
                }
            }
        }

        if (AI != null)
        {
            var relationship = SocialMemory.GetOrInitiateRelationship(thief.abstractCreature.ID);
            // For example, fear 0.2 rises by 0.4.
            relationship.InfluenceTempFear((1f - relationship.tempFear) / 2);
        }

        for (int i = 0; i < room.abstractRoom.creatures.Count; i++)
        {
            var ai = room.abstractRoom.creatures[i]?.abstractAI?.RealAI;

            if (ai != null && ai is WeaverAI weaverAI)
            {
                weaverAI.SocialEvent(SocialEventRecognizer.EventID.Theft, thief, this, grabbedObject);
            }
        }
    }

    /// <summary>
    /// A counter-bite at half damage and stun that knocks the head back by 8 and sets a 20-tick
    /// cooldown.
    /// </summary>
    public virtual void GetThisShitOffMe(Creature target, BodyChunk chunk)
    {
        biteCooldown = 20;
        target.Violence(Head, Custom.DirVec(Head.pos, chunk.pos) * 8f, chunk, null, BiteDmgType, Params.Bite_Damage / 2f, Params.Bite_Stun / 2f);
        Head.vel += Custom.DirVec(chunk.pos, Head.pos) * 8f;
        MakeSound(SoundID.Big_Spider_Slash_Creature);
        if (room != null && room.BeingViewed)
        {
            for (int k = UnityEngine.Random.Range(3, 7); k > 0; k--)
            {
                room.AddObject(new Spark(VisionPoint, Custom.DirVec(VisionPoint, chunk.pos) * 6f + Custom.RNV() * UnityEngine.Random.Range(1.5f, 3f), AccentColor, null, 10, 40));
            }
        }
    }

    /// <summary>
    /// An active shield refuses any non-Pack grabber. The grabber's nearest chunk is hit through
    /// the shield and shoved.
    /// </summary>
    public override bool CanBeGrabbed(Creature grabber)
    {
        if (shield_Active && AI.ObjectRelationship(grabber?.abstractCreature).type != CreatureTemplate.Relationship.Type.Pack)
        {
            BodyChunk grabberBodyChunk = grabber.firstChunk;
            float bodyChunkDist = Vector2.Distance(Bubble.pos, grabberBodyChunk.pos);

            for (int i = 1; i < grabber.bodyChunks.Length; i++)
            {
                float newChunkDist = Vector2.Distance(Bubble.pos, grabber.bodyChunks[i].pos);
                if (newChunkDist < bodyChunkDist)
                {
                    bodyChunkDist = newChunkDist;
                    grabberBodyChunk = grabber.bodyChunks[i];
                }
            }

            // Grabbers at least as heavy as this creature get full force. Lighter ones scale down
            // linearly, for example half the mass gives 0.5.
            float concussionMultiplier = Mathf.InverseLerp(0, TotalMass, grabber.TotalMass);
            BubbleViolence(grabberBodyChunk, grabberBodyChunk.vel * concussionMultiplier, DamageType.Blunt, 0.3f * concussionMultiplier, 30 * concussionMultiplier, false);
            grabberBodyChunk.vel *= 0.5f;
            // The chunk is slowed by half, then given 2 × bounce × its speed along the
            // bubble-to-chunk line with a negative sign.
            grabberBodyChunk.vel += Custom.DirVec(Bubble.pos, grabberBodyChunk.pos) * grabberBodyChunk.vel.magnitude * -bounce * 2;
            return false;
        }

        return base.CanBeGrabbed(grabber);
    }

    /// <summary>
    /// Routes hits through the shield when it is active, adjusts damage for held attackers and
    /// facestabs, extends rival cooldowns, and finally divides damage and stun by the breed
    /// multipliers before the base call.
    /// </summary>
    public override void Violence(BodyChunk source, Vector2? dirAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, DamageType type, float damage, float stunBonus)//touch issue and combat override
    {
        // A tracked weapon that already struck the shield this flight is ignored entirely. A new
        // hit on an active shield is recorded along with its momentum.
        if (source?.owner != null && source.owner is Weapon weapon && CWT.WeaponData.TryGetValue(weapon, out CWT.WeaponInfo weaponInfo))
        {
            if (weaponInfo.BubblesHitDuringFlight.Contains(this))
            {
                return;
            }
            if (shield_Active)
            {
                weaponInfo.BubblesHitDuringFlight.Add(this);
                weaponInfo.velOnBubbleHit = dirAndMomentum ?? Vector2.zero;
            }
        }

        if (!shield_Active)
        {
            if (!dead && (damage > 0.1f || stunBonus > 20f))
            {
                if (UnityEngine.Random.value < Custom.LerpMap(damage, 0.3f, 3f, 0.4f, 0.9f))
                {
                    MakeSound(SoundID.Big_Spider_Take_Damage);
                }
                MakeSound(SoundID.Big_Spider_Death_Rustle);
            }

            // Damage from the held object, or from a weapon it threw, is cut to a third.
            if (source?.owner != null && (Grip?.grabbed != null && (source.owner == Grip.grabbed || source.owner is Weapon w && w.thrownBy != null && w.thrownBy == Grip.grabbed)))
            {
                damage *= 1f / 3f;
            }
            else if (Params.Damage_FacestabVulnerability != 1f && hitChunk == Head && dirAndMomentum.HasValue && dirAndMomentum.Value != default && Vector2.Dot(dirAndMomentum.Value, BodyDir) > 1f / 3f)
            {
                damage *= Params.Damage_FacestabVulnerability;
                stunBonus *= Params.Damage_FacestabVulnerability;
            }
        }
        else
        {
            // The bubble takes the full raw hit first. Then the piercing table's damage (column 0)
            // and stun (column 1) factors decide what reaches the body, and a non-positive entry
            // blocks it.
            hitChunk = Bubble;

            BubbleViolence(source, dirAndMomentum ?? Vector2.zero, type, damage, stunBonus);

            if (Params.Shield_DamageTypesThatPierce[type.Index, 0] > 0f)
            {
                damage *= Params.Shield_DamageTypesThatPierce[type.Index, 0];
            }
            else
            {
                damage = 0;
            }

            if (Params.Shield_DamageTypesThatPierce[type.Index, 1] > 0f)
            {
                stunBonus *= Params.Shield_DamageTypesThatPierce[type.Index, 1];
            }
            else
            {
                stunBonus = 0;
            }

            if (source?.owner != null && source.owner is Weapon)
            {
                // Weapons hitting the shield have their velocity reversed.
                source.vel *= -1;
            }
            if (shield_CanRegen)
            {
                shield_CanRegen = false;
            }
        }

        if (source?.owner != null)
        {
            Creature creaturePerp = null;

            if (source.owner is Creature creature)
            {
                creaturePerp = creature;
            }
            else if (source.owner is Weapon thrownWeapon && thrownWeapon.thrownBy != null)
            {
                creaturePerp = thrownWeapon.thrownBy;
            }

            // A hit from an aggressive rival, or from its thrown weapon, extends that rival's stop
            // counter by 400 × damage × Lerp(2, 1, health), clamped to 0 to 1200. For example,
            // damage 1 at health 0.5 adds 600.
            if (creaturePerp != null && AI.relationshipTracker.relationships.Count > 0 && AI.StaticRelationship(creaturePerp.abstractCreature).type == CreatureTemplate.Relationship.Type.AgressiveRival)
            {
                for (int j = 0; j < AI.relationshipTracker.relationships.Count; j++)
                {
                    var trackedReal = AI.relationshipTracker.relationships[j];
                    if (trackedReal.trackerRep.representedCreature != null && trackedReal.trackerRep.representedCreature == creaturePerp.abstractCreature && trackedReal.state is BWTrackCreatureState wState)
                    {
                        float time = 400 * damage * Mathf.Lerp(2f, 1f, BWState.ClampedHealth);
                        wState.rivalStopCounter = (int)Mathf.Clamp(wState.rivalStopCounter + time, 0, 1200);
                        break;
                    }
                }
            }
        }

        damage /= Params.Health_Multiplier;
        stunBonus /= Params.Stun_Multiplier;

        base.Violence(source, dirAndMomentum, hitChunk, hitAppendage, type, damage, stunBonus);
    }

    /// <summary>
    /// Converts a hit into shield loss and pop pressure, then plays effects. A pop triggers
    /// PopBubbleShield, and a non-popping loss puffs air or stun onto nearby objects scaled by the
    /// amount lost.
    /// </summary>
    public virtual void BubbleViolence(BodyChunk source, Vector2 dirAndMomentum, DamageType type, float damage, float stunBonus, bool HarmlessPop = false)
    {
        // Damage is in units of shield health. A breed with no shield health gets float.MaxValue,
        // which empties the shield in one hit.
        if (Params.Shield_Health > 0f)
        {
            damage /= Params.Shield_Health;
        }
        else
        {
            damage = float.MaxValue;
        }
        if (Params.Shield_StunResistance > 0f)
        {
            stunBonus /= Params.Shield_StunResistance;
        }

        float typeMult = Params.Shield_DamageTypeMultipliers[type.Index];
        if (typeMult > 0f)
        {
            damage *= typeMult;
            stunBonus *= typeMult;
        }
        // Absorbing shields gain size from hits of their own element, or from any hit when they
        // have no element.
        if (Params.Shield_DamageAbsorption && (ShieldDmgType == null || ShieldDmgType == type))
        {
            damage *= -1f;
        }

        if (source?.owner != null && source.owner is MoreSlugcats.Bullet)
        {
            damage /= 4f;
            stunBonus /= 4f;
        }

        // Stun is divided by 75, then scaled 1× to 3× as momentum goes from 6 to 30.
        stunBonus /= 75f;
        if (dirAndMomentum != default)
        {
            stunBonus *= Custom.LerpMap(dirAndMomentum.magnitude, 6f, 30f, 1f, 3f);
        }

        bool hasToBePopped = shield_Amount <= 0;
        float sizeAtMoment = shield_Amount;
        // Pressure gains Lerp(1, stun, size): a full shield adds the stun value and an empty one
        // adds 1. For example, three stun-0.4 hits on a full shield within a short span reach 1
        // and pop it.
        shield_Pop = Mathf.Clamp01(shield_Pop + Mathf.Lerp(1.0f, stunBonus, shield_Amount));
        // A shield that was already empty at the hit does not pop again.
        bool shouldPop = !hasToBePopped && shield_Pop == 1f;
        BWState.bubbleSize = shouldPop ? 0 : Mathf.Clamp01(BWState.bubbleSize - damage);
        // After this, sizeAtMoment holds the amount lost in this hit, negative when absorbed.
        // Pitch, particle spread and the non-pop effects below use it.
        sizeAtMoment -= shield_Amount;

        if (!shouldPop && sizeAtMoment > 0f)
        {
            shouldPop = !hasToBePopped && shield_Amount <= 0f;
        }

        if (BWGraphics != null)
        {
            BWGraphics.Boioioing(source, dirAndMomentum * (1 + stunBonus) * 3);
        }

        if (room == null)
        {
            return;
        }

        if (damage < 0f) damage *= -1f;

        room.PlaySound(SoundID.Swollen_Water_Nut_Terrain_Impact, Bubble, false, (shouldPop ? 1f : 2f) + Mathf.Min(1f, dirAndMomentum.magnitude / 10f), 1.5f - (0.75f * sizeAtMoment));

        if (room.BeingViewed)
        {
            // Between 2 and 12 particles, plus 8 on a pop. They become air bubbles where they
            // would land in water and drops elsewhere.
            int particleCount = (int)Mathf.Clamp(damage * 10f, 2f, 12f);
            if (shouldPop) particleCount += 8;
            var ofsPos = source != null ? Vector2.Lerp(Bubble.pos, source.pos, 0.5f) : Bubble.pos;
            while (particleCount > 0)
            {
                particleCount--;
                Vector2 particlePos = Bubble.pos + Custom.RNV() * Mathf.Pow(UnityEngine.Random.value, .7f) * Bubble.rad * 3;
                particlePos = Vector2.Lerp(particlePos, ofsPos, UnityEngine.Random.value * .5f);
                Vector2 particleVel = Custom.DirVec(ofsPos, particlePos) * dirAndMomentum.magnitude * UnityEngine.Random.Range(0.7f, 1.3f) * 2f;
                particleVel *= Custom.LerpMap(Custom.Dist(ofsPos, particlePos), 0f, Bubble.rad * 3f, 1f, 0.2f);
                if (room.PointSubmerged(particlePos + particleVel))
                {
                    EmitBubble(particlePos, particleVel.magnitude * UnityEngine.Random.Range(.7f, 1.3f));
                }
                else
                {
                    WaterDrop(particlePos, particleVel);
                }
            }
        }

        if (shouldPop)
        {
            if (Winterized)
            {
                room.PlaySound(SoundID.Coral_Circuit_Break, Bubble, false, 1f, 2f - (0.75f * sizeAtMoment));
            }
            if (Voided)
            {
                room.PlaySound(SoundID.Firecracker_Bang, Bubble, false, 1f, 1f - (0.5f * sizeAtMoment));
            }
            if (!Winterized && !Voided)
            {
                room.PlaySound(SoundID.Water_Nut_Swell, Bubble, false, 2.25f, 1.5f - (0.75f * sizeAtMoment));
            }
            PopBubbleShield(HarmlessPop, sizeAtMoment);
        }
        else 
        {
            for (int i = 0; i < room.physicalObjects.Length; i++)
            {
                for (int j = 0; j < room.physicalObjects[i].Count; j++)
                {
                    if (room.physicalObjects[i][j] == null || room.physicalObjects[i][j] == this)
                    {
                        continue;
                    }
                    foreach (BodyChunk chunk in room.physicalObjects[i][j].bodyChunks)
                    {
                        float bubbleRange = Mathf.Lerp(Bubble.rad, Shield_MaxRadius, 0.2f) * 10f;
                        bubbleRange *= 1f + chunk.submersion * Bubble.submersion * 2;
                        bubbleRange += chunk.rad + Bubble.rad;
                        // The range is scaled by the amount lost, so a hit that removed nothing
                        // reaches no one. Each object is handled once, at its first chunk in
                        // range.
                        bubbleRange *= sizeAtMoment;
                        if (!Custom.DistLess(chunk.pos, Bubble.pos, bubbleRange) || !room.VisualContact(chunk.pos, Bubble.pos))
                        {
                            continue;
                        }
                        float proximity = Mathf.InverseLerp(bubbleRange, bubbleRange / 2f, Vector2.Distance(chunk.pos, Bubble.pos) + chunk.rad + Bubble.rad);

                        if (room.physicalObjects[i][j] is Player player)
                        {
                            float addedLungs = 30f * Mathf.Pow(Bubble.rad, 0.8f);
                            addedLungs /= 40f * player.slugcatStats.lungsFac;
                            player.airInLungs = Mathf.Min(1f, player.airInLungs + addedLungs * sizeAtMoment);
                        }
                        else if (room.physicalObjects[i][j] is AirBreatherCreature airBreather)
                        {
                            float addedLungs = 2000f * (proximity / airBreather.Template.lungCapacity);
                            airBreather.lungs = Mathf.Min(1f, airBreather.lungs + addedLungs * sizeAtMoment);
                        }
                        else if (room.physicalObjects[i][j] is Leech leech)
                        {
                            if (leech.Template.type == CreatureTemplate.Type.Leech)
                            {
                                leech.HeardSnailClick(Bubble.pos);
                            }
                            leech.Stun((int)(Params.Shield_BasePopStun * proximity * sizeAtMoment));
                        }
                        else if (room.physicalObjects[i][j] is VultureGrub grub)
                        {
                            grub.lungs = 1f;
                        }
                        else if (room.physicalObjects[i][j] is TubeWorm tubeWorm)
                        {
                            tubeWorm.lungs = 1f;
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the cooldown and the 60-tick pop window, stuns the creature 10 ticks and drops its
    /// grasp. Then it plays effects and, unless harmless, pushes, stuns, gives air and deals pop
    /// damage to everything in range.
    /// </summary>
    public virtual void PopBubbleShield(bool Harmless, float airReleaseFac)
    {
        shield_Cooldown = Params.Shield_BaseCooldown;
        shield_JustPopped = 60;
        this.Stun(10);
        ReleaseGrasp(0);

        // This range feeds only the water explosion. It uses the radius set at the last shield
        // update, scaled by the breed multiplier and by up to 2× when submerged.
        float detectRange = Mathf.Lerp(Bubble.rad * 10f, Shield_MaxRadius * 10f, 0.2f);
        detectRange *= Params.Shield_PopRangeMultiplier;
        if (Submersion > 0f) detectRange *= 1f + Submersion;

        if (room.BeingViewed)
        {
            float sizeBasedModifier = Mathf.InverseLerp(0, Shield_MaxRadius, Bubble.rad);

            room.AddObject(new ExplosionSpikes(room, Bubble.pos, (int)Mathf.Lerp(3, 6, sizeBasedModifier) + UnityEngine.Random.Range(1, 4), Bubble.rad, 25f, Mathf.Lerp(12f, 8, sizeBasedModifier), Mathf.Lerp(12f, 24, sizeBasedModifier), Color.Lerp(Color.white, currentBubbleColor, 0.3f)));

            if (Voided)
            {
                room.PlaySound(SoundID.Firecracker_Burn, Bubble, false, 0.4f, 0.5f + UnityEngine.Random.value * 1.5f);
                room.AddObject(new Explosion.ExplosionLight(Bubble.pos, Bubble.rad, 1f, 7, currentBubbleColor));
                room.AddObject(new ShockWave(Bubble.pos, Bubble.rad * 3f, 0.05f, 10, true));
                room.ScreenMovement(Bubble.pos, default, 0.2f);
                room.InGameNoise(new Noise.InGameNoise(Bubble.pos, 3000, this, 1.1f));
            }
        }

        if (room.waterObject != null)
        {
            float volMult = 1f + Bubble.submersion;
            room.waterObject.Explosion(Bubble.pos, detectRange, volMult * 3f);
        }

        if (Harmless)
        {
            return;
        }
        for (int i = 0; i < room.physicalObjects.Length; i++)
        {
            for (int j = 0; j < room.physicalObjects[i].Count; j++)
            {
                if (room.physicalObjects[i][j] == null || room.physicalObjects[i][j] == this)
                {
                    continue;
                }
                foreach (BodyChunk chunk in room.physicalObjects[i][j].bodyChunks)
                {
                    // Range is recomputed per chunk without the breed multiplier and widened by
                    // shared submersion.
                    detectRange = Mathf.Lerp(Bubble.rad * 10f, Shield_MaxRadius * 10f, 0.2f);
                    detectRange *= 1f + chunk.submersion * Bubble.submersion * 2;
                    detectRange += chunk.rad + Bubble.rad;

                    if (!Custom.DistLess(chunk.pos, Bubble.pos, detectRange) || !room.VisualContact(chunk.pos, Bubble.pos))
                    {
                        continue;
                    }
                    // Power is 1 within half range and 0 at the edge, measuring distance between
                    // chunk edges. Stun is Shield_BasePopStun × power, and the push is divided by
                    // chunk mass.
                    float powerOfThePopMult = Mathf.InverseLerp(detectRange, detectRange / 2f, Vector2.Distance(chunk.pos, Bubble.pos) + chunk.rad + Bubble.rad);
                    var stun = (int)(Params.Shield_BasePopStun * powerOfThePopMult);

                    Vector2 pushDir = Custom.DirVec(Bubble.pos, chunk.pos) * powerOfThePopMult * (1f + chunk.submersion * Bubble.submersion * 2f) * 1.5f / chunk.mass;
                    chunk.vel += pushDir;

                    if (room.physicalObjects[i][j] is Player player)
                    {
                        float consumedLungs = 30f * Mathf.Pow(Bubble.rad, 0.8f);
                        consumedLungs /= 40f * player.slugcatStats.lungsFac;
                        player.airInLungs = Mathf.Min(1f, player.airInLungs + consumedLungs * airReleaseFac);

                        // The MSC Saint is staggered for 25× the stun instead of being stunned.
                        if (ModManager.MSC && player.SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Saint)
                        {
                            player.SaintStagger(stun * 25);
                        }
                        else
                        {
                            player.Stun(stun);
                        }
                    }
                    else if (room.physicalObjects[i][j] is Leech leech)
                    {
                        if (!leech.seaLeech)
                        {
                            leech.HeardSnailClick(Bubble.pos);
                        }
                        // Leeches within 30 units of the bubble's edge die. Others are stunned by
                        // power × submersion × 400 to 500, so dry leeches farther out are not
                        // stunned.
                        if (Custom.DistLess(Bubble.pos, chunk.pos, Bubble.rad + chunk.rad + 30f))
                        {
                            leech.Die();
                        }
                        else
                        {
                            stun = (int)(powerOfThePopMult * chunk.submersion * Mathf.Lerp(400, 500, UnityEngine.Random.value));
                            leech.Stun(stun);
                        }
                    }
                    else if (room.physicalObjects[i][j] is Creature creature)
                    {
                        creature.Stun(stun);

                        if (creature is AirBreatherCreature airBreather)
                        {
                            float consumedLungs = 2000f * (powerOfThePopMult / airBreather.Template.lungCapacity);
                            airBreather.lungs = Mathf.Min(1f, airBreather.lungs + consumedLungs * airReleaseFac);
                        }
                        if (creature is VultureGrub grub)
                        {
                            grub.lungs = 1f;
                        }
                        if (creature is TubeWorm tubeWorm)
                        {
                            tubeWorm.lungs = 1f;
                        }
                    }

                    if (Params.Shield_BasePopDamage > 0f && room.physicalObjects[i][j] is Creature popTarget && !ExcludeFromPopDamage(popTarget))
                    {
                        var dmg = Params.Shield_BasePopDamage * powerOfThePopMult * .8f;
                        popTarget.Violence(Bubble, pushDir * .4f, chunk, null, ShieldDmgType ?? DamageType.None, dmg, 0);
                        if (ModManager.MSC && popTarget is Player p)
                        {
                            // MSC players also build a quarter of the pop damage, over their base
                            // resistance, into permanent damage, dying at 1.0 only if the breed
                            // allows it.
                            p.playerState.permanentDamageTracking += dmg * .25f / p.Template.baseDamageResistance;
                            if (!p.dead && Params.Shield_CanKillPlayers && p.playerState.permanentDamageTracking >= 1.0)
                            {
                                p.Die();
                            }
                        }
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Keeps pop damage off other impact bubbles and off this creature.
    /// </summary>
    public virtual bool ExcludeFromPopDamage(Creature target)
    {
        if (target == null)
        {
            return false;
        }
        if (target is ImpactBubble || target == this)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the shield state from the start of the tick, so spears glance off only if the shield
    /// was already up then.
    /// </summary>
    public override bool SpearStick(Weapon source, float dmg, BodyChunk chunk, PhysicalObject.Appendage.Pos appPos, Vector2 direction)
    {
        if (Params.Shield_DeflectsSpears && shield_lastActive)
        {
            return false;
        }
        return base.SpearStick(source, dmg, chunk, appPos, direction);
    }

    /// <summary>
    /// On contact: notes the creature, nudges fear, builds or lands bites, and, for hostile bumps,
    /// dodges and raises fear. The base collision runs first.
    /// </summary>
    public override void Collide(PhysicalObject target, int myChunk, int otherChunk)
    {
        base.Collide(target, myChunk, otherChunk);
        if (!Consious || AI == null)
        {
            return;
        }

        if (target is Creature creature)
        {
            AI.tracker.SeeCreature(creature.abstractCreature);
            if (AI.TrackerUsedForEntity(creature.abstractCreature) is not ThreatTracker)
            {
                var relationship = SocialMemory.GetOrInitiateRelationship(creature.abstractCreature.ID);
                // Contact with anything not tracked as a threat adds 2% of the remaining distance
                // to full fear.
                relationship.InfluenceTempFear((1f - relationship.tempFear) * 0.02f);
            }
        }

        bool grabbed = false;

        bool conscious = target is Creature targetCreature && targetCreature.Consious;

        if (Grip == null && (target is not Player player || player.shortcutDelay < 1))
        {
            // Targets are skipped when ignored for biting, or when the contact point lies more
            // than about 109° off the facing direction (the dot must exceed -1/3).
            var notAllergicToIt = !IgnoreForBiting(target) && Vector2.Dot(BodyDir, Custom.DirVec(Head.pos, target.bodyChunks[otherChunk].pos)) > -1f / 3f;
            // Prolonged contact builds canBite by 4 at the head or 3 at another chunk, up to 20,
            // until CanBite holds.
            if (CanUseAbilityAccordingToShield(Params.CanBiteWithProlongedContact) && !CanBite && canBite < 20 && AI.WantsToGrab(target.abstractPhysicalObject))
            {
                canBite += myChunk == Head.index ? 4 : 3;
                if (mandibleCharge < 1f && (target is not Creature touchedCreature || touchedCreature.dead))
                {
                    float chargeRate = bubbles_toSpit < 1 ? 1f / Params.Jump_ChargeRate : Params.Bubbles_ChargeRate / Mathf.Pow(Params.Bubbles_ChargeRate, 2f);
                    mandibleCharge = Mathf.Clamp01(mandibleCharge + 1f / chargeRate);
                }
            }

            if (!inputWithDiagonals.HasValue ? notAllergicToIt && CanBite : notAllergicToIt && inputWithDiagonals.Value.pckp) 
            {
                for (int i = 0; i < 4; i++)
                {
                    room.AddObject(new WaterDrip(Vector2.Lerp(Head.pos, target.bodyChunks[otherChunk].pos, UnityEngine.Random.value), Custom.RNV() * UnityEngine.Random.value * 14f, false));
                }
                var biteVel = Custom.DirVec(Head.pos, target.bodyChunks[otherChunk].pos) * 4f;
                bool tryGrab = true;
                // Conscious creatures with health, or anything over MaxWeightLimit, are grabbed
                // only when InverseLerp(MaxWeightLimit, ComfyWeightLimit, mass) beats their
                // health. Light ones are grabbed below full health, heavy ones never, and heavy
                // objects without health never.
                if (conscious && !inputWithDiagonals.HasValue && ((target as Creature).State is HealthState || target.TotalMass > MaxWeightLimit))
                {
                    tryGrab = (target as Creature).State is HealthState healthState && Mathf.InverseLerp(MaxWeightLimit, ComfyWeightLimit, target.TotalMass) > healthState.health;
                }
                if (tryGrab)
                {
                    if (StandardGrab(target.bodyChunks[otherChunk], biteVel))
                    {
                        grabbed = true;
                    }
                }
                else
                {
                    MakeSound(SoundID.Big_Spider_Slash_Creature);
                    if (target is Creature victim)
                    {
                        victim.Violence(Head, biteVel, target.bodyChunks[otherChunk], null, Creature.DamageType.Bite, Params.Bite_Damage, Params.Bite_Stun);
                    }
                    else
                    {
                        target.bodyChunks[otherChunk].vel += Vector2.ClampMagnitude(biteVel / target.bodyChunks[otherChunk].mass, 10f);
                    }
                    if (!jump_ing)
                    {
                        Head.vel += -biteVel.normalized * UnityEngine.Random.Range(2f, 3f);
                    }
                    else
                    {
                        Head.vel = -biteVel.normalized * Head.vel.magnitude * UnityEngine.Random.Range(0.5f, 0.75f);
                    }
                    // A bite that did not grab trims the jump to its last 15 ticks.
                    if (jump_time < Params.Jump_MaxDuration - 15)
                    {
                        jump_time = Params.Jump_MaxDuration - 15;
                    }
                }
                canBite = 0;
                biteCooldown = 30;
            }
            else if (!inputWithDiagonals.HasValue || jump_ing ? CanBite && (jump_ing || CanUseAbilityAccordingToShield(Params.CanBiteWithProlongedContact)) : false)
            {
                MakeSound(SoundID.Big_Spider_Slash_Creature);
                Vector2 biteVel = Custom.DirVec(Head.pos, target.bodyChunks[otherChunk].pos) * 4f;
                if (target is Creature victim)
                {
                    victim.Violence(Head, biteVel, target.bodyChunks[otherChunk], null, Creature.DamageType.Bite, Params.Bite_Damage, Params.Bite_Stun);
                }
                else
                {
                    target.bodyChunks[otherChunk].vel += Vector2.ClampMagnitude(biteVel / target.bodyChunks[otherChunk].mass, 10f);
                }
                if (!jump_ing)
                {
                    Head.vel += -biteVel.normalized * UnityEngine.Random.Range(2f, 3f);
                }
                else
                {
                    Head.vel = -biteVel.normalized * Head.vel.magnitude * UnityEngine.Random.Range(0.5f, 0.75f);
                }

                if (jump_time < Params.Jump_MaxDuration - 15)
                {
                    jump_time = Params.Jump_MaxDuration - 15;
                }
                canBite = 0;
                biteCooldown = 30;
            }
        }

        // Bump-dodging is skipped after a grab, under player control, for wanted or untracked
        // objects, for creatures with no relationship toward this template, and for objects under
        // 10% of its mass.
        if (grabbed || inputWithDiagonals != null || AI.WantsToGrab(target.abstractPhysicalObject)
            || AI.TrackerUsedForEntity(target.abstractPhysicalObject) == null || target is Creature otherCreature && otherCreature.Template.CreatureRelationship(Template).intensity <= 0f
            || target.TotalMass < TotalMass * 0.1f)
        {
            return;
        }

        if (CanJump)
        {
            var dodgeDir = Custom.DirVec(target.bodyChunks[otherChunk].pos, Head.pos);
            JumpDodge(dodgeDir, 0.1f + 0.4f * bounceSoundVol);
            bounceSoundVol = Mathf.Max(0f, bounceSoundVol - 0.2f);
            // The bumped chunk is shoved the other way by up to 15.
            target.bodyChunks[otherChunk].vel -= Vector2.ClampMagnitude(dodgeDir * 8f * TotalMass / target.bodyChunks[otherChunk].mass, 15f);
        }

        // Contact with a creature that eats or attacks weavers, and is not tracked as prey or
        // aggression, lifts fear to at least 0.5 and then adds 2 × StressRate.
        if (AI != null && target is Creature hostileCreature && AI.TrackerUsedForEntity(target.abstractPhysicalObject) is not PreyTracker and not AgressionTracker && (hostileCreature.Template.CreatureRelationship(this).type == CreatureTemplate.Relationship.Type.Eats || hostileCreature.Template.CreatureRelationship(this).type == CreatureTemplate.Relationship.Type.Attacks))
        {
            var relationship = SocialMemory.GetOrInitiateRelationship(hostileCreature.abstractCreature.ID);
            if (relationship.tempFear < 0f)
            {
                relationship.InfluenceTempFear(0.5f);
            }
            else if (relationship.tempFear < 0.5f)
            {
                relationship.InfluenceTempFear(0.5f - relationship.tempFear);
            }
            relationship.InfluenceTempFear(AI.StressRate * 2);
        }
    }

    public override void TerrainImpact(int chunk, IntVector2 direction, float speed, bool firstContact)
    {
        // A first shielded terrain contact ends any drop window and throws 2 to 15 particles from
        // the bubble's side facing the impact.
        if (firstContact && shield_Active)
        {
            if (footingCounter < 0)
            {
                footingCounter = 0;
            }

            room.PlaySound(SoundID.Swollen_Water_Nut_Terrain_Impact, Bubble, false, 0.75f + Mathf.Min(1f, speed / 10f), 1.5f - (0.75f * Shield_FinalSize));
            if (room.BeingViewed)
            {
                var impNum = (int)Mathf.Clamp(speed * Shield_FinalSize, 2f, 15f);
                Vector2 impactPos = Bubble.pos + direction.ToVector2() * Bubble.rad * 0.9f;
                while (impNum > 0)
                {
                    impNum--;
                    Vector2 particlePos = impactPos + direction.ToVector2() * Bubble.rad * UnityEngine.Random.Range(-0.4f, 0.4f);
                    Vector2 particleVel = (-direction.ToVector2() * speed + Custom.RNV() * speed * 0.2f) * 0.8f;
                    if (room.PointSubmerged(particlePos + particleVel))
                    {
                        EmitBubble(particlePos, particleVel.magnitude * UnityEngine.Random.Range(0.7f, 1.3f));
                    }
                    else
                    {
                        WaterDrop(particlePos, particleVel);
                    }
                }
            }
        }
        base.TerrainImpact(chunk, direction, speed, firstContact);
    }

    /// <summary>
    /// Winterized creatures are blended 70% toward a greyed pale cyan.
    /// </summary>
    public override Color ShortCutColor()
    {
        Color color = BodyColor;

        if (Winterized)
        {
            var snowShade = Color.Lerp(Color.white, Color.cyan, 0.33f);
            snowShade = Color.Lerp(snowShade, Color.gray, 0.2f);
            color = Color.Lerp(color, snowShade, 0.7f);
        }

        return color;
    }

    public override void SpitOutOfShortCut(IntVector2 pos, Room newRoom, bool spitOutAllSticks)
    {
        // Rebuilds the body at the exit: head one body length out along the exit direction, back
        // at the tile centre, bubble midway. All chunks leave at speed 5.
        base.SpitOutOfShortCut(pos, newRoom, spitOutAllSticks);
        Vector2 exitDir = Custom.IntVector2ToVector2(newRoom.ShorcutEntranceHoleDirection(pos));
        Head.pos = newRoom.MiddleOfTile(pos) + exitDir * (Head.rad + Back.rad);
        Back.pos = newRoom.MiddleOfTile(pos);
        Bubble.pos = Vector2.Lerp(Head.pos, Back.pos, 0.5f);
        for (int i = 0; i < bodyChunks.Length; i++)
        {
            bodyChunks[i].lastPos = newRoom.MiddleOfTile(pos);
            bodyChunks[i].vel = exitDir * 5f;
        }
        if (BWGraphics != null)
        {
            BWGraphics.Reset();
            for (int j = 0; j < BWGraphics.legs.GetLength(0); j++)
            {
                for (int k = 0; k < BWGraphics.legs.GetLength(1); k++)
                {
                    BWGraphics.legs[j, k].pos = Head.pos + exitDir * (5f + j * 2.5f);
                    BWGraphics.legs[j, k].vel = exitDir * 5f;
                }
            }
        }
        // Blocks re-entering a shortcut for 30 ticks.
        shortcutDelay = 30;
        jump_cooldown = Mathf.Max(0, jump_cooldown - 40);//slightly faster reuptake after completing a journey!
        bubble_cooldown = Mathf.Max(0, bubble_cooldown - 40);
    }

    /// <summary>
    /// Makes an AI creature outside corridors jump aside from a weapon whose path will pass within
    /// one max shield radius of its head or back.
    /// </summary>
    public virtual void TryToDodgeWeapon(PhysicalObject source, Vector2 weaponPos, Vector2 weaponVel)
    {
        if (AI == null || inputWithDiagonals != null || room.aimap.getAItile(Head.pos).acc == AItile.Accessibility.Corridor)
        {
            return;
        }

        bool visualContact = AI.VisualContact(weaponPos, 0.25f);

        // A weapon thrown by the current threat counts as seen even without visual contact.
        if (!visualContact && source != null && AI?.CurrentThreat?.realizedObject != null && AI.CurrentThreat.realizedObject == source)
        {
            visualContact = true;
        }

        if (visualContact && Custom.DistLess(Head.pos, weaponPos + (weaponVel.normalized * 160), 200) && (Mathf.Abs(Custom.DistanceToLine(Head.pos, weaponPos, weaponPos + weaponVel)) < Shield_MaxRadius || Mathf.Abs(Custom.DistanceToLine(Back.pos, weaponPos, weaponPos + weaponVel)) < Shield_MaxRadius))
        {
            Vector2 dodge = Custom.PerpendicularVector(weaponVel.normalized);
            // The perpendicular's side follows the weapon's horizontal sign when x exceeds y, and
            // is random otherwise.
            if (weaponVel.normalized.x > weaponVel.normalized.y)
            {
                dodge *= Mathf.Sign(weaponVel.normalized.x);
            }
            else if (UnityEngine.Random.value < 0.5f)
            {
                dodge *= -1;
            }

            // Candidates are tried in order: the perpendicular, its opposite, each blended halfway
            // with backward along the body, and finally along the weapon's own path. Each must
            // have open tiles 20 (and for blends also 40) units ahead of the head.
            if (!room.GetTile(Head.pos + (dodge * 20)).Solid)
            {
                JumpDodge(dodge, 1f);
            }
            else if (!room.GetTile(Head.pos - (dodge * 20)).Solid)
            {
                JumpDodge(-dodge, 1f);
            }
            else
            {
                dodge = Vector3.Slerp(dodge, -BodyDir, 0.5f);
                if (!room.GetTile(Head.pos + (dodge * 20)).Solid && !room.GetTile(Head.pos + (dodge * 40)).Solid)
                {
                    JumpDodge(dodge, 1f);
                }
                else
                {
                    dodge = Vector3.Slerp(-dodge, -BodyDir, 0.5f);
                    if (!room.GetTile(Head.pos + (dodge * 20)).Solid && !room.GetTile(Head.pos + (dodge * 40)).Solid)
                    {
                        JumpDodge(dodge, 1f);
                    }
                    else
                    {
                        JumpDodge(weaponVel.normalized, 1f);
                    }
                }
            }

            if (source != null && source is Creature creature)
            {
                SocialMemory.GetOrInitiateRelationship(creature.abstractCreature.ID).InfluenceTempFear(0.375f);
            }
        }
    }

    /// <summary>
    /// A given position needs a non-solid tile that is accessible or within 2 of climbable terrain.
    /// The default checks the body, failing only when head and back are both in solid tiles.
    /// </summary>
    public virtual bool CanTraverseOverTile(Vector2 pos = default(Vector2))
    {
        if (room == null)
        {
            return false;
        }
        if (pos != default)
        {
            return !room.GetTile(pos).Solid && (TileAccessibleAndNotOverAir(pos, Template) || DistToNearbyClimbableTerrain(pos) <= 2f);
        }
        if (room.GetTile(Head.pos).Solid && room.GetTile(Back.pos).Solid)
        {
            return false;
        }
        if (LegsWithFooting >= 4 || TileAccessibleAndNotOverAir(Head.pos, Template) || TileAccessibleAndNotOverAir(Back.pos, Template) || DistToNearbyClimbableTerrain(Head.pos) <= 2f || DistToNearbyClimbableTerrain(Back.pos) <= 2f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Submerged points count as 0. The AI map's terrain proximity is returned when it is 1 or 2.
    /// Otherwise each direction in turn is checked one and two tiles out for water, beams or back
    /// walls, returning 1 or 2, or float.MaxValue when nothing is found.
    /// </summary>
    public virtual float DistToNearbyClimbableTerrain(Vector2 DestPos)
    {
        if (room == null)
        {
            return float.MaxValue;
        }
        if (room.PointSubmerged(DestPos))
        {
            return 0f;
        }
        int terrainProx = room.aimap.getTerrainProximity(DestPos);
        // The unsigned subtraction wraps 0 and below to large values, so only proximities 1 and 2
        // pass.
        if ((uint)(terrainProx - 1) <= 1u)
        {
            return room.aimap.getTerrainProximity(DestPos);
        }
        for (int i = 0; i < 4; i++)
        {
            Vector2 offset = Custom.fourDirections[i].ToVector2() * 20f;
            if (room.PointSubmerged(DestPos + offset) || room.GetTile(DestPos + offset).AnyBeam || room.GetTile(DestPos + offset).wallbehind)
            {
                return 1f;
            }
            if (room.PointSubmerged(DestPos + offset * 2f) || room.GetTile(DestPos + offset * 2f).AnyBeam || room.GetTile(DestPos + offset * 2f).wallbehind)
            {
                return 2f;
            }
        }
        return float.MaxValue;
    }

    /// <summary>
    /// Open-air tiles count only when submerged.
    /// </summary>
    public virtual bool TileAccessibleAndNotOverAir(Vector2 pos, CreatureTemplate temp)
    {
        return room.aimap.TileAccessibleToCreature(pos, temp) && (room.aimap.getAItile(pos).acc != AItile.Accessibility.Air || room.PointSubmerged(pos));
    }

    /// <summary>
    /// Plays on the head chunk at 1.4 × volMult and pitch 0.7. Returns null when there is no room.
    /// </summary>
    public virtual ChunkSoundEmitter MakeSound(SoundID sound, float volMult = 1f)
    {
        return room?.PlaySound(sound, Head, false, 1.4f * volMult, 0.7f);
    }

    /// <summary>
    /// The default spot is within 50 × final size of the head. Random spread scales from 0 at size
    /// 0.1 to full at 0.45, plus a push of 2 along the body.
    /// </summary>
    public virtual void EmitBubble(Vector2 emitPos = default(Vector2), float force = -1f)
    {
        if (emitPos == default(Vector2))
        {
            emitPos = Head.pos + Custom.RNV() * UnityEngine.Random.value * 50 * Shield_FinalSize;
        }
        if (force < 0f)
        {
            force = UnityEngine.Random.Range(6f, 16f);
        }
        var emitForce = Custom.RNV() * force * Mathf.InverseLerp(0.1f, 0.45f, Shield_FinalSize) + BodyDir * 2f;

        // Starts the bubble at an age between 20 and 78 below 600.
        var dropBubble = new AirBubble(this, emitPos, emitForce, false, false)
        {
            age = 600 - UnityEngine.Random.Range(20, UnityEngine.Random.Range(30, 80))
        };
        room.AddObject(dropBubble);
    }

    public virtual void WaterDrop(Vector2 pos, Vector2 vel)
    {
        int lifetime = UnityEngine.Random.Range(120, 181);
        Spark waterSpark = new Spark(pos, vel, currentBubbleColor, null, lifetime, lifetime);
        room.AddObject(waterSpark);
    }

    /// <summary>
    /// A creature's own main chunk, otherwise the middle chunk by index (index 1 of 3 or of 2,
    /// index 0 of 1). Null when the object or its chunks are null.
    /// </summary>
    public BodyChunk MainBodyChunkOfObject(PhysicalObject obj)
    {
        if (obj?.bodyChunks == null)
        {
            return null;
        }
        if (obj is Creature creature)
        {
            return creature.mainBodyChunk;
        }
        return obj.bodyChunks[obj.bodyChunks.Length / 2];
    }
}
