// Stand-in for the game's creature templates and static world: CreatureTemplate with its types
// and relationships, StaticWorld (a template for every registered type, relationships indexed by
// type), path costs, sandbox unlocks, communities, breed parameters, the mod manager and the
// More Slugcats enums that the plug-in names.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BreedParameters { }

public class PathCost
{
    public enum Legality { Allowed, Unwanted, Unallowed, IllegalTile, IllegalConnection, SolidTile, Unwalkable }
    public float resistance;
    public Legality legality;
    public PathCost(float resistance, Legality legality = Legality.Allowed) { this.resistance = resistance; this.legality = legality; }
    public bool Allowed => legality == Legality.Allowed || legality == Legality.Unwanted;
    public static PathCost operator +(PathCost a, PathCost b) => new PathCost(a.resistance + b.resistance, (Legality)Mathf.Max((int)a.legality, (int)b.legality));
}

public class CreatureTemplate
{
    public class Type : ExtEnum<Type>
    {
        public Type(string value, bool register = false) : base(value, register) { }
        public static readonly Type StandardGroundCreature = new Type("StandardGroundCreature", true);
        public static readonly Type Slugcat = new Type("Slugcat", true);
        public static readonly Type LizardTemplate = new Type("LizardTemplate", true);
        public static readonly Type PinkLizard = new Type("PinkLizard", true);
        public static readonly Type GreenLizard = new Type("GreenLizard", true);
        public static readonly Type BlueLizard = new Type("BlueLizard", true);
        public static readonly Type Salamander = new Type("Salamander", true);
        public static readonly Type BlackLizard = new Type("BlackLizard", true);
        public static readonly Type RedLizard = new Type("RedLizard", true);
        public static readonly Type Fly = new Type("Fly", true);
        public static readonly Type Leech = new Type("Leech", true);
        public static readonly Type Snail = new Type("Snail", true);
        public static readonly Type Vulture = new Type("Vulture", true);
        public static readonly Type GarbageWorm = new Type("GarbageWorm", true);
        public static readonly Type LanternMouse = new Type("LanternMouse", true);
        public static readonly Type CicadaA = new Type("CicadaA", true);
        public static readonly Type Spider = new Type("Spider", true);
        public static readonly Type JetFish = new Type("JetFish", true);
        public static readonly Type BigEel = new Type("BigEel", true);
        public static readonly Type Deer = new Type("Deer", true);
        public static readonly Type TubeWorm = new Type("TubeWorm", true);
        public static readonly Type DaddyLongLegs = new Type("DaddyLongLegs", true);
        public static readonly Type TentaclePlant = new Type("TentaclePlant", true);
        public static readonly Type PoleMimic = new Type("PoleMimic", true);
        public static readonly Type MirosBird = new Type("MirosBird", true);
        public static readonly Type TempleGuard = new Type("TempleGuard", true);
        public static readonly Type Centipede = new Type("Centipede", true);
        public static readonly Type RedCentipede = new Type("RedCentipede", true);
        public static readonly Type Centiwing = new Type("Centiwing", true);
        public static readonly Type SmallCentipede = new Type("SmallCentipede", true);
        public static readonly Type Scavenger = new Type("Scavenger", true);
        public static readonly Type VultureGrub = new Type("VultureGrub", true);
        public static readonly Type EggBug = new Type("EggBug", true);
        public static readonly Type BigSpider = new Type("BigSpider", true);
        public static readonly Type SpitterSpider = new Type("SpitterSpider", true);
        public static readonly Type SmallNeedleWorm = new Type("SmallNeedleWorm", true);
        public static readonly Type BigNeedleWorm = new Type("BigNeedleWorm", true);
        public static readonly Type DropBug = new Type("DropBug", true);
        public static readonly Type KingVulture = new Type("KingVulture", true);
        public static readonly Type Hazer = new Type("Hazer", true);
    }

    public enum WaterRelationship { AirOnly, Amphibious }

    public struct Relationship
    {
        public class Type : ExtEnum<Type>
        {
            public Type(string value, bool register = false) : base(value, register) { }
            public static readonly Type DoesntTrack = new Type("DoesntTrack", true);
            public static readonly Type Ignores = new Type("Ignores", true);
            public static readonly Type Eats = new Type("Eats", true);
            public static readonly Type Afraid = new Type("Afraid", true);
            public static readonly Type StayOutOfWay = new Type("StayOutOfWay", true);
            public static readonly Type AgressiveRival = new Type("AgressiveRival", true);
            public static readonly Type Attacks = new Type("Attacks", true);
            public static readonly Type Uncomfortable = new Type("Uncomfortable", true);
            public static readonly Type Antagonizes = new Type("Antagonizes", true);
            public static readonly Type PlaysWith = new Type("PlaysWith", true);
            public static readonly Type Pack = new Type("Pack", true);
        }
        public Type type;
        public float intensity;
        public Relationship(Type type, float intensity) { this.type = type; this.intensity = intensity; }
        public bool GoForKill => type == Type.Eats || type == Type.Attacks;
        public override string ToString() => type + " " + intensity;
    }

    public Type type;
    public string name;
    public CreatureTemplate ancestor;
    public Relationship[] relationships;
    public BreedParameters breedParameters;
    public PathCost[] pathingPreferencesTiles;
    public PathCost[] pathingPreferencesConnections;
    /// <summary>Per damage type (by Index): [i, 0] damage resistance, [i, 1] stun resistance; 0 means none set.</summary>
    public float[,] damageRestistances = new float[8, 2];
    public float baseDamageResistance = 1f, baseStunResistance = 1f, instantDeathDamageLimit = float.MaxValue;
    public bool AI, canSwim, quickDeath, virtualCreature, wormGrassImmune, forbidStandardShortcutEntry, usesCreatureHoles = true,
        usesNPCTransportation, usesRegionTransportation, smallCreature, stowFoodInDen, BlizzardAdapted, BlizzardWanderer, socialMemory;
    public float bodySize = 1f, dangerousToPlayer, communityInfluence, visualRadius = 800f, movementBasedVision, throughSurfaceVision, waterVision,
        lungCapacity = 520f, waterPathingResistance = 1f, offScreenSpeed = 1f, roamInRoomChance, roamBetweenRoomsChance,
        interestInOtherAncestorsCatches, interestInOtherCreaturesCatches, scaryness, deliciousness;
    public PathCost NPCTravelAversion = new PathCost(0f);
    public bool wormgrassTilesIgnored;
    public string jumpAction, pickupAction, throwAction;
    public int shortcutSegments = 1, meatPoints, grasps, abstractedLaziness, countsAsAKill = 1;
    public CreatureCommunities.CommunityID communityID = CreatureCommunities.CommunityID.None;
    public WaterRelationship waterRelationship = WaterRelationship.AirOnly;
    public Type preBakedPathingAncestor;

    public CreatureTemplate(Type type, CreatureTemplate ancestor, string name)
    {
        this.type = type;
        this.ancestor = ancestor;
        this.name = name;
        relationships = new Relationship[System.Math.Max(Type.values.Count, 1)];
        for (int i = 0; i < relationships.Length; i++) relationships[i] = new Relationship(Relationship.Type.Ignores, 0f);
        if (ancestor != null)
        {
            for (int i = 0; i < ancestor.relationships.Length && i < relationships.Length; i++) relationships[i] = ancestor.relationships[i];
            // A descendant starts as a copy of its ancestor's properties.
            foreach (var f in typeof(CreatureTemplate).GetFields())
            {
                if (f.IsStatic || f.Name == nameof(this.type) || f.Name == nameof(this.name) || f.Name == nameof(this.ancestor) || f.Name == nameof(relationships)) continue;
                object v = f.GetValue(ancestor);
                f.SetValue(this, v is System.Array arr ? arr.Clone() : v);
            }
        }
    }

    public CreatureTemplate TopAncestor() => ancestor == null ? this : ancestor.TopAncestor();

    public Relationship CreatureRelationship(CreatureTemplate crit) => CreatureRelationship(crit.type);
    public Relationship CreatureRelationship(Creature crit) => CreatureRelationship(crit.Template.type);
    public Relationship CreatureRelationship(Type crit)
    {
        int i = crit.Index;
        return i > -1 && i < relationships.Length ? relationships[i] : new Relationship(Relationship.Type.Ignores, 0f);
    }
}

public static class StaticWorld
{
    public static CreatureTemplate[] creatureTemplates = new CreatureTemplate[0];
    /// <summary>The types that descend from LizardTemplate.</summary>
    static readonly string[] LizardTypes = { "PinkLizard", "GreenLizard", "BlueLizard", "Salamander", "BlackLizard", "RedLizard", "SpitLizard", "EelLizard", "TrainLizard", "ZoopLizard" };

    /// <summary>Builds a plain template for every registered type that has none yet.</summary>
    public static void InitStaticWorld()
    {
        var list = new List<CreatureTemplate>();
        for (int i = 0; i < CreatureTemplate.Type.values.Count; i++)
        {
            var t = new CreatureTemplate.Type(CreatureTemplate.Type.values.entries[i]);
            CreatureTemplate existing = creatureTemplates.FirstOrDefault(c => c != null && c.type == t);
            CreatureTemplate ancestor = LizardTypes.Contains(t.value) ? list[CreatureTemplate.Type.LizardTemplate.Index] : null;
            // Every type without a template gets the same fixed stats here, with Ignores toward
            // all others unless copied from LizardTemplate, unlike the game, which builds each
            // template with its own values and relationships.
            list.Add(existing ?? new CreatureTemplate(t, ancestor, t.value) { AI = true, grasps = 1, meatPoints = 3 });
        }
        creatureTemplates = list.ToArray();
        foreach (var ct in creatureTemplates)
        {
            if (ct.relationships.Length < creatureTemplates.Length)
            {
                var old = ct.relationships;
                ct.relationships = new CreatureTemplate.Relationship[creatureTemplates.Length];
                for (int i = 0; i < ct.relationships.Length; i++) ct.relationships[i] = i < old.Length ? old[i] : new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0f);
            }
        }
    }

    public static CreatureTemplate GetCreatureTemplate(CreatureTemplate.Type type)
    {
        int i = type == null ? -1 : type.Index;
        return i > -1 && i < creatureTemplates.Length ? creatureTemplates[i] : null;
    }

    /// <summary>Sets how a (and every template that descends from a) relates to b and to every template that descends from b.</summary>
    public static void EstablishRelationship(CreatureTemplate.Type a, CreatureTemplate.Type b, CreatureTemplate.Relationship relationship)
    {
        if (a == null || b == null) return;
        foreach (var t in creatureTemplates)
        {
            if (t == null || !DescendsFrom(t, a)) continue;
            for (int i = 0; i < creatureTemplates.Length && i < t.relationships.Length; i++)
                if (creatureTemplates[i] != null && DescendsFrom(creatureTemplates[i], b)) t.relationships[i] = relationship;
        }
    }

    static bool DescendsFrom(CreatureTemplate t, CreatureTemplate.Type type)
    {
        for (var anc = t; anc != null; anc = anc.ancestor) if (anc.type == type) return true;
        return false;
    }
}

public static class MultiplayerUnlocks
{
    public class SandboxUnlockID : ExtEnum<SandboxUnlockID>
    {
        public SandboxUnlockID(string value, bool register = false) : base(value, register) { }
        public static readonly SandboxUnlockID Slugcat = new SandboxUnlockID("Slugcat", true);
        public static readonly SandboxUnlockID GreenLizard = new SandboxUnlockID("GreenLizard", true);
        public static readonly SandboxUnlockID Vulture = new SandboxUnlockID("Vulture", true);
        public static readonly SandboxUnlockID MirosBird = new SandboxUnlockID("MirosBird", true);
        public static readonly SandboxUnlockID Scavenger = new SandboxUnlockID("Scavenger", true);
    }
    public static List<SandboxUnlockID> CreatureUnlockList = new List<SandboxUnlockID>
    {
        SandboxUnlockID.Slugcat, SandboxUnlockID.GreenLizard, SandboxUnlockID.Vulture, SandboxUnlockID.MirosBird, SandboxUnlockID.Scavenger
    };
}

public static class ModManager
{
    public class Mod
    {
        public string id, path;
    }
    public static List<Mod> ActiveMods = new List<Mod>();
    /// <summary>More Slugcats is on when it is among the active mods.</summary>
    public static bool MSC => ActiveMods.Any(m => m.id == "moreslugcats");
}

namespace MoreSlugcats
{
    public static class MoreSlugcatsEnums
    {
        public static class CreatureTemplateType
        {
            public static readonly CreatureTemplate.Type MirosVulture = new CreatureTemplate.Type("MirosVulture", true);
            public static readonly CreatureTemplate.Type SpitLizard = new CreatureTemplate.Type("SpitLizard", true);
            public static readonly CreatureTemplate.Type EelLizard = new CreatureTemplate.Type("EelLizard", true);
            public static readonly CreatureTemplate.Type MotherSpider = new CreatureTemplate.Type("MotherSpider", true);
            public static readonly CreatureTemplate.Type TrainLizard = new CreatureTemplate.Type("TrainLizard", true);
            public static readonly CreatureTemplate.Type ZoopLizard = new CreatureTemplate.Type("ZoopLizard", true);
            public static readonly CreatureTemplate.Type JungleLeech = new CreatureTemplate.Type("JungleLeech", true);
            public static readonly CreatureTemplate.Type FireBug = new CreatureTemplate.Type("FireBug", true);
            public static readonly CreatureTemplate.Type StowawayBug = new CreatureTemplate.Type("StowawayBug", true);
            public static readonly CreatureTemplate.Type Yeek = new CreatureTemplate.Type("Yeek", true);
            public static readonly CreatureTemplate.Type Inspector = new CreatureTemplate.Type("Inspector", true);
            public static readonly CreatureTemplate.Type BigJelly = new CreatureTemplate.Type("BigJelly", true);
            public static readonly CreatureTemplate.Type AquaCenti = new CreatureTemplate.Type("AquaCenti", true);
            public static readonly CreatureTemplate.Type SlugNPC = new CreatureTemplate.Type("SlugNPC", true);
        }
        public static class AbstractObjectType
        {
            public static readonly AbstractPhysicalObject.AbstractObjectType LillyPuck = new AbstractPhysicalObject.AbstractObjectType("LillyPuck", true);
            public static readonly AbstractPhysicalObject.AbstractObjectType GooieDuck = new AbstractPhysicalObject.AbstractObjectType("GooieDuck", true);
            public static readonly AbstractPhysicalObject.AbstractObjectType Seed = new AbstractPhysicalObject.AbstractObjectType("Seed", true);
            public static readonly AbstractPhysicalObject.AbstractObjectType FireEgg = new AbstractPhysicalObject.AbstractObjectType("FireEgg", true);
            public static readonly AbstractPhysicalObject.AbstractObjectType SingularityBomb = new AbstractPhysicalObject.AbstractObjectType("SingularityBomb", true);
            public static readonly AbstractPhysicalObject.AbstractObjectType DandelionPeach = new AbstractPhysicalObject.AbstractObjectType("DandelionPeach", true);
            public static readonly AbstractPhysicalObject.AbstractObjectType GlowWeed = new AbstractPhysicalObject.AbstractObjectType("GlowWeed", true);
        }
        public static class SlugcatStatsName
        {
            public static readonly SlugcatStats.Name Saint = new SlugcatStats.Name("Saint", true);
            public static readonly SlugcatStats.Name Spear = new SlugcatStats.Name("Spear", true);
        }
        public static class RoomRainDangerType
        {
            public static readonly RoomRain.DangerType Blizzard = new RoomRain.DangerType("Blizzard", true);
        }
    }
}
