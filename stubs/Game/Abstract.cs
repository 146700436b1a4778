// Stand-in for the game's abstract layer: abstract world entities, physical objects, creatures
// (state, abstract AI, realizing through the registered critob or the game's own classes) and
// the sticks that bind two objects together.
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

public abstract class AbstractWorldEntity
{
    public World world;
    public WorldCoordinate pos;
    public EntityID ID;
    public bool slatedForDeletion;
    public bool InDen;
    protected AbstractWorldEntity(World world, WorldCoordinate pos, EntityID ID) { this.world = world; this.pos = pos; this.ID = ID; }
    public AbstractRoom Room => world?.GetAbstractRoom(pos.room);
    public virtual void Update(int time) { }
}

public class AbstractPhysicalObject : AbstractWorldEntity
{
    public class AbstractObjectType : ExtEnum<AbstractObjectType>
    {
        public AbstractObjectType(string value, bool register = false) : base(value, register) { }
        public static readonly AbstractObjectType Creature = new AbstractObjectType("Creature", true);
        public static readonly AbstractObjectType Rock = new AbstractObjectType("Rock", true);
        public static readonly AbstractObjectType Spear = new AbstractObjectType("Spear", true);
        public static readonly AbstractObjectType DataPearl = new AbstractObjectType("DataPearl", true);
        public static readonly AbstractObjectType WaterNut = new AbstractObjectType("WaterNut", true);
        public static readonly AbstractObjectType JellyFish = new AbstractObjectType("JellyFish", true);
        public static readonly AbstractObjectType ScavengerBomb = new AbstractObjectType("ScavengerBomb", true);
        public static readonly AbstractObjectType SporePlant = new AbstractObjectType("SporePlant", true);
        public static readonly AbstractObjectType EggBugEgg = new AbstractObjectType("EggBugEgg", true);
        public static readonly AbstractObjectType NeedleEgg = new AbstractObjectType("NeedleEgg", true);
        public static readonly AbstractObjectType BubbleGrass = new AbstractObjectType("BubbleGrass", true);
        public static readonly AbstractObjectType SlimeMold = new AbstractObjectType("SlimeMold", true);
        public static readonly AbstractObjectType PuffBall = new AbstractObjectType("PuffBall", true);
        public static readonly AbstractObjectType DangleFruit = new AbstractObjectType("DangleFruit", true);
        public static readonly AbstractObjectType SeedCob = new AbstractObjectType("SeedCob", true);
    }

    public abstract class AbstractObjectStick
    {
        public AbstractPhysicalObject A, B;
        protected AbstractObjectStick(AbstractPhysicalObject A, AbstractPhysicalObject B)
        {
            this.A = A; this.B = B;
            A.stuckObjects.Add(this);
            B.stuckObjects.Add(this);
        }
        public void Deactivate()
        {
            A.stuckObjects.Remove(this);
            B.stuckObjects.Remove(this);
        }
    }

    public class AbstractSpearStick : AbstractObjectStick
    {
        /// <summary>
        /// The chunk, body part and angle arguments are dropped in this stub, whereas the game's
        /// spear stick keeps them as fields of the stick.
        /// </summary>
        public AbstractSpearStick(AbstractPhysicalObject spear, AbstractPhysicalObject stuckIn, int chunk, int bodyPart, float angle) : base(spear, stuckIn)
        { }
        public AbstractPhysicalObject Spear => A;
    }

    public class CreatureGripStick : AbstractObjectStick
    {
        public int grasp;
        /// <summary>
        /// The carry argument is ignored here, while the game's grip stick stores it in a field
        /// alongside the grasp index.
        /// </summary>
        public CreatureGripStick(AbstractCreature creature, AbstractPhysicalObject carried, int grasp, bool carry) : base(creature, carried)
        { this.grasp = grasp; }
    }

    public AbstractObjectType type;
    public PhysicalObject realizedObject;
    public List<AbstractObjectStick> stuckObjects = new List<AbstractObjectStick>();

    public AbstractPhysicalObject(World world, AbstractObjectType type, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID) : base(world, pos, ID)
    {
        this.type = type;
        this.realizedObject = realizedObject;
    }

    /// <summary>Makes the game's object of this type; an unknown item type stays abstract.</summary>
    public virtual void Realize()
    {
        if (realizedObject != null) return;
        if (type == AbstractObjectType.Spear) realizedObject = new Spear(this, world);
        else if (type == AbstractObjectType.BubbleGrass) realizedObject = new BubbleGrass(this);
        else if (type == AbstractObjectType.WaterNut) realizedObject = new WaterNut(this);
        else if (type == AbstractObjectType.Rock) realizedObject = new Rock(this, world);
        else realizedObject = new PlainItem(this);
    }

    public void RealizeInRoom()
    {
        Realize();
        Room?.realizedRoom?.AddObject(realizedObject);
        realizedObject?.PlaceInRoom(Room?.realizedRoom);
    }
}

public class AbstractConsumable : AbstractPhysicalObject
{
    public bool isFresh = true;
    /// <summary>
    /// The originRoom, placedObjectIndex and consumableData arguments are discarded in this stub;
    /// the game's consumable keeps the origin room and placed-object index as fields.
    /// </summary>
    public AbstractConsumable(World world, AbstractObjectType type, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID, int originRoom, int placedObjectIndex, object consumableData)
        : base(world, type, realizedObject, pos, ID) { }
}

public class AbstractCreature : AbstractPhysicalObject
{
    public CreatureTemplate creatureTemplate;
    public CreatureState state;
    public AbstractCreatureAI abstractAI;
    public Creature realizedCreature { get => realizedObject as Creature; set => realizedObject = value; }
    public int remainInDenCounter = -1;
    public bool voidCreature, HypothermiaImmune, lavaImmune, Winterized;
    public Personality personality;

    public struct Personality
    {
        public float sympathy, energy, bravery, nervous, aggression, dominance;
        public Personality(EntityID id)
        {
            var s = UnityEngine.Random.state;
            UnityEngine.Random.InitState(id.RandomSeed);
            sympathy = UnityEngine.Random.value; energy = UnityEngine.Random.value; bravery = UnityEngine.Random.value;
            nervous = UnityEngine.Random.value; aggression = UnityEngine.Random.value; dominance = UnityEngine.Random.value;
            UnityEngine.Random.state = s;
        }
    }

    public AbstractCreature(World world, CreatureTemplate creatureTemplate, Creature realizedCreature, WorldCoordinate pos, EntityID ID)
        : base(world, AbstractObjectType.Creature, realizedCreature, pos, ID)
    {
        this.creatureTemplate = creatureTemplate;
        personality = new Personality(ID);
        var critob = Fisobs.Creatures.Critob.ForType(creatureTemplate.type);
        state = critob != null ? critob.CreateState(this) : (creatureTemplate.type == CreatureTemplate.Type.Slugcat ? new PlayerState(this, 0) : new HealthState(this));
        if (creatureTemplate.AI)
            abstractAI = critob != null ? critob.CreateAbstractAI(this) : new AbstractCreatureAI(world, this);
    }

    /// <summary>A creature from a world file's creature line, "name" or "name{Flag,Flag}": the name is a critob's world-file
    /// alias or a creature type, and the flags fill spawnFlags before setCustomFlags runs. Null for a name that is neither.</summary>
    public static AbstractCreature FromWorldFileLine(World world, string line, WorldCoordinate pos, EntityID ID)
    {
        int brace = line.IndexOf('{');
        string name = brace < 0 ? line : line.Substring(0, brace);
        var type = Fisobs.Creatures.Critob.TypeForWorldFileName(name) ?? (CreatureTemplate.Type.values.entries.Contains(name) ? new CreatureTemplate.Type(name) : null);
        CreatureTemplate template = StaticWorld.GetCreatureTemplate(type);
        if (template == null) return null;
        var crit = new AbstractCreature(world, template, null, pos, ID);
        if (brace > -1) crit.spawnFlags.AddRange(line.Substring(brace + 1).TrimEnd('}').Split(','));
        crit.setCustomFlags();
        return crit;
    }

    public bool IsVoided() => On.AbstractCreature.InvokeIsVoided(this, self => false);

    /// <summary>Flags read from the creature's world-file line (voided, winterized, ...).</summary>
    public List<string> spawnFlags = new List<string>();
    public void setCustomFlags() => On.AbstractCreature.InvokesetCustomFlags(this, self =>
    {
        self.voidCreature = self.spawnFlags.Contains("Voidsea");
        self.Winterized = self.spawnFlags.Contains("Winter");
    });

    public override void Realize()
    {
        if (realizedCreature != null) return;
        var critob = Fisobs.Creatures.Critob.ForType(creatureTemplate.type);
        if (critob != null) realizedCreature = critob.CreateRealizedCreature(this);
        else if (creatureTemplate.type == CreatureTemplate.Type.Slugcat) realizedCreature = new Player(this, world);
        else if (creatureTemplate.type == CreatureTemplate.Type.Vulture || creatureTemplate.type == CreatureTemplate.Type.KingVulture) realizedCreature = new Vulture(this, world);
        else realizedCreature = new AirBreatherCreature(this, world);
        InitiateAI();
    }

    public void InitiateAI()
    {
        if (!creatureTemplate.AI || abstractAI == null) return;
        var critob = Fisobs.Creatures.Critob.ForType(creatureTemplate.type);
        abstractAI.RealAI = critob?.CreateRealizedAI(this);
    }

    public override void Update(int time) => On.AbstractCreature.InvokeUpdate(this, time, (self, t) =>
    {
        if (self.realizedCreature == null) self.abstractAI?.Update(t);
        if (self.remainInDenCounter > 0 && self.InDen) self.remainInDenCounter -= t;
    });

    /// <summary>Called when the creature reaches a den: it goes in while it should stay there, when its AI wants to stay
    /// in the den until the cycle ends, or when it brings prey home.</summary>
    public void OpportunityToEnterDen(WorldCoordinate den) => On.AbstractCreature.InvokeOpportunityToEnterDen(this, den, (self, d) =>
    {
        if (self.remainInDenCounter > -1 || (self.abstractAI?.WantToStayInDenUntilEndOfCycle() ?? false) || self.stuckObjects.Exists(s => s is CreatureGripStick g && g.A == self && g.B is AbstractCreature))
            self.Room?.MoveEntityToDen(self);
    });

    public void IsEnteringDen(WorldCoordinate den) => On.AbstractCreature.InvokeIsEnteringDen(this, den, (self, d) =>
    {
        for (int i = self.stuckObjects.Count - 1; i >= 0; i--)
        {
            if (i < self.stuckObjects.Count && self.stuckObjects[i] is CreatureGripStick stick && stick.A == self)
            {
                self.Room?.MoveEntityToDen(stick.B);
                stick.Deactivate();
            }
        }
    });

    public override string ToString() => creatureTemplate.type + " " + ID;
}
