// Stand-in for the game's realized objects: UpdatableAndDeletable, PhysicalObject and BodyChunk
// physics at their plainest (velocity, gravity, friction, buoyancy, collision against solid tiles
// and between chunks), and Creature (grasps, stun, death, violence scaled by the template's
// resistances) with the breathing and insect kinds that the plug-in tells apart.
using System;
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

/// <summary>
/// Moves realized objects one tick at a time, with physics kept to the plainest form.
/// BodyChunk.Update saves the old positions and applies gravity scaled down by submersion ×
/// buoyancy. It then blends friction from air toward water and either pushes the chunk out of a
/// solid tile or moves it along x and then along y, checking terrain after each axis. For example,
/// a chunk of radius 5 at y 100 under a water level of 102 has submersion 0.7, so with the default
/// values it falls by 0.9 × (1 − 0.63) = 0.333 and keeps about 0.965 of its speed.
/// PhysicalObject.Update runs its chunks, then its chunk connections, then collisions in its layer,
/// so each pair is handled once. Creature.Update counts down stun, blind and shortcutDelay before
/// the physics step, then drags held chunks toward its main chunk. Grab and Release keep grasps,
/// grabbedBy and the CreatureGripStick in step.
/// </summary>
public abstract class UpdatableAndDeletable
{
    public Room room;
    public bool slatedForDeletetion;
    public virtual void Update(bool eu) { }
    public virtual void Destroy() { slatedForDeletetion = true; }
    public virtual void RemoveFromRoom() { room?.RemoveObject(this); }
}

public class BodyChunk
{
    public PhysicalObject owner;
    public int index;
    public Vector2 pos, lastPos, lastLastPos, vel;
    public float rad, mass;
    public bool collideWithTerrain = true, collideWithObjects = true, collideWithSlopes = true, goThroughFloors;
    public IntVector2 contactPoint, lastContactPoint;
    public IntVector2 ContactPoint => contactPoint;

    public BodyChunk(PhysicalObject owner, int index, Vector2 pos, float rad, float mass)
    {
        this.owner = owner; this.index = index; this.pos = lastPos = lastLastPos = pos; this.rad = rad; this.mass = mass;
    }

    public float submersion
    {
        get
        {
            Room r = owner?.room;
            if (r == null || r.waterObject == null) return 0f;
            float level = r.FloatWaterLevel(pos.x);
            return Mathf.InverseLerp(pos.y - rad, pos.y + rad, level);
        }
    }

    public void HardSetPosition(Vector2 newPos) { pos = lastPos = lastLastPos = newPos; vel = Vector2.zero; }
    public void MoveFromOutsideMyUpdate(bool eu, Vector2 moveTo) { pos = moveTo; }

    public virtual void Update()
    {
        lastLastPos = lastPos;
        lastPos = pos;
        PhysicalObject o = owner;
        float sub = submersion;
        vel.y -= o.gravity * (1f - sub * o.buoyancy);
        vel *= Mathf.Lerp(o.airFriction, o.waterFriction, sub);
        lastContactPoint = contactPoint;
        contactPoint = new IntVector2(0, 0);
        bool terrain = collideWithTerrain && o.room != null;
        if (terrain && PushOutOfSolid()) return;
        pos.x += vel.x;
        if (terrain) CheckTerrain(0);
        pos.y += vel.y;
        if (terrain) CheckTerrain(1);
    }

    /// <summary>Moves a chunk whose centre lies in a solid tile to the nearest open tile of the room beside it, along
    /// one axis, resting against the surface it came out of; that is its move this tick.</summary>
    private bool PushOutOfSolid()
    {
        Room r = owner.room;
        IntVector2 at = r.GetTilePosition(pos);
        if (!r.GetTile(at).Solid) return false;
        float best = float.MaxValue, bestRest = 0f;
        int bestAxis = -1, bestSide = 0;
        for (int axis = 0; axis < 2; axis++)
            for (int side = -1; side <= 1; side += 2)
                for (int n = 1; n <= r.TileWidth + r.TileHeight; n++)
                {
                    IntVector2 t = axis == 0 ? new IntVector2(at.x + side * n, at.y) : new IntVector2(at.x, at.y + side * n);
                    if (!r.IsPositionInsideBoundries(t) || r.GetTile(t).Solid) continue;
                    float rest = ((axis == 0 ? t.x : t.y) + (side > 0 ? 0 : 1)) * 20f + side * rad;
                    float dist = Mathf.Abs(rest - (axis == 0 ? pos.x : pos.y));
                    if (dist < best) { best = dist; bestRest = rest; bestAxis = axis; bestSide = side; }
                    break;
                }
        if (bestAxis < 0) return false;
        if (bestAxis == 0) { pos.x = bestRest; contactPoint.x = -bestSide; }
        else { pos.y = bestRest; contactPoint.y = -bestSide; }
        return true;
    }

    /// <summary>After a move along one axis, pushes the chunk out of the solid tile it moved into. The owner's
    /// TerrainImpact is told with the velocity that met the surface; then, unless the owner turned it already,
    /// the velocity is turned back by the owner's bounce and the surface rubs the other axis. A chunk that
    /// other objects pushed into the surface behind it is only pushed out.</summary>
    private void CheckTerrain(int axis)
    {
        float v = axis == 0 ? vel.x : vel.y;
        int dir = v > 0f ? 1 : -1;
        if (v == 0f || !RestAgainst(axis, dir))
        {
            RestAgainst(axis, -dir);
            return;
        }
        IntVector2 direction = axis == 0 ? new IntVector2(dir, 0) : new IntVector2(0, dir);
        owner.TerrainImpact(index, direction, Mathf.Abs(v), lastContactPoint.x == 0 && lastContactPoint.y == 0);
        float rub = Mathf.Clamp01(1f - owner.surfaceFriction);
        if (axis == 0)
        {
            if (vel.x * dir > 0f) vel.x = -vel.x * owner.bounce;
            vel.y *= rub;
        }
        else
        {
            if (vel.y * dir > 0f) vel.y = -vel.y * owner.bounce;
            vel.x *= rub;
        }
    }

    /// <summary>If the chunk's edge on that side of the axis is in a solid tile (or lands on a floor tile), moves the
    /// chunk out to rest against the solid tile nearest its centre and marks the contact.</summary>
    private bool RestAgainst(int axis, int side)
    {
        Room r = owner.room;
        IntVector2 at = r.GetTilePosition(pos);
        float centre = axis == 0 ? pos.x : pos.y;
        int i = Mathf.FloorToInt((centre + side * rad) / 20f);
        Room.Tile Tile(int n) => axis == 0 ? r.GetTile(n, at.y) : r.GetTile(at.x, n);
        bool floor = axis == 1 && side < 0 && !goThroughFloors && Tile(i).Terrain == Room.Tile.TerrainType.Floor && lastPos.y - rad >= (i + 1) * 20f;
        if (!Tile(i).Solid && !floor) return false;
        while (Tile(i - side).Solid && ((i - side) * 20f + 10f - centre) * side > 0f) i -= side;
        float rest = side > 0 ? i * 20f - rad : (i + 1) * 20f + rad;
        if (axis == 0) { pos.x = rest; contactPoint.x = side; }
        else { pos.y = rest; contactPoint.y = side; }
        return true;
    }
}

public abstract class PhysicalObject : UpdatableAndDeletable
{
    public class BodyChunkConnection
    {
        public enum Type { Normal, Pull, Push }
        public BodyChunk chunk1, chunk2;
        public float distance, elasticity, weightSymmetry;
        public Type type;
        public bool active = true;
        public BodyChunkConnection(BodyChunk chunk1, BodyChunk chunk2, float distance, Type type, float elasticity, float weightSymmetry)
        {
            this.chunk1 = chunk1; this.chunk2 = chunk2; this.distance = distance; this.type = type; this.elasticity = elasticity;
            this.weightSymmetry = weightSymmetry < 0f ? chunk2.mass / (chunk1.mass + chunk2.mass) : weightSymmetry;
        }
        public void Update()
        {
            if (!active) return;
            float dist = Vector2.Distance(chunk1.pos, chunk2.pos);
            if (type == Type.Pull && dist < distance || type == Type.Push && dist > distance) return;
            Vector2 dir = Custom.DirVec(chunk1.pos, chunk2.pos);
            Vector2 fix = dir * (dist - distance) * elasticity;
            chunk1.pos += fix * weightSymmetry; chunk1.vel += fix * weightSymmetry;
            chunk2.pos -= fix * (1f - weightSymmetry); chunk2.vel -= fix * (1f - weightSymmetry);
        }
    }

    public class Appendage
    {
        public class Pos
        {
            /// <summary>
            /// The arguments are ignored and nothing is stored in this stub, unlike the game, whose
            /// Appendage.Pos keeps the appendage, segment and distance it was given.
            /// </summary>
            public Pos(Appendage appendage, int prevSegment, float distanceToNext) { }
        }
    }

    public AbstractPhysicalObject abstractPhysicalObject;
    public BodyChunk[] bodyChunks = new BodyChunk[0];
    public BodyChunkConnection[] bodyChunkConnections = new BodyChunkConnection[0];
    public List<Appendage> appendages;
    public GraphicsModule graphicsModule;
    public List<Creature.Grasp> grabbedBy = new List<Creature.Grasp>();
    public int collisionLayer;
    public float gravity = 0.9f, airFriction = 0.999f, waterFriction = 0.95f, surfaceFriction = 0.5f, bounce = 0.2f, buoyancy = 0.9f, waterRetardationImmunity;
    public bool CollideWithObjects = true, GoThroughFloors;

    protected PhysicalObject(AbstractPhysicalObject abstractPhysicalObject) { this.abstractPhysicalObject = abstractPhysicalObject; }

    public BodyChunk firstChunk => bodyChunks[0];
    public BodyChunk RandomChunk => bodyChunks[UnityEngine.Random.Range(0, bodyChunks.Length)];
    public float TotalMass { get { float m = 0f; foreach (var c in bodyChunks) m += c.mass; return m; } }
    public float Submersion { get { float s = 0f; foreach (var c in bodyChunks) s += c.submersion; return bodyChunks.Length > 0 ? s / bodyChunks.Length : 0f; } }
    public virtual bool IsTileSolid(int bChunk, int relativeX, int relativeY)
        => room != null && room.GetTile(room.GetTilePosition(bodyChunks[bChunk].pos) + new IntVector2(relativeX, relativeY)).Solid;

    public virtual void PlaceInRoom(Room placeRoom)
    {
        if (placeRoom == null) return;
        if (room != placeRoom) placeRoom.AddObject(this);
        Vector2 p = placeRoom.MiddleOfTile(abstractPhysicalObject.pos.Tile);
        foreach (var c in bodyChunks) c.HardSetPosition(p + Custom.RNV() * UnityEngine.Random.value);
        NewRoom(placeRoom);
    }
    public virtual void NewRoom(Room newRoom) { }
    public virtual void InitiateGraphicsModule() { }
    public virtual void Collide(PhysicalObject otherObject, int myChunk, int otherChunk) { }
    public virtual void TerrainImpact(int chunk, IntVector2 direction, float speed, bool firstContact) { }
    public virtual void PushOutOf(Vector2 pos, float rad, int exceptedChunk)
    {
        foreach (var c in bodyChunks)
        {
            if (c.index == exceptedChunk || !Custom.DistLess(c.pos, pos, rad + c.rad)) continue;
            float d = Vector2.Distance(c.pos, pos);
            Vector2 dir = Custom.DirVec(pos, c.pos);
            c.pos += dir * (rad + c.rad - d);
            c.vel += dir * (rad + c.rad - d);
        }
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        foreach (var c in bodyChunks) c.Update();
        foreach (var c in bodyChunkConnections) c.Update();
        if (CollideWithObjects && room != null) CollideWithOthers();
    }

    /// <summary>Each pair is handled once, by the one of the two that comes first in the layer; objects joined by a grasp
    /// do not collide.</summary>
    private void CollideWithOthers()
    {
        var layer = room.physicalObjects[collisionLayer].ToArray();
        for (int k = Array.IndexOf(layer, this) + 1; k < layer.Length; k++)
        {
            var other = layer[k];
            if (other == this || !other.CollideWithObjects || grabbedBy.Exists(g => g.grabber == other) || other.grabbedBy.Exists(g => g.grabber == this)) continue;
            foreach (var a in bodyChunks)
            {
                if (!a.collideWithObjects) continue;
                foreach (var b in other.bodyChunks)
                {
                    if (!b.collideWithObjects || !Custom.DistLess(a.pos, b.pos, a.rad + b.rad)) continue;
                    float dist = Vector2.Distance(a.pos, b.pos), w = b.mass / (a.mass + b.mass);
                    Vector2 dir = dist > 0.01f ? Custom.DirVec(b.pos, a.pos) : Custom.RNV();
                    float push = a.rad + b.rad - dist;
                    a.pos += dir * push * w; a.vel += dir * push * w;
                    b.pos -= dir * push * (1f - w); b.vel -= dir * push * (1f - w);
                    Collide(other, a.index, b.index);
                    other.Collide(this, b.index, a.index);
                }
            }
        }
    }
}

/// <summary>A plain item for object types the game stand-in has no class of its own for.</summary>
public class PlainItem : PhysicalObject
{
    public PlainItem(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, default, 5f, 0.1f) };
    }
}

public class Creature : PhysicalObject
{
    public class DamageType : ExtEnum<DamageType>
    {
        public DamageType(string value, bool register = false) : base(value, register) { }
        public static readonly DamageType None = new DamageType("None", true);
        public static readonly DamageType Blunt = new DamageType("Blunt", true);
        public static readonly DamageType Stab = new DamageType("Stab", true);
        public static readonly DamageType Bite = new DamageType("Bite", true);
        public static readonly DamageType Water = new DamageType("Water", true);
        public static readonly DamageType Explosion = new DamageType("Explosion", true);
        public static readonly DamageType Electric = new DamageType("Electric", true);
    }

    public class Grasp
    {
        public enum Shareability { CanOnlyShareWithNonExclusive, CanNotShare, NonExclusive }
        public Creature grabber;
        public PhysicalObject grabbed;
        public int graspUsed, chunkGrabbed;
        public Shareability shareability;
        public float dominance;
        public bool pacifying, discontinued;
        public Grasp(Creature grabber, PhysicalObject grabbed, int graspUsed, int chunkGrabbed, Shareability shareability, float dominance, bool pacifying)
        {
            this.grabber = grabber; this.grabbed = grabbed; this.graspUsed = graspUsed; this.chunkGrabbed = chunkGrabbed;
            this.shareability = shareability; this.dominance = dominance; this.pacifying = pacifying;
        }
        public BodyChunk grabbedChunk => grabbed.bodyChunks[chunkGrabbed];
        public void Release()
        {
            if (discontinued) return;
            discontinued = true;
            grabbed.grabbedBy.Remove(this);
            grabber.room?.socialEventRecognizer.LetGo(grabber, grabbed);
            if (grabber.grasps[graspUsed] == this) grabber.grasps[graspUsed] = null;
            foreach (var s in grabber.abstractCreature.stuckObjects.ToArray())
                if (s is AbstractPhysicalObject.CreatureGripStick g && g.B == grabbed.abstractPhysicalObject && g.grasp == graspUsed) g.Deactivate();
        }
    }

    public AbstractCreature abstractCreature;
    public Grasp[] grasps;
    public int stun, blind, shortcutDelay;
    public bool dead;
    public IntVector2? enteringShortCut;
    public WorldCoordinate? NPCTransportationDestination;
    public Player.InputPackage? inputWithDiagonals, lastInputWithDiagonals;
    public float Hypothermia;

    public Creature(AbstractCreature abstractCreature, World world) : base(abstractCreature)
    {
        this.abstractCreature = abstractCreature;
        grasps = new Grasp[Math.Max(0, abstractCreature.creatureTemplate.grasps)];
        collisionLayer = 1;
        dead = abstractCreature.state != null && abstractCreature.state.dead;
    }

    public CreatureTemplate Template => abstractCreature.creatureTemplate;
    public CreatureState State => abstractCreature.state;
    public bool Consious => !dead && stun < 1;
    public int mainBodyChunkIndex;
    public BodyChunk mainBodyChunk => bodyChunks[mainBodyChunkIndex];
    public virtual Vector2 DangerPos => mainBodyChunk.pos;
    public Player LickedByPlayer;
    public virtual Vector2 VisionPoint => mainBodyChunk.pos;
    public virtual float VisibilityBonus => 0f;
    public bool Blinded => blind > 0;

    public virtual void Stun(int st) { stun = Math.Max(stun, st); LoseAllGrasps(); }
    public virtual void Die()
    {
        if (dead) return;
        dead = true;
        abstractCreature.state?.Die();
        LoseAllGrasps();
    }
    public virtual Color ShortCutColor() => Color.white;
    public virtual bool CanBeGrabbed(Creature grabber) => true;
    /// <summary>Whether a spear that hit this chunk stays stuck in it.</summary>
    public virtual bool SpearStick(Weapon source, float dmg, BodyChunk chunk, PhysicalObject.Appendage.Pos appPos, Vector2 direction) => true;
    public virtual void GrabbedObjectSnatched(PhysicalObject grabbedObject, Creature thief) { }
    public virtual void SpitOutOfShortCut(IntVector2 pos, Room newRoom, bool spitOutAllSticks)
    {
        newRoom.AddObject(this);
        foreach (var c in bodyChunks) c.HardSetPosition(newRoom.MiddleOfTile(pos));
        shortcutDelay = 20;
    }

    /// <summary>
    /// Empty in this stub, so no killer is recorded, unlike the game, which stores the killer as
    /// the creature's kill tag.
    /// </summary>
    public void SetKillTag(AbstractCreature killer) { }

    /// <summary>Damage and stun are divided by the template's resistances for the damage type.</summary>
    public virtual void Violence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, DamageType type, float damage, float stunBonus)
    {
        if (directionAndMomentum.HasValue && hitChunk != null) hitChunk.vel += Vector2.ClampMagnitude(directionAndMomentum.Value / hitChunk.mass, 10f);
        int i = type == null ? -1 : type.Index;
        bool known = i > -1 && i < Template.damageRestistances.GetLength(0);
        float dRes = Template.baseDamageResistance * (known && Template.damageRestistances[i, 0] > 0f ? Template.damageRestistances[i, 0] : 1f);
        float sRes = Template.baseStunResistance * (known && Template.damageRestistances[i, 1] > 0f ? Template.damageRestistances[i, 1] : 1f);
        damage /= dRes;
        int st = (int)((damage * 30f + stunBonus) / sRes);
        if (State is HealthState hs) hs.health -= damage;
        if (st > 0) Stun(st);
        if (damage >= Template.instantDeathDamageLimit || State is HealthState h && h.health <= 0f && !dead) Die();
        Creature attacker = source?.owner as Creature ?? (source?.owner as Weapon)?.thrownBy;
        if (attacker != null && attacker != this) room?.socialEventRecognizer.CreatureViolence(attacker, this, dead);
    }

    public bool Grab(PhysicalObject obj, int graspUsed, int chunkGrabbed, Grasp.Shareability shareability, float dominance, bool overrideEquallyDominant, bool pacifying)
    {
        if (graspUsed < 0 || graspUsed >= grasps.Length || obj == null) return false;
        Creature robbed = null;
        foreach (var g in obj.grabbedBy.ToArray())
        {
            if (g.grabber == this) continue;
            if (shareability == Grasp.Shareability.CanNotShare || g.shareability == Grasp.Shareability.CanNotShare)
            {
                if (g.dominance > dominance || g.dominance == dominance && !overrideEquallyDominant) return false;
                g.grabber.GrabbedObjectSnatched(obj, this);
                robbed = g.grabber;
                g.Release();
            }
        }
        grasps[graspUsed]?.Release();
        grasps[graspUsed] = new Grasp(this, obj, graspUsed, chunkGrabbed, shareability, dominance, pacifying);
        obj.grabbedBy.Add(grasps[graspUsed]);
        new AbstractPhysicalObject.CreatureGripStick(abstractCreature, obj.abstractPhysicalObject, graspUsed, true);
        room?.socialEventRecognizer.TookHold(this, obj, robbed);
        return true;
    }
    public void ReleaseGrasp(int grasp) => grasps[grasp]?.Release();
    public void LoseAllGrasps() { for (int i = 0; i < grasps.Length; i++) ReleaseGrasp(i); }

    public override void Update(bool eu)
    {
        if (stun > 0) stun--;
        if (blind > 0) blind--;
        if (shortcutDelay > 0) shortcutDelay--;
        base.Update(eu);
        for (int i = 0; i < grasps.Length; i++)
        {
            var g = grasps[i];
            if (g == null) continue;
            BodyChunk held = g.grabbedChunk;
            if (!Custom.DistLess(held.pos, mainBodyChunk.pos, mainBodyChunk.rad + held.rad + 40f)) { g.Release(); continue; }
            held.pos = Vector2.Lerp(held.pos, mainBodyChunk.pos, 0.5f);
            held.vel = mainBodyChunk.vel;
        }
        if (State is HealthState hs && hs.health <= 0f && !dead) Die();
    }

    public override void Destroy()
    {
        LoseAllGrasps();
        base.Destroy();
    }
}

/// <summary>A creature with lungs that drowns slowly under water and recovers in air.</summary>
public class AirBreatherCreature : Creature
{
    public float lungs = 1f;
    public AirBreatherCreature(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        float size = Mathf.Max(0.5f, abstractCreature.creatureTemplate.bodySize);
        bodyChunks = new[] { new BodyChunk(this, 0, default, 8f * size, 0.7f * size) };
    }
    public override void Update(bool eu)
    {
        base.Update(eu);
        if (dead) return;
        if (mainBodyChunk.submersion > 0.9f) lungs = Mathf.Max(-1f, lungs - 1f / Mathf.Max(1f, Template.lungCapacity));
        else lungs = Mathf.Min(1f, lungs + 0.02f);
        if (lungs < 0f && room != null && UnityEngine.Random.value < 0.01f) Die();
    }
}

public class InsectoidCreature : AirBreatherCreature
{
    public InsectoidCreature(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { }
}
