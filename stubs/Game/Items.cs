// Stand-in for the game's weapons, items and the few creature kinds the plug-in names: Weapon
// (modes, throwing, flight against creatures and the room's INotifyOfFlyingWeapons), Spear
// (sticking, and the food check that the IL hook rewrites), Player, bubble grass, water nuts and
// the rest, each only as far as the plug-in touches it.
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

/// <summary>
/// Throws weapons and resolves their hits, and holds the few item and creature fields the plug-in
/// reads or sets. Thrown puts the weapon in Thrown mode and places its first chunk. It sets that
/// chunk's speed to 40 × frc along throwDir and tells every listening object in the room except the
/// thrower. Each later Update goes through the On.Weapon hook to OrigUpdate, which traces the
/// chunk's last move and either calls HitSomething or drops back to Free on a wall contact or below
/// speed 5. Spear's HitSomething stabs the creature and asks its SpearStick; if the spear sticks,
/// it records an AbstractSpearStick and may feed a spear-eating player unless IL.Spear.SkipsFood
/// says no. Subclasses fill bodyChunks only after the base constructor has run the On.Weapon
/// constructor hook, so that hook sees an empty chunk array.
/// </summary>
public abstract class Weapon : PhysicalObject
{
    public interface INotifyOfFlyingWeapons
    {
        void FlyingWeapon(Weapon weapon);
    }

    /// <summary>
    /// Only Free, Thrown and StuckInCreature are defined here, unlike the game, whose Weapon.Mode
    /// also has values such as Carried and StuckInWall.
    /// </summary>
    public class Mode : ExtEnum<Mode>
    {
        public Mode(string value, bool register = false) : base(value, register) { }
        public static readonly Mode Free = new Mode("Free", true);
        public static readonly Mode Thrown = new Mode("Thrown", true);
        public static readonly Mode StuckInCreature = new Mode("StuckInCreature", true);
    }

    public Mode mode = Mode.Free;
    public Creature thrownBy;

    protected Weapon(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject)
    {
        On.Weapon.Invokector(this, abstractPhysicalObject, world, (self, apo, w) => { });
    }

    public virtual void ChangeMode(Mode newMode) { mode = newMode; }

    /// <summary>Throws the weapon; every object in the room that listens is told it is flying.</summary>
    public virtual void Thrown(Creature thrownBy, Vector2 thrownPos, IntVector2 throwDir, float frc)
    {
        this.thrownBy = thrownBy;
        ChangeMode(Mode.Thrown);
        firstChunk.HardSetPosition(thrownPos);
        firstChunk.vel = new Vector2(throwDir.x, throwDir.y) * 40f * frc;
        if (room == null) return;
        foreach (var layer in room.physicalObjects)
            foreach (var obj in layer.ToArray())
                if (obj is INotifyOfFlyingWeapons listener && obj != thrownBy) listener.FlyingWeapon(this);
    }

    public virtual bool HitSomething(SharedPhysics.CollisionResult result, bool eu)
    {
        if (result.obj is Creature c)
            c.Violence(firstChunk, firstChunk.vel * firstChunk.mass, result.chunk, result.onAppendagePos, Creature.DamageType.Blunt, 0.2f, 10f);
        ChangeMode(Mode.Free);
        return true;
    }

    public override void Update(bool eu)
    {
        On.Weapon.InvokeUpdate(this, eu, (self, e) => self.OrigUpdate(e));
    }

    private void OrigUpdate(bool eu)
    {
        base.Update(eu);
        if (mode != Mode.Thrown || room == null) return;
        Vector2 from = firstChunk.lastPos, to = firstChunk.pos;
        var res = SharedPhysics.TraceProjectileAgainstBodyChunks(null, room, from, ref to, 1f, 1, thrownBy, true);
        if (res.obj != null && res.obj != this) HitSomething(res, eu);
        else if (firstChunk.contactPoint.x != 0 || firstChunk.contactPoint.y != 0 || firstChunk.vel.magnitude < 5f) ChangeMode(Mode.Free);
    }
}

public class Spear : Weapon
{
    public float spearDamageBonus = 1f;

    public Spear(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, default, 5f, 0.07f) };
        bounce = 0.4f;
    }

    /// <summary>Hits a creature: violence, the spear sticks, and a spear-eating slugcat gains food unless the food check says no.</summary>
    public override bool HitSomething(SharedPhysics.CollisionResult result, bool eu)
    {
        if (!(result.obj is Creature creature)) { ChangeMode(Mode.Free); return false; }
        creature.Violence(firstChunk, firstChunk.vel * firstChunk.mass * 2f, result.chunk, result.onAppendagePos, Creature.DamageType.Stab, spearDamageBonus, 20f);
        if (!creature.SpearStick(this, spearDamageBonus, result.chunk, result.onAppendagePos, firstChunk.vel))
        {
            ChangeMode(Mode.Free);
            return false;
        }
        ChangeMode(Mode.StuckInCreature);
        new AbstractPhysicalObject.AbstractSpearStick(abstractPhysicalObject, creature.abstractPhysicalObject, result.chunk?.index ?? 0, -1, 0f);
        if (thrownBy is Player p && p.SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Spear && !IL.Spear.SkipsFood(creature))
            p.AddFood(1);
        return true;
    }
}

public class Rock : Weapon
{
    public Rock(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, default, 4f, 0.07f) };
    }
}

public class SlugcatStats
{
    /// <summary>
    /// Only White and Red are defined here; the game's SlugcatStats.Name also has others, such as
    /// Yellow.
    /// </summary>
    public class Name : ExtEnum<Name>
    {
        public Name(string value, bool register = false) : base(value, register) { }
        public static readonly Name White = new Name("White", true);
        public static readonly Name Red = new Name("Red", true);
    }
    public float lungsFac = 1f;
    /// <summary>
    /// The name is ignored in this stub, so every slugcat gets the same stats (lungsFac stays 1),
    /// unlike the game, which sets them from the slugcat's name.
    /// </summary>
    public SlugcatStats(Name name) { }
}

public class PlayerState : HealthState
{
    public int playerNumber, foodInStomach;
    public float permanentDamageTracking;
    public PlayerState(AbstractCreature crit, int playerNumber) : base(crit) { this.playerNumber = playerNumber; }
}

public class Player : AirBreatherCreature
{
    public struct InputPackage
    {
        public int x, y;
        public bool jmp, thrw, pckp;
        public Vector2 analogueDir;
        public bool AnyDirectionalInput => x != 0 || y != 0 || analogueDir != Vector2.zero;
    }

    public class AnimationIndex : ExtEnum<AnimationIndex>
    {
        public AnimationIndex(string value, bool register = false) : base(value, register) { }
        public static readonly AnimationIndex None = new AnimationIndex("None", true);
        public static readonly AnimationIndex SurfaceSwim = new AnimationIndex("SurfaceSwim", true);
        public static readonly AnimationIndex DeepSwim = new AnimationIndex("DeepSwim", true);
    }

    public AnimationIndex animation = AnimationIndex.None;
    /// <summary>The player's air: the lungs it breathes with.</summary>
    public float airInLungs { get => lungs; set => lungs = value; }
    public SlugcatStats slugcatStats;
    public SlugcatStats.Name SlugCatClass;
    public int saintStaggerCounter;

    public Player(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        SlugCatClass = SlugcatStats.Name.White;
        slugcatStats = new SlugcatStats(SlugCatClass);
        bodyChunks = new[] { new BodyChunk(this, 0, default, 9f, 0.35f), new BodyChunk(this, 1, default, 8f, 0.35f) };
        bodyChunkConnections = new[] { new BodyChunkConnection(bodyChunks[0], bodyChunks[1], 17f, BodyChunkConnection.Type.Normal, 1f, 0.5f) };
    }

    public PlayerState playerState => abstractCreature.state as PlayerState;
    public int FoodInStomach => playerState?.foodInStomach ?? 0;
    public void AddFood(int add) { if (playerState != null) playerState.foodInStomach += add; }
    public void SaintStagger(int counter) { saintStaggerCounter = Mathf.Max(saintStaggerCounter, counter); Stun(counter / 2); }

    public bool EatMeatOmnivoreGreenList(Creature crit) => On.Player.InvokeEatMeatOmnivoreGreenList(this, crit, (self, c) => c is Player);

    /// <summary>A hunter eats any dead creature with meat; an omnivore only what its green list allows.</summary>
    public bool CanEatMeat(Creature crit)
    {
        if (!crit.dead || crit.Template.meatPoints < 1 || crit == this) return false;
        return SlugCatClass == SlugcatStats.Name.Red || EatMeatOmnivoreGreenList(crit);
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        animation = mainBodyChunk.submersion > 0.9f ? AnimationIndex.DeepSwim : (mainBodyChunk.submersion > 0.2f ? AnimationIndex.SurfaceSwim : AnimationIndex.None);
        if (saintStaggerCounter > 0) saintStaggerCounter--;
    }
}

public class BubbleGrass : PhysicalObject
{
    public class AbstractBubbleGrass : AbstractConsumable
    {
        public float oxygenLeft;
        public AbstractBubbleGrass(World world, PhysicalObject obj, WorldCoordinate pos, EntityID ID, float oxygenLeft, int originRoom, int placedObjectIndex, object consumableData)
            : base(world, AbstractObjectType.BubbleGrass, obj, pos, ID, originRoom, placedObjectIndex, consumableData) { this.oxygenLeft = oxygenLeft; }
    }

    public BubbleGrass(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, default, 6f, 0.06f) };
    }

    public float oxygen
    {
        get => abstractPhysicalObject is AbstractBubbleGrass g ? g.oxygenLeft : 0f;
        set { if (abstractPhysicalObject is AbstractBubbleGrass g) g.oxygenLeft = value; }
    }

    /// <summary>Under water the grass lets its oxygen out, a little every tick.</summary>
    public override void Update(bool eu) => On.BubbleGrass.InvokeUpdate(this, eu, (self, e) =>
    {
        self.BaseUpdate(e);
        if (self.firstChunk.submersion > 0.9f) self.oxygen = Mathf.Max(0f, self.oxygen - 0.0025f);
    });

    private void BaseUpdate(bool eu) => base.Update(eu);
}

public class WaterNut : PhysicalObject
{
    public class AbstractWaterNut : AbstractConsumable
    {
        public bool swollen;
        public AbstractWaterNut(World world, PhysicalObject obj, WorldCoordinate pos, EntityID ID, int originRoom, int placedObjectIndex, object consumableData, bool swollen)
            : base(world, AbstractObjectType.WaterNut, obj, pos, ID, originRoom, placedObjectIndex, consumableData) { this.swollen = swollen; }
    }
    public int swellCounter = 20;
    public Vector2 rotation, lastRotation;
    public WaterNut(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, default, 5f, 0.1f) };
    }
    public AbstractWaterNut AbstrNut => abstractPhysicalObject as AbstractWaterNut;
}

public class SwollenWaterNut : PhysicalObject
{
    public SwollenWaterNut(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, default, 8f, 0.2f) };
        if (abstractPhysicalObject is WaterNut.AbstractWaterNut n) n.swollen = true;
    }
    public float plop, lastPlop;
    public Vector2 rotation, lastRotation;
    public bool addAbstractEntity;
    public AbstractConsumable AbstrConsumable => abstractPhysicalObject as AbstractConsumable;
}

public class SporePlant : PhysicalObject
{
    public class AbstractSporePlant : AbstractConsumable
    {
        public bool used, pacified;
        public AbstractSporePlant(World world, PhysicalObject obj, WorldCoordinate pos, EntityID ID, int originRoom, int placedObjectIndex, object consumableData, bool used, bool pacified)
            : base(world, AbstractObjectType.SporePlant, obj, pos, ID, originRoom, placedObjectIndex, consumableData) { this.used = used; this.pacified = pacified; }
    }
    public SporePlant(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject) { }
}

public class DataPearl : PhysicalObject
{
    public class AbstractDataPearl : AbstractPhysicalObject
    {
        public class DataPearlType : ExtEnum<DataPearlType>
        {
            public DataPearlType(string value, bool register = false) : base(value, register) { }
            public static readonly DataPearlType Misc = new DataPearlType("Misc", true);
        }
        public DataPearlType dataPearlType;
        public AbstractDataPearl(World world, AbstractObjectType objType, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID, DataPearlType dataPearlType)
            : base(world, objType, realizedObject, pos, ID) { this.dataPearlType = dataPearlType; }
    }
    public DataPearl(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject) { }
}

public class DartMaggot : PhysicalObject
{
    public class DartMaggotStick : AbstractPhysicalObject.AbstractObjectStick
    {
        public DartMaggotStick(AbstractPhysicalObject dart, AbstractPhysicalObject stuckIn) : base(dart, stuckIn) { }
    }
    public DartMaggot(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject) { }
    public void Unstuck()
    {
        foreach (var s in abstractPhysicalObject.stuckObjects.ToArray()) if (s is DartMaggotStick) s.Deactivate();
    }
}

public class SeedCob : PhysicalObject
{
    public class AbstractSeedCob : AbstractConsumable
    {
        public bool opened;
        public AbstractSeedCob(World world, PhysicalObject obj, WorldCoordinate pos, EntityID ID, int originRoom, int placedObjectIndex, bool dead, object consumableData)
            : base(world, AbstractObjectType.SeedCob, obj, pos, ID, originRoom, placedObjectIndex, consumableData) { }
    }
    public float freezingCounter;
    public int spawnedFoods;
    public SeedCob(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject) { }
    public AbstractSeedCob AbstractCob => abstractPhysicalObject as AbstractSeedCob;
    public void Open() { if (AbstractCob != null) AbstractCob.opened = true; }
    public void spawnUtilityFoods() { spawnedFoods++; }
}

public class VultureGrub : Creature
{
    public float lungs = 1f;
    public VultureGrub(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { }
}

public class TubeWorm : Creature
{
    public float lungs = 1f;
    public TubeWorm(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { }
}

public class Leech : Creature
{
    public bool seaLeech;
    public Leech(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { }
    public void HeardSnailClick(Vector2 pos) { }
}

public class GarbageWorm : Creature
{
    public GarbageWorm(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { }
}

public class Vulture : Creature
{
    public KingTusks kingTusks;
    public Vulture(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, default, 12f, 1f), new BodyChunk(this, 1, default, 8f, 0.3f) };
        if (abstractCreature.creatureTemplate.type == CreatureTemplate.Type.KingVulture) kingTusks = new KingTusks(this);
    }
    public BodyChunk Head() => bodyChunks[1];
    public override void Update(bool eu)
    {
        base.Update(eu);
        kingTusks?.Update();
    }
}

/// <summary>A king vulture's two tusks: a shot tusk flies for a few ticks along its direction.</summary>
public class KingTusks
{
    public Vulture vulture;
    public Tusk[] tusks;
    public KingTusks(Vulture vulture) { this.vulture = vulture; tusks = new[] { new Tusk(vulture), new Tusk(vulture) }; }
    public void Update()
    {
        foreach (var t in tusks) if (t.flying > 0) { t.flying--; t.room = vulture.room; t.ShootUpdate(30f); }
    }

    public class Tusk
    {
        public Vulture vulture;
        public Room room;
        public Vector2[,] chunkPoints = new Vector2[2, 3];
        public Vector2 shootDir;
        public int flying;
        public Tusk(Vulture vulture) { this.vulture = vulture; room = vulture.room; }
        public void Shoot(Vector2 dir) { shootDir = dir.normalized; chunkPoints[0, 0] = vulture.Head().pos; flying = 20; }

        /// <summary>One tick of a shot tusk: it moves along shootDir and stops in the first chunk or wall on its way.</summary>
        public void ShootUpdate(float speed) => On.KingTusks.Tusk.InvokeShootUpdate(this, speed, (self, s) =>
        {
            Vector2 a = self.chunkPoints[0, 0], b = a + self.shootDir * s;
            if (SharedPhysics.ExactTerrainRayTrace(self.room, a, b).HasValue) { self.flying = 0; return; }
            var res = SharedPhysics.TraceProjectileAgainstBodyChunks(null, self.room, a, ref b, 5f, 1, self.vulture, false);
            if (res.obj is Creature c) { c.Violence(self.vulture.Head(), self.shootDir * 10f, res.chunk, null, Creature.DamageType.Stab, 1.5f, 30f); self.flying = 0; }
            self.chunkPoints[0, 0] = b;
        });
    }
}

namespace MoreSlugcats
{
    public class Bullet : Weapon
    {
        public Bullet(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world)
        {
            bodyChunks = new[] { new BodyChunk(this, 0, default, 3f, 0.05f) };
        }
    }
}
