/*
 * Draws and animates a Weaver creature: a body mesh, a head dot, eight jointed legs, two
 * mandibles, chains of frill scales, a bubble shield and an optional glow light. The constructor
 * builds the physical parts and seeds scale layout and a possible dead leg from the creature's ID,
 * then calls Reset. Each tick, Update steps the tail, mandibles, legs and body flip, scales and
 * shield wobble in a fixed order, storing last-tick copies of most values. DrawSprites blends
 * those pairs by timeStacker and places sprites at indices given by the layout properties near the
 * end of the class. Colours come from ApplyPalette and are refreshed only when darkness or related
 * inputs change.
 */
using RWCustom;
using UnityEngine;

namespace BubbleWeavers.Creatures;

/// <summary>
/// Graphics module whose owner must be a Weaver; BW is that cast, and most members read its chunks,
/// flags and params.
/// </summary>
public class WeaverGraphics : GraphicsModule
{
    /// <summary>
    /// The base is built with its second argument false; every field the later methods index is
    /// allocated here before Reset runs.
    /// </summary>
    public WeaverGraphics(PhysicalObject owner) : base(owner, false)
    {

        // Tail end hangs off the Back chunk; TailEndUpdate ties it behind the body each tick.
        this.tailEnd = new GenericBodyPart(this, 3f, 0.5f, 0.99f, BW.Back);
        this.mandibles = new GenericBodyPart[2];
        for (int i = 0; i < this.mandibles.GetLength(0); i++)
        {
            this.mandibles[i] = new GenericBodyPart(this, 1f, 0.5f, 0.9f, BW.Head);
        }
        // First index is the side (0 or 1), second the slot from front (0) to back (3); LegSprite,
        // legFooting and the spikesDir divisor all assume this 2 by 4 shape.
        this.legs = new Limb[2, 4];
        this.legFlips = new float[this.legs.GetLength(0), this.legs.GetLength(1), 2];
        this.legsTravelDirs = new Vector2[this.legs.GetLength(0), this.legs.GetLength(1)];
        for (int j = 0; j < this.legs.GetLength(0); j++)
        {
            for (int k = 0; k < this.legs.GetLength(1); k++)
            {
                // Each limb gets a number from 0 to 7 from side and slot, e.g. side 1, slot 2
                // gives 6.
                this.legs[j, k] = new Limb(this, BW.Head, (j * 4) + k, 0.25f, 0.7f, 0.99f, 24f, 0.95f);
            }
        }

        legLength = BW.Params.Body_LegLength;

        // Eleven slots hold one tail end, two mandibles and eight legs; changing any part count
        // means changing this size too.
        this.bodyParts = new BodyPart[11];
        this.bodyParts[0] = this.tailEnd;
        this.bodyParts[1] = this.mandibles[0];
        this.bodyParts[2] = this.mandibles[1];
        int bodyPartIndex = 3;
        for (int l = 0; l < this.legs.GetLength(0); l++)
        {
            for (int m = 0; m < this.legs.GetLength(1); m++)
            {
                this.bodyParts[bodyPartIndex] = this.legs[l, m];
                bodyPartIndex++;
            }
        }
        this.legFooting = new bool[this.legs.Length];
        this.totalScales = 0;
        // The global Unity random state is saved so the ID-seeded sequence below stays local to
        // this constructor.
        Random.State state = UnityEngine.Random.state;
        UnityEngine.Random.InitState(this.BW.abstractCreature.ID.RandomSeed);
        // Integer Random.Range excludes its upper bound, so the inner call gives 20 to 27 and the
        // outer gives 12 up to one below that, at most 26 scale chains.
        this.scales = new Vector2[UnityEngine.Random.Range(12, UnityEngine.Random.Range(20, 28))][,];
        this.scaleStuckPositions = new Vector2[this.scales.Length];
        this.scaleSpecs = new Vector2[this.scales.Length, 2];
        // Random.value raised to 0.8 is never smaller than the value itself, so the added offset
        // in -0.25 to 0.25 leans toward thicker legs.
        legsThickness = BW.Params.Body_LegWidth + Mathf.Lerp(-0.25f, 0.25f, Mathf.Pow(Random.value, 0.8f));
        bodyThickness = Mathf.Lerp(0.9f, 1.2f, Random.value);

        int cnt = 0;
        for (int n = 0; n < this.scales.Length; n++)
        {
            // Each chain has 3 segments; column 0 is position, 1 last position, 2 velocity, and
            // column 3 only uses x to store the segment's sprite offset.
            this.scales[n] = new Vector2[3, 4];
            this.totalScales += this.scales[n].GetLength(0);
            for (int p = 0; p < this.scales[n].GetLength(0); p++)
            {
                // The offset runs across all chains, so with 15 chains the segments take offsets 0
                // to 44 and totalScales ends at 45.
                this.scales[n][p, 3].x = cnt;
                cnt++;
            }
            // y places the scale along the body (-1 rear, 1 toward head) and x sets its sideways
            // offset in ScaleAttachPos.
            this.scaleStuckPositions[n] = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
            // y is the segment rest length (5) used by ScaleUpdate; the root rests at twice that
            // from its attach point.
            this.scaleSpecs[n, 0] = new Vector2(0.3f + (0.3f * UnityEngine.Random.value), 5f);
            // A random direction up to length 0.5, turned with the body in ScaleUpdate to give
            // each chain its own drift.
            this.scaleSpecs[n, 1] = RWCustom.Custom.RNV() * 0.5f;
        }
        // About one creature in three gets one permanently dangling leg; when this branch is
        // skipped, deadLeg keeps its default of (-1, -1), which is no leg.
        if (UnityEngine.Random.value < 0.33333334f)
        {
            this.deadLeg = new IntVector2(UnityEngine.Random.Range(0, this.legs.GetLength(0)), UnityEngine.Random.Range(0, this.legs.GetLength(1)));
        }
        // Restoring the saved state means game randomness after construction does not continue
        // from this creature's seeded sequence.
        UnityEngine.Random.state = state;
        // Reset must run after scales exist, since it writes every scale position.
        this.Reset();
    }

    /// <summary>
    /// Puts every scale segment at the head with last position equal to position and zero velocity,
    /// so the next draw shows no streak from a stale point.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        for (int i = 0; i < this.scales.Length; i++)
        {
            for (int j = 0; j < this.scales[i].GetLength(0); j++)
            {
                this.scales[i][j, 0] = BW.Head.pos;
                this.scales[i][j, 1] = BW.Head.pos;
                this.scales[i][j, 2] *= 0f;
            }
        }
    }


    public override void Update()
    {
        base.Update();
        // Saved before the increment so DrawSprites can blend between the two values.
        this.lastBreathCounter = this.breathCounter;
        if (!this.BW.dead)
        {
            // Grows by 0 to 1 per tick while alive; Sin(breathCounter / 10) drives the scale
            // spread in ScaleDir and the body width in DrawSprites.
            this.breathCounter += UnityEngine.Random.value;
        }
        // Unconscious or footless creatures hold the counter at 30; once footing returns it counts
        // down, and it is cleared at once if CanTraverseOverTile(zero) is true.
        if (!this.BW.Consious || !this.BW.Footing)
        {
            this.legsDangleCounter = 30;
        }
        else if (this.legsDangleCounter > 0)
        {
            this.legsDangleCounter--;
            if (BW.Footing && BW.CanTraverseOverTile(new Vector2(0, 0)))
            {
                this.legsDangleCounter = 0;
            }
        }
        // Copied before BodyflipAndLegsUpdate changes bodyFlip, so ScaleAttachPos and DrawSprites
        // can interpolate.
        this.lastFlip = this.bodyFlip;
        this.TailEndUpdate();
        this.BodyRotationsUpdate();
        // spikesDir is zeroed, summed over the eight legs inside BodyflipAndLegsUpdate, then
        // divided by 8 to an average; ScaleUpdate reads it through ScaleDir, so this order must
        // hold.
        this.spikesDir *= 0f;
        this.BodyflipAndLegsUpdate();
        this.spikesDir /= 8f;
        // Scale physics is skipped while culled; DrawSprites also returns early then, so stale
        // scales are not drawn.
        if (!base.culled)
        {
            this.ScaleUpdate();
        }
        this.BubbleShieldUpdate();
        if (BW.Params.Glows)
        {
            UpdateGlow();
        }
    }

    public virtual void TailEndUpdate()
    {
        this.tailEnd.Update();
        // Target point sits 5 units behind Back along the body and 10 units to the side scaled by
        // bodyFlip, so the tail swings as the body flips.
        this.tailEnd.ConnectToPoint(this.BW.Back.pos - this.BW.BodyDir * 5f + RWCustom.Custom.PerpendicularVector(-this.BW.BodyDir) * this.bodyFlip * 10f, 3f, false, 0.2f, this.BW.Back.vel, 0.5f, 0.1f);
        // Constant downward pull plus a pull against the body direction keep the tail trailing.
        this.tailEnd.vel.y -= 0.4f;
        this.tailEnd.vel -= this.BW.BodyDir * 0.8f;
        if (!this.BW.dead)
        {
            // Breathing push while alive; breathDir is re-rolled on about one tick in ten to a
            // random direction and length under 1.
            this.tailEnd.vel += this.breathDir * 0.7f;
            if (UnityEngine.Random.value < 0.1f)
            {
                this.breathDir = RWCustom.Custom.RNV() * UnityEngine.Random.value;
            }
        }
    }

    public virtual void BodyRotationsUpdate()
    {
        this.lastMandiblesCharge = this.mandiblesCharge;
        // Maps the creature's mandibleCharge so 0.1 or less gives 0 and 0.7 or more gives 1; e.g.
        // 0.4 gives 0.5.
        this.mandiblesCharge = Mathf.InverseLerp(0.1f, 0.7f, this.BW.mandibleCharge);
        Vector2 headDir = RWCustom.Custom.DirVec(this.BW.Back.pos, this.BW.Head.pos);
        BodyChunk grabbedChunk = (this.BW.Grip != null) ? this.BW.Grip.grabbedChunk : null;
        for (int i = 0; i < this.mandibles.Length; i++)
        {
            this.mandibles[i].Update();
            // At charge 0 each mandible is held within 10 units of a point 10 ahead of the head;
            // at full charge the point is the head itself and the radius 20.
            this.mandibles[i].ConnectToPoint(this.BW.Head.pos + (headDir * 10f) * (1f - this.mandiblesCharge), 10f + 10f * this.mandiblesCharge, false, 0f, this.BW.Head.vel, 0.3f, 0.05f);
            // Each mandible keeps its own side (-1 or 1) when the body is level; with bodyFlip 1
            // and charge 0 the blend weight is 0.85, so mandible 0 moves from -1 to 0.7 while
            // mandible 1 stays at 1.
            float sideFlip = Mathf.Lerp(i == 0 ? -1f : 1f, this.bodyFlip * (1f - 2f * this.mandiblesCharge), Mathf.Abs(this.bodyFlip * (1f - 2f * this.mandiblesCharge)) * 0.85f);
            // Charge blends two pushes: uncharged, a unit push forward and sideways; charged, a
            // spring pulling a seventh of the way toward a point 20 units out to the side of the
            // head.
            this.mandibles[i].vel += Vector2.Lerp((headDir + (Custom.PerpendicularVector(headDir) * sideFlip * Mathf.Lerp(2.2f, 1.1f, Mathf.Abs(this.bodyFlip)))).normalized * (1f - this.mandiblesCharge), (this.BW.Head.pos + (Custom.PerpendicularVector(headDir) * sideFlip + headDir * Mathf.Lerp(2f, 0.5f, this.BW.mandibleCharge)).normalized * 20f - this.mandibles[i].pos) / 7f, this.mandiblesCharge);
            if (grabbedChunk != null)
            {
                // While something is held, each mandible moves halfway to the grabbed chunk every
                // tick and its velocity is damped.
                this.mandibles[i].pos = Vector2.Lerp(this.mandibles[i].pos, grabbedChunk.pos, 0.5f);
                this.mandibles[i].vel *= 0.7f;
            }
            if (this.BW.Consious)
            {
                // Small random twitch only while conscious.
                this.mandibles[i].vel += RWCustom.Custom.RNV() * UnityEngine.Random.value;
            }
        }
    }

    public virtual void BodyflipAndLegsUpdate()
    {
        Vector2 bodyPerp = RWCustom.Custom.PerpendicularVector(this.BW.Head.pos, this.BW.Back.pos);
        // Repeated 0.5 blends weight later legs most: the last leg counts 1/2, the one before 1/4,
        // and the bubble start point only 1/256.
        Vector2 legsDir = this.BW.Bubble.pos;
        for (int i = 0; i < this.legs.GetLength(0); i++)
        {
            for (int j = 0; j < this.legs.GetLength(1); j++)
            {
                legsDir = Vector2.Lerp(legsDir, this.legs[i, j].pos, 0.5f);
            }
        }
        legsDir = RWCustom.Custom.DirVec(this.BW.Bubble.pos, legsDir);
        // Squared absolute dot is 1 when the legs lie along the body axis and 0 when fully to one
        // side.
        float axisAlignment = Vector2.Dot(legsDir, this.BW.BodyDir);
        axisAlignment = Mathf.Pow(Mathf.Abs(axisAlignment), 2f);
        // Legs fully to one side push bodyFlip toward -1 or 1; legs along the axis push it toward
        // 0.
        if (Vector2.Dot(legsDir, -bodyPerp) > Vector2.Dot(legsDir, bodyPerp))
        {
            this.bodyFlip = RWCustom.Custom.LerpAndTick(this.bodyFlip, axisAlignment - 1f, 0.075f, 0.05f);
        }
        else
        {
            this.bodyFlip = RWCustom.Custom.LerpAndTick(this.bodyFlip, 1f - axisAlignment, 0.075f, 0.05f);
        }
        // A solid tile 20 units to a side of the head adds 0.8 toward that side and one at 40 adds
        // 0.4; when CanTraverseOverTile(zero) is false, accessible non-air tiles count instead
        // with 0.4 near and 0.8 far. The two sides are summed, so equal hits cancel.
        float wallFlip = 0f;
        if (this.BW.Consious)
        {
            // v is an offset to one side of the head; the probes look one and two offsets away.
            Vector2 v = RWCustom.Custom.PerpendicularVector(this.BW.Head.pos, this.BW.Back.pos) * 20f;
            if (this.BW.room.GetTile(this.BW.Head.pos + v).Solid)
            {
                wallFlip += 0.8f;
            }
            else if (this.BW.room.GetTile(this.BW.Head.pos + v * 2f).Solid)
            {
                wallFlip += 0.4f;
            }
            else if (!BW.CanTraverseOverTile(new Vector2(0, 0)))
            {
                if (this.BW.TileAccessibleAndNotOverAir(this.BW.Head.pos + v, this.BW.Template))
                {
                    wallFlip += 0.4f;
                }
                else if (this.BW.TileAccessibleAndNotOverAir(this.BW.Head.pos + v * 2f, this.BW.Template))
                {
                    wallFlip += 0.8f;
                }
            }
            if (this.BW.room.GetTile(this.BW.Head.pos - v).Solid)
            {
                wallFlip -= 0.8f;
            }
            else if (this.BW.room.GetTile(this.BW.Head.pos - v * 2f).Solid)
            {
                wallFlip -= 0.4f;
            }
            else if (!BW.CanTraverseOverTile(new Vector2(0, 0)))
            {
                if (this.BW.TileAccessibleAndNotOverAir(this.BW.Head.pos - v, this.BW.Template))
                {
                    wallFlip -= 0.4f;
                }
                else if (this.BW.TileAccessibleAndNotOverAir(this.BW.Head.pos - v * 2f, this.BW.Template))
                {
                    wallFlip -= 0.8f;
                }
            }
        }
        // Wall pull is applied after the leg-based flip, so near walls it has the last say in this
        // tick.
        if (wallFlip != 0f)
        {
            this.bodyFlip = RWCustom.Custom.LerpAndTick(this.bodyFlip, wallFlip, 0.07f, 0.05f);
        }
        float bodyAngle = RWCustom.Custom.AimFromOneVectorToAnother(this.BW.Back.pos, this.BW.Head.pos);
        int legIndex = 0;
        // Reallocated every call so all entries start false and only legs passing the check below
        // are set.
        this.legFooting = new bool[this.legs.Length];
        for (int k = 0; k < this.legs.GetLength(0); k++)
        {
            for (int l = 0; l < this.legs.GetLength(1); l++)
            {
                // 0 for slot 0 and 1 for slot 3; slot 1 gives 1/3.
                float frontToBack = Mathf.InverseLerp(0f, this.legs.GetLength(1) - 1, l);
                // Each leg's step phase is offset by a quarter of runCycle, so with 8 legs the
                // cycle staggers; stepPhase runs 0 to 1 and marks how far into its swing this leg is.
                float stepPhase = 0.5f + 0.5f * Mathf.Sin((this.BW.runCycle + legIndex * 0.25f) * Mathf.PI);
                // Front legs (frontToBack = 0) add their full direction and back legs add none, so
                // spikesDir leans toward where the front legs are.
                this.spikesDir += RWCustom.Custom.DirVec(this.BW.Head.pos, this.legs[k, l].pos) * (1f - frontToBack);
                // Previous knee flip is kept for interpolation in DrawSprites.
                this.legFlips[k, l, 1] = this.legFlips[k, l, 0];
                // Only legs that moved more than 2 units since last tick may update, with chance
                // stepPhase / 2.
                if (UnityEngine.Random.value < stepPhase * 0.5f && !RWCustom.Custom.DistLess(this.legs[k, l].lastPos, this.legs[k, l].pos, 2f))
                {
                    if (UnityEngine.Random.value < stepPhase)
                    {
                        // Knee bend eases toward the leg's side sign, blended toward bodyFlip as
                        // the body flips further.
                        this.legFlips[k, l, 0] = RWCustom.Custom.LerpAndTick(this.legFlips[k, l, 0], Mathf.Lerp(k == 0 ? -1f : 1f, this.bodyFlip, Mathf.Abs(this.bodyFlip)), 0.01f, UnityEngine.Random.value / 6f);
                    }
                    if (UnityEngine.Random.value < stepPhase)
                    {
                        // With stepPhase 1 the exponent is 0.1, so the travel direction jumps
                        // almost fully to travelDir; with stepPhase 0 the blend weight is plain
                        // Random.value.
                        this.legsTravelDirs[k, l] = Vector2.Lerp(this.legsTravelDirs[k, l], this.BW.travelDir, Mathf.Pow(UnityEngine.Random.value, 1f - (0.9f * stepPhase)));
                    }
                }
                // Unconscious legs flail in random directions at the deathConvulsions rate, or
                // with jump_charge above 0 lose their travel direction.
                if (!this.BW.Consious && UnityEngine.Random.value < this.BW.deathConvulsions)
                {
                    this.legsTravelDirs[k, l] = RWCustom.Custom.RNV() * UnityEngine.Random.value;
                }
                else if (!this.BW.Consious && this.BW.jump_charge > 0f)
                {
                    this.legsTravelDirs[k, l] *= 0f;
                }
                this.legs[k, l].Update();
                // Dangling legs, legs in relative hunt mode, and the dead leg are all forced to
                // Dangle after the limb's own update.
                if (this.legsDangleCounter > 0 || this.legs[k, l].mode == Limb.Mode.HuntRelativePosition || (this.deadLeg.x == k && this.deadLeg.y == l))
                {
                    this.legs[k, l].mode = Limb.Mode.Dangle;
                }
                // When bodyAngle is exactly 0 the side sign comes from k instead; otherwise the fan
                // angle takes the opposite sign of the body's aim angle.
                Vector2 fanDir = RWCustom.Custom.DegToVec(bodyAngle + Mathf.Lerp(40f, 160f, frontToBack) * ((bodyAngle != 0f) ? (-Mathf.Sign(bodyAngle)) : ((k == 0) ? 1f : -1f)));
                // Target lies mostly along the travel direction (slerped 10% toward the fan
                // direction), reaching 0.85 legLength times sqrt(stepPhase); e.g. stepPhase 0.25
                // gives 0.425 legLength.
                Vector2 stepTarget = this.BW.Head.pos + (Vector2)Vector3.Slerp(this.legsTravelDirs[k, l], fanDir, 0.1f) * this.legLength * 0.85f * Mathf.Pow(stepPhase, 0.5f);
                // The foot is first kept within legLength of the step target, then within
                // legLength of the head.
                this.legs[k, l].ConnectToPoint(stepTarget, this.legLength, false, 0f, this.BW.Head.vel, 0.1f, 0f);
                this.legs[k, l].ConnectToPoint(this.BW.Head.pos, this.legLength, false, 0f, this.BW.Head.vel, 0.1f, 0f);
                // Near the bottom of its cycle (stepPhase < 0.1), while dangling, or for the dead leg,
                // the foot just drifts toward a hanging point and falls instead of seeking a grip.
                if (this.legsDangleCounter > 0 || stepPhase < 0.1f || (this.deadLeg.x == k && this.deadLeg.y == l))
                {
                    Vector2 target = stepTarget + fanDir * this.legLength * 0.5f;
                    if (!this.BW.Consious)
                    {
                        target = stepTarget + this.legsTravelDirs[k, l] * this.legLength * 0.5f;
                    }
                    // A hanging foot eases 5% per tick toward a point half a leg beyond the
                    // target, gains gravity, and jitters while conscious unless it is the dead
                    // leg.
                    this.legs[k, l].vel = Vector2.Lerp(this.legs[k, l].vel, target - this.legs[k, l].pos, 0.05f);
                    this.legs[k, l].vel.y -= 0.4f;
                    if (this.BW.Consious && (this.deadLeg.x != k || this.deadLeg.y != l))
                    {
                        this.legs[k, l].vel += RWCustom.Custom.RNV() * 3f;
                    }
                }
                else
                {
                    // Grip search aims one leg length past the step target along the fan
                    // direction.
                    Vector2 gripTarget = stepTarget + fanDir * this.legLength;
                    // The aim is pushed out to 0.1 legLength from the hunt point of any leg whose
                    // side and slot both differ from this one when it falls inside that distance.
                    for (int m = 0; m < this.legs.GetLength(0); m++)
                    {
                        for (int n = 0; n < this.legs.GetLength(1); n++)
                        {
                            if (m != k && n != l && RWCustom.Custom.DistLess(gripTarget, this.legs[m, n].absoluteHuntPos, this.legLength * 0.1f))
                            {
                                gripTarget = this.legs[m, n].absoluteHuntPos + RWCustom.Custom.DirVec(this.legs[m, n].absoluteHuntPos, gripTarget) * this.legLength * 0.1f;
                            }
                        }
                    }
                    float gripReachFactor = 1.2f;
                    if (!this.legs[k, l].reachedSnapPosition)
                    {
                        // Searches for a grip within 1.2 legLength until the limb has reached its
                        // snap position.
                        this.legs[k, l].FindGrip(this.BW.room, stepTarget, stepTarget, this.legLength * gripReachFactor, gripTarget, -2, -2, true);
                    }
                    else if (!RWCustom.Custom.DistLess(stepTarget, this.legs[k, l].absoluteHuntPos, this.legLength * gripReachFactor * Mathf.Pow(1f - stepPhase, 0.2f)))
                    {
                        this.legs[k, l].mode = Limb.Mode.Dangle;
                    }
                }
                // Footing counts only for a conscious, non-jumping creature's live leg in absolute
                // hunt mode that overlaps its hunt point and has snapped or stands on an
                // accessible non-air or submerged tile.
                if (this.BW.Consious && !this.BW.jump_ing && this.deadLeg != new IntVector2(k, l) && this.legs[k, l].mode == Limb.Mode.HuntAbsolutePosition && ((this.legs[k, l].reachedSnapPosition || (this.BW.room.aimap.TileAccessibleToCreature(this.legs[k, l].pos, this.BW.Template) && (this.BW.room.aimap.getAItile(this.legs[k, l].pos).acc != AItile.Accessibility.Air || this.BW.room.PointSubmerged(this.legs[k, l].pos)))) && this.legs[k, l].OverLappingHuntPos))
                {
                    // Flat index side * 4 + slot, matching the order legs were added to bodyParts.
                    this.legFooting[k * this.legs.GetLength(1) + l] = true;
                }
                legIndex++;
            }
        }

    }

    public virtual void ScaleUpdate()
    {
        Vector2 bodyDir = this.BW.BodyDir;
        float bodyAngle = RWCustom.Custom.VecToDeg(bodyDir);
        for (int i = 0; i < this.scales.Length; i++)
        {
            // Each chain is pushed along its ScaleDir, which also reads spikesDir and breathing.
            Vector2 gravity = this.ScaleDir(i) * 0.6f;
            // Rotating the chain's spec by the body angle keeps its drift fixed relative to the
            // body.
            Vector2 specDir = RWCustom.Custom.RotateAroundOrigo(this.scaleSpecs[i, 1], bodyAngle);
            Vector2 drift = Vector2.Lerp(specDir, -bodyDir, 0.2f);
            for (int j = 0; j < this.scales[i].GetLength(0); j++)
            {
                // Position-velocity step: last position saved, position moved by velocity,
                // velocity damped to 0.9 and pulled down by 0.9.
                this.scales[i][j, 1] = this.scales[i][j, 0];
                this.scales[i][j, 0] += this.scales[i][j, 2];
                this.scales[i][j, 2] *= 0.9f;
                this.scales[i][j, 2].y = this.scales[i][j, 2].y - 0.9f;
                if (this.scales[i].GetLength(0) > 4)
                {
                    var collisionData = scratchTerrainCollisionData.Set(scales[i][j, 0], scales[i][j, 1], scales[i][j, 2], 1f, new IntVector2(0, 0), BW.GoThroughFloors);
                    collisionData = SharedPhysics.HorizontalCollision(this.BW.room, collisionData);
                    collisionData = SharedPhysics.VerticalCollision(this.BW.room, collisionData);
                    collisionData = SharedPhysics.SlopesVertically(this.BW.room, collisionData);
                    this.scales[i][j, 0] = collisionData.pos;
                    this.scales[i][j, 2] = collisionData.vel;
                }
                // The ScaleDir push is strongest at the root segment (4) and falls toward 0 by
                // segment 8.
                this.scales[i][j, 2] += gravity * RWCustom.Custom.LerpMap(j, 0f, 8f, 4f, 0f, 0.5f);
                // Drift acts only on the back half: with 3 segments the start index is 3 / 2 = 1,
                // so segments 0 and 1 get none and segment 2 gets twice the drift.
                this.scales[i][j, 2] += drift * Mathf.InverseLerp(this.scales[i].GetLength(0) / 2, this.scales[i].GetLength(0) - 1, j) * 2f;
                if (j == 0)
                {
                    // The root is pulled to twice the rest length from its attach point, and the
                    // correction goes into both position and velocity.
                    Vector2 attachPos = this.ScaleAttachPos(i, 1f);
                    Vector2 rootPull = RWCustom.Custom.DirVec(this.scales[i][j, 0], attachPos) * (Vector2.Distance(this.scales[i][j, 0], attachPos) - this.scaleSpecs[i, 0].y * 2f);
                    // A just-popped shield strengthens the pull by 1 + 0.6 times the cue, e.g. 1.3
                    // at cue 0.5.
                    if (BW.shield_JustPoppedVisualCues > 0f)
                    {
                        rootPull *= 1f + BW.shield_JustPoppedVisualCues * 0.6f;
                    }
                    this.scales[i][j, 2] += rootPull;
                    this.scales[i][j, 0] += rootPull;
                }
                else
                {
                    // Half the excess over the rest length is moved to this segment and the same
                    // amount taken from the previous one, so the pair shares the correction.
                    Vector2 stretch = RWCustom.Custom.DirVec(this.scales[i][j, 0], this.scales[i][j - 1, 0]) * (Vector2.Distance(this.scales[i][j, 0], this.scales[i][j - 1, 0]) - this.scaleSpecs[i, 0].y) * 0.5f;
                    if (BW.shield_JustPoppedVisualCues > 0f)
                    {
                        stretch *= 1f + BW.shield_JustPoppedVisualCues * 0.3f;
                    }
                    this.scales[i][j, 2] += stretch;
                    this.scales[i][j, 0] += stretch;
                    this.scales[i][j - 1, 2] -= stretch;
                    this.scales[i][j - 1, 0] -= stretch;
                }
                if (j > 1)
                {
                    // A fixed 2-unit push apart from the segment two back stiffens the chain
                    // against folding.
                    Vector2 pushTwoBack = RWCustom.Custom.DirVec(this.scales[i][j, 0], this.scales[i][j - 2, 0]) * 2f;
                    this.scales[i][j, 2] -= pushTwoBack;
                    this.scales[i][j - 2, 2] += pushTwoBack;
                }
                if (j > 2)
                {
                    Vector2 pushThreeBack = RWCustom.Custom.DirVec(this.scales[i][j, 0], this.scales[i][j - 3, 0]) * 1f;
                    this.scales[i][j, 2] -= pushThreeBack;
                    this.scales[i][j - 3, 2] += pushThreeBack;
                }
            }
        }
    }

    public virtual void BubbleShieldUpdate()
    {
        this.shield_lastAmbientSquash = this.shield_AmbientSquash;
        // Rises by 1/120 per tick and wraps at 2, a 240-tick cycle that DrawSprites feeds into
        // 0.07 * Sin(pi * x).
        this.shield_AmbientSquash += 0.008333334f;
        if (this.shield_AmbientSquash > 2f)
        {
            this.shield_AmbientSquash -= 2f;
        }
        this.shield_lastBoioioing = this.shield_Boioioing;
        // Damped spring: velocity keeps 85% per tick and gains -x / 20, so the wobble rings back
        // toward 0.
        this.shield_Boioioing += this.shield_BoioioingSpeed;
        this.shield_BoioioingSpeed *= 0.85f;
        this.shield_BoioioingSpeed -= this.shield_Boioioing / 20f;
        this.shield_Boioioing = Mathf.Clamp(this.shield_Boioioing, -15f, 15f);
        // Bubble motion feeds the wobble: moving left or up raises it, right or down lowers it,
        // e.g. 15 units left in one tick adds 1.
        this.shield_Boioioing += (this.BW.Bubble.lastPos.x - this.BW.Bubble.pos.x) / 15f;
        this.shield_Boioioing -= (this.BW.Bubble.lastPos.y - this.BW.Bubble.pos.y) / 15f;
        this.shield_Boioioing = Mathf.Clamp(this.shield_Boioioing, -15f, 15f);
    }

    public virtual void UpdateGlow()
    {
        // The light must be kept alive every tick; radius grows with shield max radius and final
        // size times Glow_SizeMult, and alpha with darkness and final size.
        if (glow != null)
        {
            glow.stayAlive = true;
            glow.setPos = new Vector2?(BW.Bubble.pos);
            glow.setRad = new float?(BW.Shield_MaxRadius * (1f + BW.Shield_FinalSize * 0.2f) * 10f * BW.Params.Glow_SizeMult);
            glow.setAlpha = new float?(darkness * 0.2f + BW.Shield_FinalSize * 0.2f * BW.Params.Glow_Strength);
            // The reference is dropped when the light is slated for deletion or darkness is
            // exactly 0, so a new one may be made later.
            if (glow.slatedForDeletetion || darkness == 0)
            {
                glow = null;
            }
        }
        else if (BW.room.Darkness(this.BW.Bubble.pos) > 0f)
        {
            glow = new LightSource(BW.Bubble.pos, false, this.BubbleColor, BW)
            {
                requireUpKeep = true,
                submersible = true,
                affectedByPaletteDarkness = 0
            };
            BW.room.AddObject(glow);
        }
    }

    /// <summary>
    /// timeStacker 1 gives the current-tick point used by physics; DrawSprites passes its frame
    /// fraction instead.
    /// </summary>
    public Vector2 ScaleAttachPos(int S, float timeStacker)
    {
        float flipOffset = Mathf.Lerp(this.lastFlip, this.bodyFlip, timeStacker) * 0.75f;
        Vector2 headPos = Vector2.Lerp(this.BW.Head.lastPos, this.BW.Head.pos, timeStacker);
        Vector2 rearPos = Vector2.Lerp(this.BW.Back.lastPos, this.BW.Back.pos, timeStacker);
        // Charged mandibles shake the head and back sample points by up to their radius, so the
        // frills shiver.
        headPos += RWCustom.Custom.RNV() * UnityEngine.Random.value * this.BW.Head.rad * Mathf.Lerp(this.lastMandiblesCharge, this.mandiblesCharge, timeStacker);
        rearPos += RWCustom.Custom.RNV() * UnityEngine.Random.value * this.BW.Back.rad * Mathf.Lerp(this.lastMandiblesCharge, this.mandiblesCharge, timeStacker);
        // Stuck y of -1 puts the point at the back, 1 puts it 70% of the way toward the head.
        Vector2 bodyPoint = Vector2.Lerp(rearPos, headPos, Mathf.InverseLerp(-1f, 1f, this.scaleStuckPositions[S].y) * 0.7f);
        Vector2 toHead = RWCustom.Custom.DirVec(bodyPoint, this.BW.Head.pos);
        rearPos = Vector2.Lerp(this.tailEnd.lastPos, this.tailEnd.pos, timeStacker);
        // Scales with y of -0.5 or lower are pulled toward the tail end, up to 25% at y of -1.
        float t = Mathf.InverseLerp(-0.5f, -1f, this.scaleStuckPositions[S].y);
        bodyPoint = Vector2.Lerp(bodyPoint, rearPos, t * 0.25f);
        // Sideways offset is (x - 0.75 * flip) times clamped Sin(pi * y) squared times 3.5;
        // negative y clamps to 0, so only 0 < y < 1 spread, most at y 0.5, e.g. x 1, flip 0 gives
        // 3.5.
        return bodyPoint + RWCustom.Custom.PerpendicularVector(toHead) * (this.scaleStuckPositions[S].x - flipOffset) * Mathf.Pow(Mathf.Clamp01(Mathf.Sin(this.scaleStuckPositions[S].y * Mathf.PI)), 2f) * 3.5f;
    }

    /// <summary>
    /// Unit direction that ScaleUpdate uses to push each chain's segments.
    /// </summary>
    public Vector2 ScaleDir(int S)
    {
        Vector2 headPos = this.BW.Head.pos + RWCustom.Custom.RNV() * UnityEngine.Random.value * this.BW.Head.rad * this.mandiblesCharge;
        Vector2 backPos = this.BW.Back.pos + RWCustom.Custom.RNV() * UnityEngine.Random.value * this.BW.Back.rad * this.mandiblesCharge;
        Vector2 bodyPoint = Vector2.Lerp(backPos, headPos, Mathf.InverseLerp(-1f, 1f, this.scaleStuckPositions[S].y) * 0.7f);
        Vector2 frameDir = RWCustom.Custom.DirVec(bodyPoint, this.BW.Head.pos);
        float t = Mathf.InverseLerp(-0.5f, -1f, this.scaleStuckPositions[S].y);
        // Rear scales turn their frame toward the tail-to-body direction, fully at y of -1.
        frameDir = Vector3.Slerp(frameDir, RWCustom.Custom.DirVec(this.tailEnd.pos, bodyPoint), t);
        Vector2 attachPos = this.ScaleAttachPos(S, 1f);
        // Half the direction to the attach point, minus the averaged leg direction weighted by the
        // scale's y, so scales on opposite ends react oppositely to the legs.
        Vector2 rawDir = RWCustom.Custom.DirVec(bodyPoint, attachPos) / 2f - this.spikesDir * this.scaleStuckPositions[S].y;
        Vector2 dir = rawDir.normalized;
        dir = RWCustom.Custom.RotateAroundOrigo(dir, RWCustom.Custom.VecToDeg(frameDir));
        // In the rotated frame, x is stretched by breathing on rear or front scales and by up to 3
        // more at full mandible charge, then the frame is turned back.
        dir.x *= 1f + 3f * this.scaleStuckPositions[S].y * (0.5f + 0.5f * Mathf.Sin(this.breathCounter / 10f)) + 3f * this.mandiblesCharge;
        dir = RWCustom.Custom.RotateAroundOrigo(dir, -RWCustom.Custom.VecToDeg(frameDir));
        return dir.normalized;
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        // Layout: 0 mesh, 1 head, then scale segments, three sprites per leg, two per mandible,
        // bubble, and a distortion sprite only when Void. With 45 scale segments that is legs 47
        // to 70, mandibles 71 to 74, bubble 75, and 76 or 77 sprites.
        sLeaser.sprites = new FSprite[this.TotalSprites];
        sLeaser.sprites[this.MeshSprite] = TriangleMesh.MakeLongMesh(7, false, false);
        sLeaser.sprites[this.MeshSprite].shader = rCam.game.rainWorld.Shaders["JaggedSquare"];
        sLeaser.sprites[this.MeshSprite].alpha = 1f;
        sLeaser.sprites[this.HeadSprite] = new FSprite("Circle20", true);
        sLeaser.sprites[this.HeadSprite].scale = 0.3f;
        for (int i = 0; i < this.legs.GetLength(0); i++)
        {
            for (int j = 0; j < this.legs.GetLength(1); j++)
            {
                // Root and middle segments pick an element by slot; slot 0's tip uses a separate
                // front-leg element.
                sLeaser.sprites[this.LegSprite(i, j, 0)] = new VertexColorSprite("BubbleWeaverLegBase");
                sLeaser.sprites[this.LegSprite(i, j, 1)] = new VertexColorSprite(string.Format("BubbleWeaverLeg{0}A", j));
                sLeaser.sprites[this.LegSprite(i, j, 2)] = new VertexColorSprite((j == 0) ? "BubbleWeaverFrontLegEnd" : string.Format("BubbleWeaverLeg{0}B", j));
                sLeaser.sprites[this.LegSprite(i, j, 0)].anchorY = 0f;
                sLeaser.sprites[this.LegSprite(i, j, 1)].anchorY = 0f;
                sLeaser.sprites[this.LegSprite(i, j, 2)].anchorY = 0f;
            }
        }
        for (int k = 0; k < this.mandibles.Length; k++)
        {
            sLeaser.sprites[this.MandibleSprite(k, 0)] = new VertexColorSprite("BubbleWeaverLeg0A");
            // The mandible tip is a four-vertex CustomFSprite whose corners DrawSprites moves
            // directly.
            sLeaser.sprites[this.MandibleSprite(k, 1)] = new CustomFSprite("BubbleWeaverLeg0B");
            sLeaser.sprites[this.MandibleSprite(k, 0)].anchorY = 0f;
        }
        // Scale sprites follow each segment's stored offset, so the loop runs over totalScales
        // rather than by chain.
        for (int l = 0; l < this.totalScales; l++)
        {
            sLeaser.sprites[this.FirstScaleSprite + l] = new VertexColorSprite("BubbleWeaverFrill");
            sLeaser.sprites[this.FirstScaleSprite + l].anchorY = 0f;
        }
        sLeaser.sprites[this.BubbleSprite] = new FSprite("Futile_White", true);
        sLeaser.sprites[this.BubbleSprite].shader = rCam.game.rainWorld.Shaders["WaterNut"];
        // Only Void creatures get the distortion sprite; without it DistortionSprite equals
        // BubbleSprite, so every use below is guarded by Void.
        if (Void)
        {
            sLeaser.sprites[this.DistortionSprite] = new FSprite("Futile_White", true);
            sLeaser.sprites[this.DistortionSprite].shader = rCam.game.rainWorld.Shaders["GravityDisruptor"];
        }
        this.AddToContainer(sLeaser, rCam, null);
        base.InitiateSprites(sLeaser, rCam);
    }

    public override void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
    {
        // ApplyPalette sets the base colours every Refresh method reads; Void and Winter override
        // them after the defaults, Winter last.
        this.BlackColor = palette.blackColor;
        BodyColor = BW.BodyColor;
        AccentColor = BW.AccentColor;
        FeetColor = Sapphiric ? AccentColor : BlackColor;
        MandibleBaseColor = this.BlackColor;
        // The default bubble colour is taken from the palette's water colours once, only while it
        // still equals default(Color) and the param asks for it.
        if (BW.DefaultBubbleColor == default(Color) && BW.Params.Shield_ColorAffectedByWater)
        {
            BW.DefaultBubbleColor = Color.Lerp(palette.waterColor1, palette.waterColor2, 0.5f);
        }
        if (Void)
        {
            this.FeetColor = this.AccentColor;
        }
        if (Winter)
        {
            // Winter colour comes from a fixed palette texture pixel blended 40% toward white.
            Color winterColor = Color.Lerp(palette.texture.GetPixel(16, 2), Color.white, 0.4f);
            this.BodyColor = Color.Lerp(this.BodyColor, winterColor, 0.7f);
            this.BlackColor = Color.Lerp(this.BlackColor, winterColor, 0.2f);
            this.FeetColor = Color.white;
            this.MandibleBaseColor = winterColor;
        }
        // RefreshColors paints every sprite with the body colour, so it must run before the scale,
        // mandible and bubble refreshes that overwrite their own sprites.
        this.RefreshColors(sLeaser, rCam);
        this.RefreshScaleColors(sLeaser, rCam);
        this.RefreshMandibleColors(sLeaser, rCam, 0f);
        this.RefreshBubbleColor(sLeaser, rCam);
    }

    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        base.AddToContainer(sLeaser, rCam, newContatiner);
        // After the base placement, the bubble sprite is moved to the GrabShaders container, as
        // its WaterNut shader needs.
        rCam.ReturnFContainer("GrabShaders").AddChild(sLeaser.sprites[this.BubbleSprite]);
        if (Void)
        {
            rCam.ReturnFContainer("HUD").AddChild(sLeaser.sprites[this.DistortionSprite]);
        }
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
        if (base.culled)
        {
            return;
        }
        // Everything drawn uses values blended between last tick and this tick by timeStacker.
        float flip = Mathf.Lerp(this.lastFlip, this.bodyFlip, timeStacker);
        Vector2 headPos = Vector2.Lerp(this.BW.Head.lastPos, this.BW.Head.pos, timeStacker);
        lastDarkness = darkness;
        // Darkness is sampled at the head; above 0.5 it is cut by up to half the light exposure
        // there.
        this.darkness = rCam.room.Darkness(headPos);
        if (this.darkness > 0.5f)
        {
            this.darkness = Mathf.Lerp(this.darkness, 0f, rCam.room.LightSourceExposure(headPos) * 0.5f);
        }
        float mandibleCharge = Mathf.Lerp(this.lastMandiblesCharge, this.mandiblesCharge, timeStacker);
        // lastDarkness starts at -1, so the first draw always refreshes colours; afterwards each
        // refresh runs only when its inputs change.
        if (darkness != lastDarkness)
        {
            this.RefreshColors(sLeaser, rCam);
        }
        if (darkness != lastDarkness || BW.shield_JustPoppedVisualCues > 0)
        {
            this.RefreshScaleColors(sLeaser, rCam);
        }
        if (darkness != lastDarkness || this.mandiblesCharge != this.lastMandiblesCharge)
        {
            this.RefreshMandibleColors(sLeaser, rCam, mandibleCharge);
        }
        // The bubble is also refreshed whenever BubbleColor differs from the sprite's current
        // colour.
        if (darkness != lastDarkness || BubbleColor != sLeaser.sprites[this.BubbleSprite].color)
        {
            this.RefreshBubbleColor(sLeaser, rCam);
        }
        // Mandible charge shakes the drawn back point by up to 3.5 units.
        Vector2 backPos = Vector2.Lerp(this.BW.Back.lastPos, this.BW.Back.pos, timeStacker) + RWCustom.Custom.RNV() * UnityEngine.Random.value * 3.5f * mandibleCharge;
        Vector2 bodyDir = RWCustom.Custom.DirVec(backPos, headPos);
        Vector2 bodyPerp = RWCustom.Custom.PerpendicularVector(bodyDir);
        Vector2 tailPos = Vector2.Lerp(this.tailEnd.lastPos, this.tailEnd.pos, timeStacker);
        float breathCounter = Mathf.Lerp(this.lastBreathCounter, this.breathCounter, timeStacker);
        sLeaser.sprites[this.HeadSprite].x = headPos.x - camPos.x;
        sLeaser.sprites[this.HeadSprite].y = headPos.y - camPos.y;
        sLeaser.sprites[this.HeadSprite].rotation = RWCustom.Custom.VecToDeg(bodyDir);
        Vector2 lastMeshPos = headPos + bodyDir;
        float lastWidth = 0f;
        TriangleMesh triangleMesh = sLeaser.sprites[this.MeshSprite] as TriangleMesh;
        // The body mesh follows a Bezier curve from just ahead of the head through the back to the
        // tail end, sampled at t = i / 6.
        for (int i = 0; i < triangleMesh.vertices.Length / 4; i++)
        {
            float t = Mathf.InverseLerp(0f, 6f, i);
            Vector2 meshPos = RWCustom.Custom.Bezier(headPos + bodyDir * 3f, backPos, tailPos, backPos, t);
            // Width is 2.5 at the ends and peaks at 15 plus a breathing term where sqrt(t) is 0.5,
            // t 0.25, all times bodyThickness.
            float width = Mathf.Lerp(2.5f, 15f + Mathf.Sin(breathCounter / 10f), Mathf.Sin(Mathf.Pow(t, 0.5f) * Mathf.PI)) * this.bodyThickness;
            Vector2 meshPerp = RWCustom.Custom.PerpendicularVector(meshPos, lastMeshPos);
            // The first two vertices of each quad sit halfway from the previous sample with the
            // mean width, the last two at the sample itself, joining quads without gaps.
            triangleMesh.MoveVertice(i * 4, (lastMeshPos + meshPos) / 2f - meshPerp * (width + lastWidth) / 2f - camPos);
            triangleMesh.MoveVertice(i * 4 + 1, (lastMeshPos + meshPos) / 2f + meshPerp * (width + lastWidth) / 2f - camPos);
            triangleMesh.MoveVertice(i * 4 + 2, meshPos - meshPerp * width - camPos);
            triangleMesh.MoveVertice(i * 4 + 3, meshPos + meshPerp * width - camPos);
            lastMeshPos = meshPos;
            lastWidth = width;
        }
        for (int j = 0; j < this.legs.GetLength(0); j++)
        {
            for (int k = 0; k < this.legs.GetLength(1); k++)
            {
                float frontToBack = Mathf.InverseLerp(0f, this.legs.GetLength(1) - 1, k);
                // Legs root 30% from head to back, 3 units to their side (less as the body flips),
                // and from 10 ahead for slot 0 to 6 behind for slot 3.
                Vector2 legRoot = Vector2.Lerp(headPos, backPos, 0.3f);
                legRoot += bodyPerp * ((j == 0) ? (-1f) : 1f) * 3f * (1f - Mathf.Abs(flip));
                legRoot += bodyDir * Mathf.Lerp(10f, -6f, frontToBack);
                Vector2 footPos = Vector2.Lerp(this.legs[j, k].lastPos, this.legs[j, k].pos, timeStacker);
                float kneeFlip = Mathf.Lerp(this.legFlips[j, k, 1], this.legFlips[j, k, 0], timeStacker);
                // Two-segment inverse kinematics with 0.7 legLength each; kneeFlip picks which way
                // the knee bends.
                Vector2 kneePos = RWCustom.Custom.InverseKinematic(legRoot, footPos, this.legLength * 0.7f, this.legLength * 0.7f, kneeFlip);
                // When flipped, the knee is drawn toward a point beside the leg's midpoint,
                // weighted by the flip's size.
                kneePos = Vector2.Lerp(kneePos, (legRoot + footPos) * 0.5f - bodyPerp * flip * RWCustom.Custom.LerpMap(Vector2.Distance(legRoot, footPos), 0f, this.legLength * 1.3f, this.legLength * 0.7f, 0f, 3f), Mathf.Abs(flip));
                Vector2 upperJoint = Vector2.Lerp(legRoot, kneePos, 0.5f);
                Vector2 lowerJoint = Vector2.Lerp(kneePos, footPos, 0.5f);
                // Upper and lower joints are placed legLength / 8 each side of their midpoint, so
                // the middle sprite spans legLength / 4.
                float jointSpread = this.legLength / 8f;
                Vector2 jointsMid = Vector2.Lerp(upperJoint, lowerJoint, 0.5f);
                upperJoint = jointsMid + RWCustom.Custom.DirVec(jointsMid, upperJoint) * jointSpread;
                lowerJoint = jointsMid + RWCustom.Custom.DirVec(jointsMid, lowerJoint) * jointSpread;
                sLeaser.sprites[this.LegSprite(j, k, 0)].x = legRoot.x - camPos.x;
                sLeaser.sprites[this.LegSprite(j, k, 0)].y = legRoot.y - camPos.y;
                sLeaser.sprites[this.LegSprite(j, k, 0)].rotation = RWCustom.Custom.AimFromOneVectorToAnother(legRoot, upperJoint);
                // Each segment is stretched to its span plus a small overlap (3, 2, 1 units) over
                // the element's pixel height, hiding seams.
                sLeaser.sprites[this.LegSprite(j, k, 0)].scaleY = (Vector2.Distance(legRoot, upperJoint) + 3f) / sLeaser.sprites[this.LegSprite(j, k, 0)].element.sourcePixelSize.y;
                // The sign mirrors the sprite to match the knee bend; the widths are divided by 4
                // below.
                sLeaser.sprites[this.LegSprite(j, k, 0)].scaleX = -Mathf.Sign(kneeFlip) * 1.5f * legsThickness;
                sLeaser.sprites[this.LegSprite(j, k, 1)].x = upperJoint.x - camPos.x;
                sLeaser.sprites[this.LegSprite(j, k, 1)].y = upperJoint.y - camPos.y;
                sLeaser.sprites[this.LegSprite(j, k, 1)].rotation = RWCustom.Custom.AimFromOneVectorToAnother(upperJoint, lowerJoint);
                sLeaser.sprites[this.LegSprite(j, k, 1)].scaleY = (Vector2.Distance(upperJoint, lowerJoint) + 2f) / sLeaser.sprites[this.LegSprite(j, k, 1)].element.sourcePixelSize.y;
                sLeaser.sprites[this.LegSprite(j, k, 1)].scaleX = -Mathf.Sign(kneeFlip) * 1.4f * legsThickness;
                sLeaser.sprites[this.LegSprite(j, k, 2)].scaleX = -Mathf.Sign(kneeFlip) * 1.2f * legsThickness;
                sLeaser.sprites[this.LegSprite(j, k, 2)].x = lowerJoint.x - camPos.x;
                sLeaser.sprites[this.LegSprite(j, k, 2)].y = lowerJoint.y - camPos.y;
                sLeaser.sprites[this.LegSprite(j, k, 2)].rotation = RWCustom.Custom.AimFromOneVectorToAnother(lowerJoint, footPos);
                sLeaser.sprites[this.LegSprite(j, k, 2)].scaleY = (Vector2.Distance(lowerJoint, footPos) + 1f) / sLeaser.sprites[this.LegSprite(j, k, 2)].element.sourcePixelSize.y;
                sLeaser.sprites[this.LegSprite(j, k, 0)].scaleX /= 4f;
                sLeaser.sprites[this.LegSprite(j, k, 1)].scaleX /= 4f;
                sLeaser.sprites[this.LegSprite(j, k, 2)].scaleX /= 4f;
            }
        }
        for (int l = 0; l < this.mandibles.Length; l++)
        {
            // With a level body each mandible keeps its side sign, blended toward flip by flip
            // squared.
            float mandibleFlip = Mathf.Lerp((l == 0) ? 1f : -1f, flip, Mathf.Pow(Mathf.Abs(flip), 2f));
            Vector2 mandibleRoot = headPos + bodyDir * 2f + bodyPerp * mandibleFlip * -2f;
            Vector2 mandibleTip = Vector2.Lerp(this.mandibles[l].lastPos, this.mandibles[l].pos, timeStacker) + RWCustom.Custom.RNV() * UnityEngine.Random.value * 4f * mandibleCharge;
            // Mandible bends through a joint with segment lengths 13 and 12.
            Vector2 mandibleJoint = RWCustom.Custom.InverseKinematic(mandibleRoot, mandibleTip, 13f, 12f, mandibleFlip);
            sLeaser.sprites[this.MandibleSprite(l, 0)].x = mandibleRoot.x - camPos.x;
            sLeaser.sprites[this.MandibleSprite(l, 0)].y = mandibleRoot.y - camPos.y;
            sLeaser.sprites[this.MandibleSprite(l, 0)].rotation = RWCustom.Custom.AimFromOneVectorToAnother(mandibleRoot, mandibleJoint);
            sLeaser.sprites[this.MandibleSprite(l, 0)].scaleY = Vector2.Distance(mandibleRoot, mandibleJoint) / sLeaser.sprites[this.MandibleSprite(l, 0)].element.sourcePixelSize.y;
            sLeaser.sprites[this.MandibleSprite(l, 0)].scaleX = -Mathf.Sign(mandibleFlip);
            sLeaser.sprites[this.MandibleSprite(l, 0)].scaleX /= 4f;
            Vector2 mandiblePerp = RWCustom.Custom.PerpendicularVector(mandibleJoint, mandibleTip);
            // Tip corners sit 4.6 units either side, shrinking to half as the flip weakens; joint
            // corners use halfway between that and 2.5.
            float halfWidth = 4.6f * Mathf.Sign(mandibleFlip) * Mathf.Lerp(0.5f, 1f, Mathf.Abs(mandibleFlip));
            (sLeaser.sprites[this.MandibleSprite(l, 1)] as CustomFSprite).MoveVertice(0, mandibleTip + mandiblePerp * halfWidth - camPos);
            (sLeaser.sprites[this.MandibleSprite(l, 1)] as CustomFSprite).MoveVertice(1, mandibleTip - mandiblePerp * halfWidth - camPos);
            halfWidth = Mathf.Lerp(halfWidth, 2.5f * Mathf.Sign(mandibleFlip), 0.5f);
            (sLeaser.sprites[this.MandibleSprite(l, 1)] as CustomFSprite).MoveVertice(2, mandibleJoint - mandiblePerp * halfWidth - camPos);
            (sLeaser.sprites[this.MandibleSprite(l, 1)] as CustomFSprite).MoveVertice(3, mandibleJoint + mandiblePerp * halfWidth - camPos);
        }
        for (int m = 0; m < this.scales.Length; m++)
        {
            // Each segment sprite starts at the previous point, beginning at the chain's attach
            // point, and stretches to its own position.
            Vector2 prevScalePos = this.ScaleAttachPos(m, timeStacker);
            for (int n = 0; n < this.scales[m].GetLength(0); n++)
            {
                Vector2 scalePos = Vector2.Lerp(this.scales[m][n, 1], this.scales[m][n, 0], timeStacker);
                float alongChain = Mathf.InverseLerp(0f, this.scales[m].GetLength(0) - 1, n);
                sLeaser.sprites[this.FirstScaleSprite + (int)this.scales[m][n, 3].x].SetPosition(prevScalePos - camPos);
                sLeaser.sprites[this.FirstScaleSprite + (int)this.scales[m][n, 3].x].rotation = RWCustom.Custom.AimFromOneVectorToAnother(prevScalePos, scalePos);
                sLeaser.sprites[this.FirstScaleSprite + (int)this.scales[m][n, 3].x].scaleY = Vector2.Distance(scalePos, prevScalePos) / sLeaser.sprites[this.FirstScaleSprite + (int)this.scales[m][n, 3].x].element.sourcePixelSize.y;
                sLeaser.sprites[this.FirstScaleSprite + (int)this.scales[m][n, 3].x].scaleX = Mathf.Lerp(0.6f, 1f, Mathf.Pow(alongChain, 0.6f));
                prevScalePos = scalePos;
            }
        }
        // The bubble, and the distortion when Void, show only while the shield is active.
        sLeaser.sprites[this.BubbleSprite].isVisible = BW.shield_Active;
        if (Void)
        {
            sLeaser.sprites[this.DistortionSprite].isVisible = BW.shield_Active;
        }
        if (BW.shield_Active)
        {
            sLeaser.sprites[this.BubbleSprite].SetPosition(Vector2.Lerp(headPos, backPos, 0.5f) - camPos);
            // Alpha falls with darkness and with submersion from 1 at half submerged to 0.25 fully
            // submerged.
            sLeaser.sprites[this.BubbleSprite].alpha = (1f - (darkness * 0.75f)) * RWCustom.Custom.LerpMap(BW.Submersion, 0.5f, 1f, 1f, 0.25f);
            float bubbleScale = this.BW.Bubble.rad / 6f;
            float squash = Mathf.Lerp(this.shield_lastAmbientSquash, this.shield_AmbientSquash, timeStacker);
            squash = 0.07f * Mathf.Sin(squash * Mathf.PI);
            float wobble = Mathf.Lerp(this.shield_lastBoioioing, this.shield_Boioioing, timeStacker) / 10f;
            float inflate = BW.shield_Inflate;
            // Squash and wobble grow one axis and shrink the other; the distortion sprite uses the
            // same shape at twice the size.
            sLeaser.sprites[this.BubbleSprite].scaleX = bubbleScale * (1f + squash) * (1f + wobble) * inflate;
            sLeaser.sprites[this.BubbleSprite].scaleY = bubbleScale * (1f - squash) * (1f - wobble) * inflate;
            if (Void)
            {
                sLeaser.sprites[this.DistortionSprite].SetPosition(BW.Bubble.pos - camPos);
                sLeaser.sprites[this.DistortionSprite].scaleX = bubbleScale * (1f + squash) * (1f + wobble) * inflate * 2f;
                sLeaser.sprites[this.DistortionSprite].scaleY = bubbleScale * (1f - squash) * (1f - wobble) * inflate * 2f;
                sLeaser.sprites[this.DistortionSprite].alpha = BW.Shield_FinalSize * 0.5f;
            }
        }
    }

    public virtual void RefreshColors(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        // Every sprite starts with the darkened body colour; later refreshes overwrite the sprites
        // they own.
        Color shadedBodyColor = Color.Lerp(this.BodyColor, this.BlackColor, this.darkness);
        for (int i = 0; i < sLeaser.sprites.Length; i++)
        {
            sLeaser.sprites[i].color = shadedBodyColor;
        }
        // Sapphiric feet ignore darkness and use blend 2, which Color.Lerp clamps to 1 at the tips
        // and gives 0.5 mid-leg; others use 0.5 and 0.125.
        Color shadedFeetColor = Sapphiric ? FeetColor : Color.Lerp(this.FeetColor, this.BlackColor, this.darkness);
        float feetBlend = Sapphiric ? 2f : 0.5f;
        for (int j = 0; j < this.legs.GetLength(0); j++)
        {
            for (int k = 0; k < this.legs.GetLength(1); k++)
            {
                (sLeaser.sprites[this.LegSprite(j, k, 0)] as VertexColorSprite).verticeColors[3] = shadedBodyColor;
                (sLeaser.sprites[this.LegSprite(j, k, 0)] as VertexColorSprite).verticeColors[2] = shadedBodyColor;
                (sLeaser.sprites[this.LegSprite(j, k, 0)] as VertexColorSprite).verticeColors[1] = shadedBodyColor;
                (sLeaser.sprites[this.LegSprite(j, k, 0)] as VertexColorSprite).verticeColors[0] = shadedBodyColor;
                (sLeaser.sprites[this.LegSprite(j, k, 1)] as VertexColorSprite).verticeColors[3] = shadedBodyColor;
                (sLeaser.sprites[this.LegSprite(j, k, 1)] as VertexColorSprite).verticeColors[2] = shadedBodyColor;
                (sLeaser.sprites[this.LegSprite(j, k, 1)] as VertexColorSprite).verticeColors[1] = Color.Lerp(shadedBodyColor, shadedFeetColor, feetBlend / 4f);
                (sLeaser.sprites[this.LegSprite(j, k, 1)] as VertexColorSprite).verticeColors[0] = Color.Lerp(shadedBodyColor, shadedFeetColor, feetBlend / 4f);
                (sLeaser.sprites[this.LegSprite(j, k, 2)] as VertexColorSprite).verticeColors[3] = Color.Lerp(shadedBodyColor, shadedFeetColor, feetBlend / 4f);
                (sLeaser.sprites[this.LegSprite(j, k, 2)] as VertexColorSprite).verticeColors[2] = Color.Lerp(shadedBodyColor, shadedFeetColor, feetBlend / 4f);
                (sLeaser.sprites[this.LegSprite(j, k, 2)] as VertexColorSprite).verticeColors[1] = Color.Lerp(shadedBodyColor, shadedFeetColor, feetBlend);
                (sLeaser.sprites[this.LegSprite(j, k, 2)] as VertexColorSprite).verticeColors[0] = Color.Lerp(shadedBodyColor, shadedFeetColor, feetBlend);
            }
        }
    }

    public virtual void RefreshScaleColors(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        Color shadedBodyColor = Color.Lerp(this.BodyColor, this.BlackColor, this.darkness);
        for (int i = 0; i < this.scales.Length; i++)
        {
            for (int j = 0; j < this.scales[i].GetLength(0); j++)
            {
                // Sprite index comes from the segment's stored offset, not from loop counters.
                int spriteIndex = this.FirstScaleSprite + (int)this.scales[i][j, 3].x;
                Color frillColor = Sapphiric ? Color.Lerp(shadedBodyColor, this.BlackColor, 0.5f) : this.AccentColor;
                frillColor = Color.Lerp(frillColor, this.BlackColor, this.darkness * 0.5f);
                // Colour runs from body at a chain's root to frill colour at its end, eased by
                // power 1.33; with 3 segments segment 0 spans 0 to about 0.4 and segment 2 is
                // fully frill.
                float startT = Mathf.InverseLerp(0f, this.scales[i].GetLength(0) - 1, j);
                float t = Mathf.InverseLerp(0f, this.scales[i].GetLength(0) - 1, j + 1);
                // A popped-shield cue of 1 removes the frill colour entirely.
                float accentStrength = 1f - BW.shield_JustPoppedVisualCues;
                (sLeaser.sprites[spriteIndex] as VertexColorSprite).verticeColors[3] = Color.Lerp(shadedBodyColor, frillColor, Mathf.Pow(startT, 1.33f) * accentStrength);
                (sLeaser.sprites[spriteIndex] as VertexColorSprite).verticeColors[2] = Color.Lerp(shadedBodyColor, frillColor, Mathf.Pow(startT, 1.33f) * accentStrength);
                (sLeaser.sprites[spriteIndex] as VertexColorSprite).verticeColors[1] = Color.Lerp(shadedBodyColor, frillColor, Mathf.Pow(t, 1.33f) * accentStrength);
                (sLeaser.sprites[spriteIndex] as VertexColorSprite).verticeColors[0] = Color.Lerp(shadedBodyColor, frillColor, Mathf.Pow(t, 1.33f) * accentStrength);
            }
        }
    }

    public virtual void RefreshMandibleColors(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float mandibleCharge)
    {
        // Mandible roots shade to the accent up to a third at full charge, and tip corners go from
        // half to full accent as charge rises.
        Color baseColor = Color.Lerp(this.MandibleBaseColor, this.BlackColor, this.darkness * 0.5f);
        for (int i = 0; i < this.mandibles.Length; i++)
        {
            (sLeaser.sprites[this.MandibleSprite(i, 0)] as VertexColorSprite).verticeColors[3] = baseColor;
            (sLeaser.sprites[this.MandibleSprite(i, 0)] as VertexColorSprite).verticeColors[2] = baseColor;
            (sLeaser.sprites[this.MandibleSprite(i, 0)] as VertexColorSprite).verticeColors[1] = Color.Lerp(baseColor, this.AccentColor, mandibleCharge * 0.33f);
            (sLeaser.sprites[this.MandibleSprite(i, 0)] as VertexColorSprite).verticeColors[0] = Color.Lerp(baseColor, this.AccentColor, mandibleCharge * 0.33f);
            (sLeaser.sprites[this.MandibleSprite(i, 1)] as CustomFSprite).verticeColors[3] = Color.Lerp(baseColor, this.AccentColor, mandibleCharge * 0.33f);
            (sLeaser.sprites[this.MandibleSprite(i, 1)] as CustomFSprite).verticeColors[2] = Color.Lerp(baseColor, this.AccentColor, mandibleCharge * 0.33f);
            (sLeaser.sprites[this.MandibleSprite(i, 1)] as CustomFSprite).verticeColors[1] = Color.Lerp(baseColor, this.AccentColor, mandibleCharge * 0.5f + 0.5f);
            (sLeaser.sprites[this.MandibleSprite(i, 1)] as CustomFSprite).verticeColors[0] = Color.Lerp(baseColor, this.AccentColor, mandibleCharge * 0.5f + 0.5f);
        }
    }

    public virtual void RefreshBubbleColor(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        // The bubble is darkened half as strongly as the body; the distortion copies it.
        sLeaser.sprites[this.BubbleSprite].color = Color.Lerp(BubbleColor, this.BlackColor, this.darkness * 0.5f);
        if (Void)
        {
            sLeaser.sprites[this.DistortionSprite].color = sLeaser.sprites[BubbleSprite].color;
        }
        // While submerged, the default bubble colour creeps toward the palette's water colour by
        // 1% times Submersion on each refresh.
        if (BW.BubbleColorAffectedByWater && (BW.Submersion > 0))
        {
            BW.DefaultBubbleColor = Color.Lerp(BW.DefaultBubbleColor, Color.Lerp(rCam.currentPalette.waterColor1, rCam.currentPalette.waterColor2, 0.5f), 0.01f * BW.Submersion);
        }
    }

    /// <summary>
    /// Kicks the shield wobble; shield_BoioioingSpeed gets a tenth of the momentum in the same
    /// direction.
    /// </summary>
    public virtual void Boioioing(BodyChunk source, Vector2 dirAndMomentum)
    {
        float momentum = dirAndMomentum.magnitude;
        if (source?.owner != null)
        {
            // Heavier sources hit harder: mass 0 to 10 maps to a 1 to 3 factor, e.g. mass 5
            // doubles it.
            momentum *= RWCustom.Custom.LerpMap(source.owner.TotalMass, 0f, 10f, 1f, 3f);
        }
        // Any vertical part adds to the wobble; a purely horizontal or zero vector subtracts.
        if (dirAndMomentum.normalized.y != 0f)
        {
            this.shield_Boioioing += momentum;
            this.shield_BoioioingSpeed += momentum / 10f;
        }
        else
        {
            this.shield_Boioioing -= momentum;
            this.shield_BoioioingSpeed -= momentum / 10f;
        }
        this.shield_Boioioing = Mathf.Clamp(this.shield_Boioioing, -15f, 15f);
    }

    /// <summary>
    /// Null when the owner is not a Weaver; most members read it without checking.
    /// </summary>
    public Weaver BW => base.owner as Weaver;

    public WeaverAI AI => BW?.AI;

    /// <summary>
    /// Side lean from -1 to 1, set by leg placement and walls and used by tail, mandibles, scales
    /// and drawing.
    /// </summary>
    public float bodyFlip;

    public float lastFlip;

    /// <summary>
    /// Average over the eight legs of head-to-foot direction weighted toward front legs, valid only
    /// after BodyflipAndLegsUpdate.
    /// </summary>
    public Vector2 spikesDir;

    /// <summary>
    /// Set in DrawSprites from room darkness at the head; colours and glow read it.
    /// </summary>
    public float darkness;

    public Limb[,] legs;

    /// <summary>
    /// Index 0 is the current knee flip, 1 last tick's, per side and slot.
    /// </summary>
    public float[,,] legFlips;

    public Vector2[,] legsTravelDirs;

    /// <summary>
    /// While above 0 every leg dangles; it is held at 30 while the creature lacks footing or
    /// consciousness.
    /// </summary>
    public int legsDangleCounter;

    public float legLength;

    public float legsThickness;

    /// <summary>
    /// (-1, -1) matches no leg; the constructor may pick one leg to hang forever.
    /// </summary>
    public IntVector2 deadLeg = new IntVector2(-1, -1);

    /// <summary>
    /// Flat array of eight; an entry is true only for a leg that had footing this tick.
    /// </summary>
    public bool[] legFooting;

    private Vector2 breathDir;

    private float breathCounter;

    private float lastBreathCounter;

    public int totalScales;

    /// <summary>
    /// One array of [3, 4] per chain; see the constructor for the column layout.
    /// </summary>
    public Vector2[][,] scales;

    public Vector2[] scaleStuckPositions;

    public Vector2[,] scaleSpecs;

    public GenericBodyPart[] mandibles;

    public float lastMandiblesCharge;

    public float mandiblesCharge;

    public GenericBodyPart tailEnd;

    public float bodyThickness;

    private SharedPhysics.TerrainCollisionData scratchTerrainCollisionData;

    public float shield_lastAmbientSquash;

    public float shield_AmbientSquash;

    public float shield_lastBoioioing;

    public float shield_Boioioing;

    public float shield_BoioioingSpeed;

    public Color BlackColor;

    public Color BodyColor;

    public Color AccentColor;

    public Color FeetColor;

    public Color MandibleBaseColor;

    public LightSource glow;

    public int MeshSprite => 0;

    public int HeadSprite => this.MeshSprite + 1;

    /// <summary>
    /// 12 is four legs times three parts per side, so this assumes the 2 by 4 leg layout.
    /// </summary>
    public int LegSprite(int side, int leg, int part)
    {
        return this.FirstLegSprite + (side * 12) + (leg * 3) + part;
    }

    public int MandibleSprite(int side, int part)
    {
        return this.FirstMandibleSprite + (side * 2) + part;
    }

    /// <summary>
    /// Scale sprites begin right after the mesh and head, at index 2.
    /// </summary>
    public int FirstScaleSprite => this.HeadSprite + 1;

    public int FirstLegSprite => this.FirstScaleSprite + this.totalScales;

    public int TotalLegSprites => this.legs.GetLength(0) * this.legs.GetLength(1) * 3;

    public int FirstMandibleSprite => this.FirstLegSprite + this.TotalLegSprites;

    public int BubbleSprite => this.FirstMandibleSprite + this.mandibles.Length * 2;

    /// <summary>
    /// Without Void this equals BubbleSprite and adds no sprite.
    /// </summary>
    public int DistortionSprite => this.BubbleSprite + (Void ? 1 : 0);

    public int TotalSprites => this.DistortionSprite + 1;

    public bool Winter => BW.Winterized;

    public bool Void => BW.Voided;

    public Color BubbleColor => BW.currentBubbleColor;

    /// <summary>
    /// Starts at -1, a value room darkness does not take, forcing the first colour refresh.
    /// </summary>
    private float lastDarkness = -1f;

    public virtual bool Sapphiric => BW.SapphiricWeaver;
}
