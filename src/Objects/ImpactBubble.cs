/*
 * Simulates a bubble as a one-chunk Creature that floats, grows while submerged or attached to a
 * body chunk, traps small objects in its grasps and finally pops. Each Update runs in a fixed
 * order: collision cooldown, floating, base physics, pop checks (solid tile, shrunk after growth
 * stopped, lifetime), then growth, inflation, release of stuck objects, catching and holding, and
 * finally writing the radius back to the state. Nearly every tunable (radius cap, colour, cold,
 * voided, sapphiric, damaging, bounces, floats) is read from the ImpactBubbleState, so State must
 * be that type, because the constructor already reads its radius. Weapon hits, terrain impacts and
 * overweight captives all go through BubbleViolence, which shrinks the bubble and raises popFac.
 * Pop then pushes, stuns, refills air in or damages nearby objects and destroys the bubble.
 */
using MoreSlugcats;
using RWCustom;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static BubbleWeavers.CWT;
using static BubbleWeavers.Plugin;
using static Player;
namespace BubbleWeavers.Objects;

public class ImpactBubble : Creature
{
    // Data


    public BodyChunk creator;
    /// <summary>
    /// Chunk the bubble is anchored to. While set, the bubble does not float, grows at the full
    /// rate, ignores collisions with that chunk's owner and keeps that owner's lungs full.
    /// </summary>
    public BodyChunk attachedChunk;
    /// <summary>
    /// Tick limit before an automatic pop. Zero or less disables the limit; life counts up toward
    /// it.
    /// </summary>
    public int lifeTime;
    public int life;
    public bool lastTangible;
    public float lastRadius;
    /// <summary>
    /// Visual scale from 0 to 1 that multiplies the radius in FinalSize. The bubble counts as
    /// Tangible only once this is above zero.
    /// </summary>
    public float inflate;
    /// <summary>
    /// Pop pressure. BubbleViolence adds to it and the bubble pops at 1. EtcStuffUpdate bleeds it
    /// off over time.
    /// </summary>
    public float popFac;
    /// <summary>
    /// Radius added per growth tick, fixed in the constructor from MaxRadius.
    /// </summary>
    public float BaseGrowRate;
    public float darkness;
    public float lastDarkness;
    /// <summary>
    /// Ticks during which GrowUpdate may not grow the bubble or emit air. Pop sets it to 400.
    /// </summary>
    public int growCooldown;
    /// <summary>
    /// Cleared when the radius reaches MaxRadius. Once cleared, shrinking back to MinRadius pops
    /// the bubble in Update. Attaching the bubble to a chunk sets it again.
    /// </summary>
    public bool canGrow = true;
    public bool detachAfterGrowing;
    /// <summary>
    /// For the first 10 ticks, object collision is forced off so the new bubble does not hit things
    /// at its spawn point.
    /// </summary>
    public int collisionCooldown = 10;
    public Color BaseColor
    {
        get => bblState.color;
        set => bblState.color = value;
    }
    public Color currentColor;
    public Color blackColor;

    // State-related


    public ImpactBubbleState bblState => State as ImpactBubbleState;
    public ImpactBubbleGraphics Graphics => graphicsModule as ImpactBubbleGraphics;
    public BodyChunk Bubble => firstChunk;
    public bool Winterized => bblState.cold;
    public bool Voided => bblState.voided;
    /// <summary>
    /// Zero while inflate is zero, so an uninflated bubble is not tangible even though its chunk
    /// has a radius.
    /// </summary>
    public bool Tangible => FinalSize > 0;
    public float MaxRadius => bblState.MaxRadius;
    public virtual float FinalSize => Bubble.rad * inflate;
    public virtual float SizeFac => Mathf.InverseLerp(0f, MaxRadius, FinalSize);
    /// <summary>
    /// Pitch falls as the bubble gets larger: 2.2 at radius 0, 1.3 at radius 50, and 0.4 at radius
    /// 100 or more.
    /// </summary>
    public virtual float SfxPitch => 2.2f - 1.8f * Mathf.InverseLerp(0f, 100f, lastRadius);
    public bool ColorAffectedByWater => !Voided && bblState.colorAffectedByWater;
    public virtual int BubbleSprite => 0;
    /// <summary>
    /// Floor for the chunk radius. Many checks treat reaching this value as "fully shrunk".
    /// </summary>
    public float MinRadius => 0.001f;
    public virtual float Damage
    {
        get
        {
            // Examples: 0.05 for a plain bubble, 0.2 when sapphiric, 0.15 when cold, 0.3 when
            // both. Violence and Pop scale this further.
            float myDamage = 0.05f;
            if (bblState.sapphiric) myDamage += 0.15f;
            if (bblState.cold) myDamage += 0.1f;

            return myDamage;
        }
    }
    public virtual int StunTime
    {
        get
        {
            // Examples: 40 ticks for a plain bubble, 30 when sapphiric, 60 when cold, and (40 -
            // 10) * 1.5 = 45 when both.
            float myStun = 40f;
            if (bblState.sapphiric) myStun -= 10f;
            if (bblState.cold) myStun *= 1.5f;

            return (int)myStun;
        }
    }
    public virtual DamageType Element
    {
        get
        {
            // A Cold damage type is returned only if a type named "Cold" is already registered in
            // DamageType.values. Otherwise cold bubbles deal Water damage like the rest.
            if (bblState.cold) for (int i = 0; i < DamageType.values.entries.Count; i++) if (DamageType.values.entries[i] == "Cold") return new DamageType("Cold", false);
            return DamageType.Water;
        }
    }

    public ImpactBubble(AbstractCreature absBbl, Vector2 startPos, Vector2 startVel, BodyChunk createdBy, int lifetime) : base(absBbl, absBbl.world)
    {
        bodyChunks = new BodyChunk[1];
        // The chunk starts at the radius stored in the state, clamped up to MinRadius so it is
        // never zero.
        bodyChunks[0] = new BodyChunk(this, 0, startPos, Mathf.Max(bblState.radius, MinRadius), 0.001f);
        Bubble.vel = startVel;
        Bubble.collideWithSlopes = false;
        Bubble.collideWithObjects = false;
        bodyChunkConnections = new BodyChunkConnection[0];

        creator = createdBy;
        lifeTime = lifetime;
        // Larger bubbles grow more slowly per tick. For example, MaxRadius 32 gives 32^0.8 = 16,
        // so the rate is 0.025 / 16 ≈ 0.0016 radius per tick.
        BaseGrowRate = 0.025f / Mathf.Pow(MaxRadius, 0.8f);
        collisionLayer = 1;
        airFriction = 0.999f;
        waterFriction = 0.999f;
        surfaceFriction = 0.999f;
        buoyancy = 0.2f;
        gravity = 0.06f;
        bounce = 1f;
        waterRetardationImmunity = 0.5f;
    }

    public override void InitiateGraphicsModule()
    {
        if (graphicsModule == null)
        {
            graphicsModule = new ImpactBubbleGraphics(this);
        }

        graphicsModule.Reset();
    }

    public override void Update(bool eu)
    {
        if (!dead) Die();

        if (collisionCooldown > 0)
        {
            collisionCooldown -= 1;
            if (CollideWithObjects) CollideWithObjects = false;
        }
        else CollideWithObjects = bblState.damaging;

        // Taken before base.Update and growth, so pop effects and SfxPitch use the radius from the
        // start of this tick.
        lastRadius = Bubble.rad;




        if (attachedChunk == null) Float();




        base.Update(eu);

        // A bubble whose centre ends up inside a solid tile pops at once, scaled by its current
        // size.
        if (room.GetTile(Bubble.pos).Solid)
        {
            Pop(SizeFac);
            return;
        }
        else if (!canGrow && Bubble.rad <= MinRadius)
        {
            Pop(SizeFac);
            return;
        }




        // Once life reaches lifeTime, the bubble pops on the next tick instead of counting
        // further.
        if (lifeTime > 0)
        {
            if (life < lifeTime) life += 1;
            else
            {
                Pop(SizeFac);
                return;
            }
        }

        // An attached bubble with no creator treats its anchor as the creator, so kill tags and
        // pop stuns still have an owner.
        if (creator == null && attachedChunk != null) creator = attachedChunk;




        GrowUpdate();
        EtcStuffUpdate();




        // Adding 1 - lungs sets the anchor creature's lungs to exactly 1, so a tangible bubble
        // keeps its anchor breathing every tick.
        if (attachedChunk?.owner != null && attachedChunk.owner is AirBreatherCreature breather && breather.lungs < 1f && Tangible) breather.lungs += 1f - breather.lungs;

        // While the bubble was tangible last tick, spears stuck in it are set free and dart
        // maggots are unstuck. The loop runs backwards because freeing may remove entries from
        // stuckObjects.
        if (lastTangible && abstractCreature.stuckObjects.Count > 0) for (int i = abstractCreature.stuckObjects.Count - 1; i >= 0; i--)
            {
                AbstractPhysicalObject.AbstractObjectStick curObjStk = abstractCreature.stuckObjects[i];

                if (curObjStk is AbstractPhysicalObject.AbstractSpearStick spearstick && spearstick.Spear?.realizedObject is Weapon wep) wep.ChangeMode(Weapon.Mode.Free);
                else if (curObjStk is DartMaggot.DartMaggotStick dartMaggotStick && dartMaggotStick.A?.realizedObject is DartMaggot dartMaggot) dartMaggot.Unstuck();
            }

        CollisionCheck();
        // Catching runs first, then holding, so an object caught this tick is already dragged to
        // the centre on the same tick.
        if (grasps != null && grasps.Length > 0) ManageTrappedObjects(eu);
        // Written back every tick so the state carries the current size, for example for the
        // constructor's radius the next time one is built from this state.
        bblState.radius = Bubble.rad;
        UpdateBubbleDisplayColor();
        lastTangible = Tangible;
    }

    /// <summary>
    /// Only bubbles whose state sets floats do this. Adding gravity back cancels the fall, the 0.8
    /// factor damps vertical speed, and the bubble gets an upward push of (1 - Submersion) / 2 per
    /// tick: 0.5 in open air and 0 when fully submerged.
    /// </summary>
    public virtual void Float()
    {
        if (bblState.floats)
        {
            Bubble.vel.y += gravity;
            Bubble.vel.y *= 0.8f;
            Bubble.vel.y += (1f - Submersion) / 2f;
            Bubble.vel.x *= 0.99f;
        }
    }

    /// <summary>
    /// A dry, unattached bubble never grows. It only sheds occasional drops, with a per-tick chance
    /// of 0.5% when tiny rising to 1.25% at full size.
    /// </summary>
    public virtual void GrowUpdate()
    {
        if (growCooldown > 0) growCooldown -= 1;
        if (Submersion == 0 && attachedChunk == null)
        {
            if (FinalSize > 0f && UnityEngine.Random.value < Mathf.Lerp(0.005f, 0.0125f, SizeFac))
            {
                Vector2 dropPos = Bubble.pos + Custom.RNV() * UnityEngine.Random.value * Bubble.rad;
                WaterDrop(dropPos, Custom.DirVec(Bubble.pos, dropPos) * 2f + Custom.DirVec(Bubble.pos, Bubble.pos + new Vector2(0f, 1f)));
            }
        }
        else if (growCooldown < 1)
        {
            if (Bubble.rad < MaxRadius)
            {
                if (!canGrow && attachedChunk != null) canGrow = true;

                // Growth is scaled by Submersion^4 unless the bubble is attached. For example, at
                // half submersion 0.5^4 = 0.0625, so the bubble grows at about 6% of the base
                // rate.
                if (canGrow) Bubble.rad = Mathf.Clamp(Bubble.rad + BaseGrowRate * ((attachedChunk != null) ? 1f : Mathf.Pow(Submersion, 4f)), MinRadius, MaxRadius);

                if (FinalSize > 0f && UnityEngine.Random.value < Mathf.Lerp(0.005f, 0.0125f, SizeFac)) EmitBubble();
            }
            else
            {
                // Reaching full size turns growth off. After that, shrinking to MinRadius pops the
                // bubble in Update unless it gets attached again.
                if (canGrow) canGrow = false;
                if (Submersion == 1f && UnityEngine.Random.value < 0.025f) EmitBubble();
            }
        }
    }

    /// <summary>
    /// Handles popFac decay and inflation. popFac drops by 1 / max(1, 2 * radius) per tick, so a
    /// radius-10 bubble loses 0.05 per tick and needs 20 ticks to go from 1 to 0.
    /// </summary>
    public virtual void EtcStuffUpdate()
    {
        if (!Tangible)
        {
            if (popFac > 0f) popFac = 0f;
        }
        else if (popFac > 0f) popFac = Mathf.Max(0f, popFac - 1f / Mathf.Max(1f, Bubble.rad * 2f));

        // Inflation starts once the radius passes 20% of the way from MinRadius to MaxRadius. It
        // rises by 0.05 per tick and reaches full in about 20 ticks. The first step also triggers
        // the wobble effect in the graphics.
        if (inflate < 1f && Mathf.InverseLerp(MinRadius, MaxRadius, Bubble.rad) >= 0.2f)
        {
            if (inflate == 0f && Graphics != null) Graphics.CauseBoioioing(null, new Vector2(0f, 15f));
            inflate += 0.05f;
        }
        else if (inflate > 0f && Bubble.rad <= MinRadius && Submersion < 0.5f) inflate = 0f;

        if (Voided && UnityEngine.Random.value < 0.15f * SizeFac) WaterDrop(Bubble.pos, Custom.RNV() * UnityEngine.Random.Range(4f, 8f) + new Vector2(0f, 3f));
    }

    /// <summary>
    /// Looks for something to catch. It needs a free grasp; if every grasp is taken, nothing is
    /// checked. Once the chosen grasp gets filled, or Collide has popped the bubble, the scan
    /// stops.
    /// </summary>
    public virtual void CollisionCheck()
    {
        int graspUsed = -1;
        for (int j = 0; j < grasps.Length; j++)
        {
            if (grasps[j]?.grabbed == null)
            {
                graspUsed = j;
                break;
            }
        }

        if (graspUsed == -1) return;

        for (int k = 0; k < room.physicalObjects.Length; k++)
        {
            if (grasps[graspUsed]?.grabbed != null) return;

            // While the chunk's own object collision is on, the bubble's own collision layer is
            // skipped here.
            if (Bubble.collideWithObjects && k == collisionLayer) continue;

            for (int l = 0; l < room.physicalObjects[k].Count; l++)
            {
                if (grasps[graspUsed]?.grabbed != null) return;

                PhysicalObject physicalObject = room.physicalObjects[k][l];
                // Anything owned by the anchor chunk's owner is never caught by its own bubble.
                if (physicalObject == null || physicalObject == this || (attachedChunk?.owner != null && attachedChunk.owner == physicalObject)) continue;

                foreach (BodyChunk bodyChunk in physicalObject.bodyChunks)
                {
                    if (Custom.DistLess(Bubble.pos, bodyChunk.pos, bodyChunk.rad + Bubble.rad)) Collide(physicalObject, Bubble.index, bodyChunk.index);
                    if (slatedForDeletetion) return;

                    if (grasps[graspUsed]?.grabbed != null) break;
                }
            }
        }
    }

    /// <summary>
    /// Holds the caught objects at the bubble. Empty grasps are released, and for each held object
    /// the middle chunk is moved to the centre while the other chunks are pulled 90% of the way,
    /// all taking the bubble's velocity.
    /// </summary>
    public virtual void ManageTrappedObjects(bool eu)
    {
        bool anyObjTrapped = false;
        for (int j = 0; j < grasps.Length; j++)
        {
            if (grasps[j]?.grabbed != null)
            {
                anyObjTrapped = true;
                break;
            }
        }

        if (!anyObjTrapped) return;

        float totalTrappedMass = 0f;
        for (int i = grasps.Length - 1; i >= 0; i--)
        {
            if (grasps[i]?.grabbed == null)
            {
                ReleaseGrasp(i);
                continue;
            }

            PhysicalObject physicalObject = grasps[i].grabbed;
            totalTrappedMass += physicalObject.TotalMass;
            int c = physicalObject.bodyChunks.Length / 2;
            physicalObject.bodyChunks[c].MoveFromOutsideMyUpdate(eu, Bubble.pos);
            physicalObject.bodyChunks[c].vel = Bubble.vel;

            foreach (BodyChunk bodyChunk in physicalObject.bodyChunks)
            {
                if (bodyChunk.index == c) continue;

                bodyChunk.pos = Vector2.Lerp(bodyChunk.pos, Bubble.pos, 0.9f);
                bodyChunk.vel = Bubble.vel;
            }
        }

        if (totalTrappedMass <= 0f) return;

        // Total mass is compared directly with the radius. If a radius-2 bubble holds mass 3, a
        // random grasp is hit with upward momentum (0, 3), capped at 15. Damage is zero, so only
        // popFac rises. If the picked grasp is empty, nothing happens this tick.
        if (totalTrappedMass > Bubble.rad)
        {
            PhysicalObject physicalObject = grasps[UnityEngine.Random.Range(0, grasps.Length)]?.grabbed;
            if (physicalObject != null) BubbleViolence(physicalObject.RandomChunk, physicalObject.appendages == null || physicalObject.appendages.Count == 0 ? null : new PhysicalObject.Appendage.Pos(physicalObject.appendages[UnityEngine.Random.Range(0, physicalObject.appendages.Count)], 0, 0.5f), new Vector2(0f, Mathf.Min(15f, totalTrappedMass)), 0f, 1f, false);
        }
    }

    public virtual void UpdateBubbleDisplayColor()
    {
        currentColor = BaseColor;
        // Cold bubbles are drawn 40% of the way toward cyan. Drops emitted by WaterDrop use this
        // colour too.
        if (bblState.cold) currentColor = Color.Lerp(currentColor, Color.cyan, 0.4f);
    }

    /// <summary>
    /// Decides what happens on contact. Other bubbles and the creator bounce off, objects already
    /// held by anything are ignored, and small objects are caught when the bubble is non-damaging
    /// and has a free grasp. Damaging bubbles, or bubbles with no free grasp, pop against the
    /// object.
    /// </summary>
    public override void Collide(PhysicalObject obj, int myChunk, int otherChunk)
    {
        // Return if you're attached to the object
        if (obj?.bodyChunks[otherChunk] == null || (attachedChunk?.owner != null && attachedChunk.owner == obj)) return;

        // The bounce sends both along the line between the centres, in opposite directions. Each
        // keeps its own speed, so no energy moves between them.
        if (obj is ImpactBubble || (creator?.owner != null && creator.owner == obj))
        {
            Vector2 normalised = Custom.DirVec(Bubble.pos, obj.bodyChunks[otherChunk].pos);
            obj.bodyChunks[otherChunk].vel = normalised * obj.bodyChunks[otherChunk].vel.magnitude;
            Bubble.vel = -normalised * Bubble.vel.magnitude;
            return;
        }

        // Return if the object was already grabbed by something
        for (int a = 0; a < obj.grabbedBy.Count; a++) if (obj.grabbedBy[a]?.grabber != null) return;


        // Good to go
        int graspUsed = -1;
        for (int j = 0; j < grasps.Length; j++)
        {
            if (graspUsed == -1 && grasps[j]?.grabbed == null)
            {
                graspUsed = j;
                break;
            }
        }

        // Basic variable creation
        BodyChunk hitChunk = obj.bodyChunks[otherChunk];

        // Using nullable since its clearer(?) than a mundane bool while we don't need it for anything else
        bool? popBubble = null;

        if (!bblState.damaging && graspUsed > -1)
        {
            // Catch small tossed spears (AKA, anything thats at least twice smaller than me)
            float totalSize = 0f;
            for (int i = 0; i < obj.bodyChunks.Length; i++)
            {
                totalSize += obj.bodyChunks[i].rad;
            }

            // A thrown weapon is caught only if twice the sum of its chunk radii fits in the
            // bubble radius. Catching it also strains the bubble through BubbleViolence with the
            // weapon's own velocity.
            if (obj is Weapon wep && wep.mode == Weapon.Mode.Thrown && totalSize * 2f <= Bubble.rad)
            {
                EnsnareObject(obj, graspUsed);
                BubbleViolence(hitChunk, null, hitChunk.vel, 0.2f, 40f, false);
            }
            // Catch creatures or anything
            else if(totalSize <= Bubble.rad)
            {
                EnsnareObject(obj, graspUsed);

                Vector2 biasForce = Custom.DirVec(Bubble.pos, hitChunk.pos);
                // Bias bubble movement towards the captured object
                if (Vector2.Dot(Bubble.vel.normalized, biasForce) > 0)
                    Bubble.vel = Vector3.Slerp(Bubble.vel.normalized, biasForce, 0.2f) * Bubble.vel.magnitude;

                popBubble = false;
            }
        }
        else
        {
            // This branch also runs when a non-damaging bubble has no free grasp, so a full bubble
            // pops on contact. Too-large objects in the branch above leave popBubble null and have
            // no effect.
            Pop(SizeFac, false, obj);
            popBubble = true;
        }



        // The kill tag goes to a creature that was caught or popped, credited to the anchor's
        // owner first and the creator second. Only a pop actually hits the creature.
        if (popBubble != null && obj is Creature attemptKillCtr)
        {
            if (attachedChunk?.owner != null && attachedChunk.owner is Creature owner) attemptKillCtr.SetKillTag(owner.abstractCreature);
            else if (creator?.owner != null && creator.owner is Creature trueParent) attemptKillCtr.SetKillTag(trueParent.abstractCreature);

            if (popBubble.Value) HitCreature(attemptKillCtr, hitChunk, null);
        }
    }

    /// <summary>
    /// Each axis is handled on first contact, and only when the bubble moves into the surface. A
    /// non-bouncing bubble takes damage of radius / 25, which BubbleViolence multiplies by 25, so
    /// it loses its whole radius. A bouncing bubble loses 15% of it.
    /// </summary>
    public override void TerrainImpact(int chunk, IntVector2 direction, float speed, bool firstContact)
    {
        if (firstContact)
        {
            Vector2 momentum = -direction.ToVector2() * speed;
            float ViolenceMult = Bubble.rad / 25f;

            if (direction.x != 0 && Mathf.Sign(Bubble.vel.x) == direction.x)
            {
                if (bblState.bounces)
                {
                    // Bouncing bubbles that touch terrain at a speed of 1 or less pop instead of
                    // rebounding.
                    if (speed <= 1f)
                    {
                        Pop(SizeFac);
                        return;
                    }

                    Bubble.vel.x *= -0.9f;
                    momentum *= 0.15f;
                    ViolenceMult *= 0.15f;
                }

                BubbleViolence(null, null, momentum, ViolenceMult, 30f, false);
            }

            if (direction.y != 0 && Mathf.Sign(Bubble.vel.y) == direction.y)
            {
                if (bblState.bounces)
                {
                    if (speed <= 1f)
                    {
                        Pop(SizeFac);
                        return;
                    }

                    // A floating bubble that hits terrain moving in +y rebounds at 2.85 times its
                    // speed. All other vertical hits rebound at 0.95.
                    Bubble.vel.y *= -(!bblState.floats || direction.y != 1 ? 0.95f : 2.85f);

                    momentum *= 0.15f;
                    ViolenceMult *= 0.15f;
                }

                BubbleViolence(null, null, momentum, ViolenceMult, 30f, false);
            }
        }

        base.TerrainImpact(chunk, direction, speed, firstContact);
    }

    public virtual void EnsnareObject(PhysicalObject obj, int graspUsed)
    {
        // The middle chunk, found by integer halving, is the one grasped and also the one
        // ManageTrappedObjects pins to the centre.
        BodyChunk hitChunk = obj.bodyChunks[obj.bodyChunks.Length / 2];

        if (Graphics != null) Graphics.CauseBoioioing(hitChunk, hitChunk.vel);

        Grab(obj, graspUsed, hitChunk.index, Grasp.Shareability.CanNotShare, 0.4f, false, true);
    }

    public virtual void HitCreature(Creature ctr, BodyChunk hitChunk, PhysicalObject.Appendage.Pos appPos)
    {
        // Damaging bubbles deal Violence credited to the anchor or creator; others only stun.
        // Either way the target gets air. For a player with lungsFac 1 and radius 1, air rises by
        // 30 / 40 = 0.75; at radius 32 the gain is 30 * 16 / 40 = 12 and is clamped to 1.
        if (bblState.damaging) ctr.Violence(attachedChunk ?? creator, Bubble.vel, hitChunk, appPos, Element, Damage, StunTime);
        else ctr.Stun(StunTime);

        if (ctr is Player player && player.airInLungs < 1f) player.airInLungs = Mathf.Min(1f, player.airInLungs + (30f * Mathf.Pow(Bubble.rad, 0.8f) / (40f * player.slugcatStats.lungsFac)));
        else if (ctr is AirBreatherCreature breather && breather.lungs < 1f) breather.lungs = Mathf.Min(1f, breather.lungs + (30f * Mathf.Pow(Bubble.rad, 0.8f) / breather.Template.lungCapacity));
        else if (ctr is VultureGrub vulGrub) vulGrub.lungs = 1f;
        else if (ctr is TubeWorm tubeWorm) tubeWorm.lungs = 1f;
    }

    /// <summary>
    /// Bubbles can never be picked up by creatures.
    /// </summary>
    public override bool CanBeGrabbed(Creature grabber) => false;

    /// <summary>
    /// Outside hits go straight to BubbleViolence. A null momentum becomes the zero vector, and the
    /// damage type is not used.
    /// </summary>
    public override void Violence(BodyChunk source, Vector2? dirAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos appPos, DamageType type, float damage, float stunBonus) => BubbleViolence(source, appPos, dirAndMomentum.GetValueOrDefault(), damage, stunBonus);

    /// <summary>
    /// Works out shrink and pop pressure from a hit. Damage is multiplied by 25 and doubled for
    /// sources of mass 5 or less. stunBonus is divided by 75 and multiplied by 1 to 3 as momentum
    /// goes from 6 to 30. popFac grows by Lerp(1, stunBonus, SizeFac), so a tiny bubble pops almost
    /// at once, while a full one with stunBonus 30 and low momentum adds 0.4 per hit.
    /// </summary>
    public virtual void BubbleViolence(BodyChunk source, PhysicalObject.Appendage.Pos appPos, Vector2 dirAndMomentum, float damage, float stunBonus, bool HarmlessPop = false)
    {
        // Ignore any chunks the weapon came into contact with during its thrown phase as soon as they are filled
        if (source?.owner is Weapon wep && WeaponData.TryGetValue(wep, out WeaponInfo info))
        {
            // A flying weapon strains each bubble once. The bubble is recorded only while
            // tangible, together with the weapon's velocity at that moment.
            if (info.BubblesHitDuringFlight.Contains(this)) return;
            if (Tangible)
            {
                info.BubblesHitDuringFlight.Add(this);
                info.velOnBubbleHit = dirAndMomentum;
            }
        }


        damage *= 25f;
        if (source != null) damage *= Custom.LerpMap(source.mass, 5f, 10f, 2f, 1f);



        stunBonus /= 75f;
        if (dirAndMomentum != default) stunBonus *= Custom.LerpMap(dirAndMomentum.magnitude, 6f, 30f, 1f, 3f);
        bool wasAtMinRadius = Bubble.rad <= MinRadius;
        float popFacDelta = popFac;
        popFac = Mathf.Min(1f, popFac + Mathf.Lerp(1f, stunBonus, SizeFac));
        bool popBubble = !wasAtMinRadius && popFac >= 1f;
        float radiusLost = Bubble.rad;
        // A hit with momentum of 24 or more, or a pop, drops the radius straight to MinRadius.
        // Otherwise the scaled damage is subtracted.
        Bubble.rad = popBubble || dirAndMomentum.magnitude >= 24f ? MinRadius : Mathf.Max(MinRadius, Bubble.rad - damage);
        radiusLost -= Bubble.rad;
        popFacDelta -= popFac;
        // A hit that did not fill popFac still pops the bubble if it shrank it from above
        // MinRadius down to MinRadius.
        if (!popBubble && radiusLost > MinRadius) popBubble = !wasAtMinRadius && Bubble.rad <= MinRadius;




        if (Graphics != null) Graphics.CauseBoioioing(source, dirAndMomentum * (1f + stunBonus) * 5f);


        
        if (room == null) return;

        // Play terrain impact sounds
        room.PlaySound(SoundID.Swollen_Water_Nut_Terrain_Impact, Bubble.pos, (popBubble ? 1f : 2f) + Mathf.Min(1f, damage), 2f - 1.5f * popFacDelta);

        if (room.BeingViewed)
        {
            // Lerp clamps its factor, so scaled damage of 1 or more uses the size-based count: 0
            // to 8 particles as lastRadius goes up to 100. Smaller damage blends toward 2. A pop
            // doubles the count.
            int particleStrength = (int)Mathf.Lerp(2f, Custom.LerpMap(lastRadius, MinRadius, 100, 0, 8), damage);

            if (popBubble) particleStrength *= 2;

            Vector2 midPos = source != null ? Vector2.Lerp(Bubble.pos, source.pos, 0.5f) : Bubble.pos;

            while (particleStrength > 0)
            {
                particleStrength -= 1;
                Vector2 particlePos = Bubble.pos + Custom.RNV() * Mathf.Pow(UnityEngine.Random.value, 0.7f) * lastRadius * 3;
                particlePos = Vector2.Lerp(particlePos, midPos, UnityEngine.Random.value * 0.5f);
                Vector2 particleVel = Custom.DirVec(midPos, particlePos) * dirAndMomentum.magnitude * UnityEngine.Random.Range(0.7f, 1.3f) * 2f;
                particleVel *= Custom.LerpMap(Custom.Dist(midPos, particlePos), 0f, lastRadius * 3, 1f, 0.2f);
                // Particles that land under water become air bubbles; the rest become coloured
                // drops.
                if (room.PointSubmerged(particlePos + particleVel)) EmitBubble(particlePos, particleVel.magnitude * UnityEngine.Random.Range(0.7f, 1.3f));
                else WaterDrop(particlePos, particleVel);
            }
        }

        if (popBubble)
        {
            if (Winterized)
            {
                room.PlaySound(SoundID.Coral_Circuit_Break, Bubble, false, 1f, 2f - 0.75f * radiusLost);
            }

            if (Voided)
            {
                room.PlaySound(SoundID.Firecracker_Bang, Bubble, false, 1f, 1f - 0.5f * radiusLost);
            }

            if (!Winterized && !Voided)
            {
                room.PlaySound(SoundID.Water_Nut_Swell, Bubble, false, 2.25f, 1.5f - 0.75f * radiusLost);
            }

            // The radius just lost sets how much air Pop hands out.
            Pop(radiusLost, HarmlessPop, source?.owner, appPos, 1f);
        }

        else
        {
            // Releases waterbreath stored in the lungs
            for (int j = 0; j < room.physicalObjects.Length; j++)
            {
                foreach (PhysicalObject physicalObject in room.physicalObjects[j])
                {
                    if (physicalObject == null || physicalObject == this) continue;

                    foreach (BodyChunk bodyChunk in physicalObject.bodyChunks)
                    {
                        // Reach scales with radiusLost, so a hit that shrank the bubble by nothing
                        // releases no air. Submersion of both the chunk and the bubble can triple
                        // the base reach.
                        float checkRadius = Mathf.Lerp(lastRadius, MaxRadius, 0.2f) * 10;
                        checkRadius *= 1f + (bodyChunk.submersion * Bubble.submersion * 2f);
                        checkRadius += bodyChunk.rad + lastRadius;
                        checkRadius *= radiusLost;

                        if (!Custom.DistLess(bodyChunk.pos, Bubble.pos, checkRadius) || !room.VisualContact(bodyChunk.pos, Bubble.pos)) continue;

                        // closeness is 0 at the edge of the reach and 1 from half the reach
                        // inward. It scales breather air and leech stun.
                        float closeness = Mathf.InverseLerp(checkRadius, checkRadius / 2f, Vector2.Distance(bodyChunk.pos, Bubble.pos) + bodyChunk.rad + lastRadius);


                        // We don't need to damage the creatures like we do it when popping the bubble

                        if (physicalObject is Player player) // For players, we just increase their air amount
                        {
                            float airAmount = 30f * Mathf.Pow(lastRadius, 0.8f);
                            airAmount /= 40f * player.slugcatStats.lungsFac;
                            player.airInLungs = Mathf.Min(1f, player.airInLungs + (airAmount * radiusLost));
                        }
                        else if (physicalObject is AirBreatherCreature breather) // Breathers too, also accounting for their respective lung capacities
                        {
                            float airAmount = 2000f * (closeness / breather.Template.lungCapacity);
                            breather.lungs = Mathf.Min(1f, breather.lungs + (airAmount * radiusLost));
                        }
                        else if (physicalObject is Leech leech) // Leeches are stunned based on how far they are from the bubble
                        {
                            // Only the plain Leech template hears the click; every Leech still
                            // gets the stun.
                            if (leech.Template.type == CreatureTemplate.Type.Leech)
                            {
                                leech.HeardSnailClick(Bubble.pos);
                            }

                            leech.Stun((int)(StunTime * closeness * radiusLost));
                        }
                        else if (physicalObject is VultureGrub vultureGrub) vultureGrub.lungs = 1f;
                        else if (physicalObject is TubeWorm tubeWorm) tubeWorm.lungs = 1f;

                        // Only the first chunk of each object that is in range and in sight is
                        // handled, so no object is affected twice.
                        break;
                    }
                }
            }
        }
    }



    /// <summary>
    /// Ends the bubble. It stuns the anchor owner or the creator for 10 ticks, shows and plays the
    /// pop, splashes the room's water, and then, unless Harmless, affects every nearby object
    /// before calling Destroy. airReleaseFac scales how much air players and breathers get.
    /// </summary>
    public virtual void Pop(float airReleaseFac, bool Harmless = false, PhysicalObject hitObject = null, PhysicalObject.Appendage.Pos hitApp = null, float pitchMult = 1f)
    {
        growCooldown = 400;

        if (attachedChunk?.owner != null && attachedChunk.owner is Creature attachedOwner) attachedOwner.Stun(10);
        else if (creator?.owner != null && creator.owner is Creature owner) owner.Stun(10);
        room.PlaySound(SoundID.Water_Nut_Swell, Bubble.pos, 2.25f, SfxPitch);



        // Splash radius sits 20% of the way from ten times the last radius to ten times MaxRadius,
        // and doubles when fully submerged.
        float checkRadius = Mathf.Lerp(lastRadius * 10, MaxRadius * 10, 0.2f);
        if (Submersion == 1f) checkRadius *= 2f;



        // Create the spikes that look like bathwater spikes
        if (room.BeingViewed)
        {
            float viewFac = Mathf.InverseLerp(0f, MaxRadius, lastRadius);

            var exSpike = new ExplosionSpikes(
                room, // Room
                Bubble.pos, // Position
                (int)Mathf.Lerp(3f, 6f, viewFac) + UnityEngine.Random.Range(1, 4), // Amount (4 ~ 9)
                lastRadius,
                25f,
                Mathf.Lerp(12f, 8f, viewFac),
                Mathf.Lerp(12f, 24f, viewFac),
                Color.white); // Color

            room.AddObject(exSpike);

            if (Voided)
            {
                room.PlaySound(SoundID.Firecracker_Burn, Bubble, false, 0.4f, 0.5f + UnityEngine.Random.value * 1.5f);
                room.AddObject(new Explosion.ExplosionLight(Bubble.pos, Bubble.rad, 1f, 7, currentColor));
                room.AddObject(new ShockWave(Bubble.pos, Bubble.rad * 3f, 0.05f, 10, true));
                room.ScreenMovement(Bubble.pos, default, 0.2f);
                room.InGameNoise(new Noise.InGameNoise(Bubble.pos, 3000f, this, 1.1f));
            }
        }

        if (room.waterObject != null)
        {
            float splashFac = 1f + Submersion;
            room.waterObject.Explosion(Bubble.pos, checkRadius, splashFac * 3f);
        }

        if (Harmless) Destroy();
        else
        {
            for (int j = 0; j < room.physicalObjects.Length; j++)
            {
                foreach (PhysicalObject physicalObject in room.physicalObjects[j])
                {
                    // Only the bubble itself and the anchor's owner are skipped here. The creator
                    // is still pushed and stunned; ExcludeFromPopDamage protects it only from
                    // sapphiric damage.
                    if (physicalObject == null || physicalObject == this || (attachedChunk?.owner != null && attachedChunk.owner == physicalObject)) continue;

                    foreach (BodyChunk bodyChunk in physicalObject.bodyChunks)
                    {
                        // Reach is the last radius, up to tripled when both the chunk and the
                        // bubble are submerged, plus the chunk's radius.
                        checkRadius = lastRadius;
                        checkRadius *= 1f + (bodyChunk.submersion * Submersion * 2f);
                        checkRadius += bodyChunk.rad;

                        if (!Custom.DistLess(bodyChunk.pos, Bubble.pos, checkRadius) || !room.VisualContact(bodyChunk.pos, Bubble.pos)) continue;

                        // forceTranslate is 0 at the edge and 1 from half the reach inward, so
                        // stun goes up to 24 ticks. The push is divided by chunk mass, so light
                        // objects fly further.
                        float forceTranslate = Mathf.InverseLerp(checkRadius, checkRadius / 2f, Vector2.Distance(bodyChunk.pos, Bubble.pos));
                        int stun = (int)(24f * forceTranslate);

                        Vector2 pushForce = Custom.DirVec(Bubble.pos, bodyChunk.pos) * forceTranslate * (1f + bodyChunk.submersion * Submersion * 2f) * lastRadius * 0.04f / bodyChunk.mass;

                        bodyChunk.vel += pushForce;

                        // The player branch, with air and the Saint's fivefold stagger, needs
                        // MoreSlugcats. Without it, players fall to the general Creature branch
                        // and are only stunned.
                        if (ModManager.MSC && physicalObject is Player player)
                        {
                            float airAmount = 30f * Mathf.Pow(lastRadius, 0.8f);
                            airAmount /= 40f * player.slugcatStats.lungsFac;
                            player.airInLungs = Mathf.Min(1f, player.airInLungs + (airAmount * airReleaseFac));

                            if (player.SlugCatClass == MoreSlugcatsEnums.SlugcatStatsName.Saint) player.SaintStagger(stun * 5);
                            else player.Stun(stun);
                        }
                        else if (physicalObject is Leech leech)
                        {
                            if (leech.Template.type == CreatureTemplate.Type.Leech) leech.HeardSnailClick(Bubble.pos);

                            // A leech touching the bubble's surface dies. Farther ones are stunned
                            // in proportion to their submersion.
                            if (Custom.DistLess(Bubble.pos, bodyChunk.pos, lastRadius + bodyChunk.rad)) leech.Die();
                            else
                            {
                                stun = (int)(stun * bodyChunk.submersion);
                                leech.Stun(stun);
                            }
                        }
                        else if (physicalObject is Creature ctr)
                        {
                            ctr.Stun(stun);

                            if (ctr is AirBreatherCreature breather)
                            {
                                float airAmount = 30f * Mathf.Pow(lastRadius, 0.8f);
                                airAmount /= breather.Template.lungCapacity;
                                breather.lungs = Mathf.Min(1f, breather.lungs + (airAmount * airReleaseFac));
                            }
                            else if (ctr is VultureGrub vultureGrub) vultureGrub.lungs = 1f;
                            else if (ctr is TubeWorm tubeWorm) tubeWorm.lungs = 1f;
                        }

                        // Sapphiric bubbles also hurt creatures, except other bubbles, the creator
                        // and the anchor's owner, with up to 80% of Damage near the centre.
                        if (bblState.sapphiric && physicalObject is Creature victim && !ExcludeFromPopDamage(victim)) victim.Violence(Bubble, pushForce * 0.5f, bodyChunk, hitApp, Element, Damage * forceTranslate * 0.8f, 0f);

                        break;
                    }
                }
            }

            Destroy();
        }
    }

    public virtual bool ExcludeFromPopDamage(Creature target)
    {
        if (target == null) return false;

        if (target is ImpactBubble || (creator?.owner != null && creator.owner == target) || (attachedChunk?.owner != null && attachedChunk.owner == target)) return true;

        return false;
    }

    /// <summary>
    /// Bubbles ignore stuns.
    /// </summary>
    public override void Stun(int stun) { }
    public override void Die() => bblState.Die();
    /// <summary>
    /// Grasps are let go before removal so caught objects are not left held by a deleted bubble.
    /// </summary>
    public override void Destroy() { LoseAllGrasps(); base.Destroy(); }

    public virtual void EmitBubble(Vector2 emitPos = default, float force = -1)
    {
        // The default position is a random point inside the bubble's visible size. A negative
        // force means a random 6 to 16.
        if (emitPos == default) emitPos = Bubble.pos + Custom.RNV() * UnityEngine.Random.value * FinalSize;
        if (force < 0) force = UnityEngine.Random.Range(6f, 16f);

        // Bubbles under 10% of their maximum size emit air with no velocity; the speed reaches
        // full force at 45%.
        Vector2 emitVel = Custom.RNV() * force * Mathf.InverseLerp(0.1f, 0.45f, SizeFac);
        AirBubble newAirBub = new AirBubble(null, emitPos, emitVel, false, false)
        {
            age = 600 - UnityEngine.Random.Range(20, UnityEngine.Random.Range(30, 80))
        };

        room.AddObject(newAirBub);
    }

    public virtual void WaterDrop(Vector2 pos, Vector2 vel)
    {
        // Unity's integer Range excludes its upper bound, so drops last 120 to 180 ticks.
        int randomLifeTime = UnityEngine.Random.Range(120, 181);
        Spark waterDrop = new Spark(pos, vel, currentColor, default, randomLifeTime, randomLifeTime);
        room.AddObject(waterDrop);
    }
}
