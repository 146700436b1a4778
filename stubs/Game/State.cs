// Stand-in for the game's creature states (CreatureState with its save strings, HealthState,
// NoHealthState), social memory, creature communities' like of players, and the social-event
// recognizer and noises that the room reports to creatures that listen.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

public class CreatureState
{
    public AbstractCreature creature;
    public bool alive = true;
    public int meatLeft;
    public SocialMemory socialMemory;
    public Dictionary<string, string> unrecognizedSaveStrings = new Dictionary<string, string>();

    public CreatureState(AbstractCreature creature)
    {
        this.creature = creature;
        meatLeft = creature?.creatureTemplate.meatPoints ?? 0;
        if (creature != null && creature.creatureTemplate.socialMemory) socialMemory = new SocialMemory();
    }
    public bool dead => !alive;
    public virtual void Die() { alive = false; }
    public virtual void CycleTick() { }

    public override string ToString() => BaseSaveString();
    public string BaseSaveString()
    {
        string s = alive ? "" : "Dead";
        if (meatLeft != (creature?.creatureTemplate.meatPoints ?? 0)) s += "<cB>Meat<cC>" + meatLeft;
        return s;
    }

    /// <summary>Reads "Key&lt;cC&gt;value" entries; every key is kept in unrecognizedSaveStrings for subclasses to claim.</summary>
    public virtual void LoadFromString(string[] saveData)
    {
        foreach (string entry in saveData)
        {
            string[] kv = Regex.Split(entry, "<cC>");
            if (kv[0] == "Dead") alive = false;
            else if (kv[0] == "Meat" && kv.Length > 1) int.TryParse(kv[1], out meatLeft);
            else if (kv.Length > 1 && kv[0] != "") unrecognizedSaveStrings[kv[0]] = kv[1];
        }
    }
}

public class HealthState : CreatureState
{
    public float health = 1f;
    public HealthState(AbstractCreature creature) : base(creature) { }
    public float ClampedHealth => Mathf.Clamp01(health);
    public string HealthBaseSaveString() => BaseSaveString() + "<cB>Health<cC>" + health.ToString(CultureInfo.InvariantCulture);
    public override string ToString() => HealthBaseSaveString();
    public override void LoadFromString(string[] saveData)
    {
        base.LoadFromString(saveData);
        if (unrecognizedSaveStrings.TryGetValue("Health", out string h) && float.TryParse(h, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) health = v;
        unrecognizedSaveStrings.Remove("Health");
    }
}

public class NoHealthState : CreatureState
{
    public NoHealthState(AbstractCreature creature) : base(creature) { }
}

public class SocialMemory
{
    public class Relationship
    {
        public EntityID subjectID;
        public float like, tempLike, fear, tempFear, know;
        public Relationship(EntityID subjectID) { this.subjectID = subjectID; }
        public void InfluenceLike(float change) { like = Mathf.Clamp(like + change, -1f, 1f); }
        public void InfluenceTempLike(float change) { tempLike = Mathf.Clamp(tempLike + change, -1f, 1f); }
        public void InfluenceFear(float change) { fear = Mathf.Clamp(fear + change, -1f, 1f); }
        public void InfluenceTempFear(float change) { tempFear = Mathf.Clamp(tempFear + change, -1f, 1f); }
        public void InfluenceKnow(float change) { know = Mathf.Clamp(know + change, 0f, 1f); }
    }

    public List<Relationship> relationShips = new List<Relationship>();

    public Relationship GetRelationship(EntityID subjectID) => relationShips.Find(r => r.subjectID == subjectID);
    public Relationship GetOrInitiateRelationship(EntityID subjectID)
    {
        var r = GetRelationship(subjectID);
        if (r == null) { r = new Relationship(subjectID); relationShips.Add(r); }
        return r;
    }
    public float GetLike(EntityID subjectID) => GetRelationship(subjectID)?.like ?? 0f;
    public float GetTempLike(EntityID subjectID) => GetRelationship(subjectID)?.tempLike ?? 0f;
}

public class CreatureCommunities
{
    public class CommunityID : ExtEnum<CommunityID>
    {
        public CommunityID(string value, bool register = false) : base(value, register) { }
        public static readonly CommunityID None = new CommunityID("None", true);
    }
    /// <summary>Like of each player, per community, per region (all regions share one value here).</summary>
    public Dictionary<string, float[]> playerOpinions = new Dictionary<string, float[]>();
    public float LikeOfPlayer(CommunityID commID, int region, int playerNumber)
        => commID != null && playerOpinions.TryGetValue(commID.value, out float[] likes) && playerNumber >= 0 && playerNumber < likes.Length ? likes[playerNumber] : 0f;
    public void InfluenceLikeOfPlayer(CommunityID commID, int region, int playerNumber, float influence, float interRegionBleed, float interCommunityBleed)
    {
        if (commID == null) return;
        if (!playerOpinions.TryGetValue(commID.value, out float[] likes)) playerOpinions[commID.value] = likes = new float[4];
        likes[playerNumber] = Mathf.Clamp(likes[playerNumber] + influence, -1f, 1f);
    }
}

public interface IReactToSocialEvents
{
    void SocialEvent(SocialEventRecognizer.EventID ID, Creature subjectCrit, Creature objectCrit, PhysicalObject involvedItem);
}

/// <summary>Tells every creature in the room whose AI listens about an event between two creatures: the violence
/// that Creature.Violence reports, and the item events it recognizes itself (offering, hand-over, theft).</summary>
public class SocialEventRecognizer
{
    public class EventID : ExtEnum<EventID>
    {
        public EventID(string value, bool register = false) : base(value, register) { }
        public static readonly EventID NonLethalAttackAttempt = new EventID("NonLethalAttackAttempt", true);
        public static readonly EventID NonLethalAttack = new EventID("NonLethalAttack", true);
        public static readonly EventID LethalAttackAttempt = new EventID("LethalAttackAttempt", true);
        public static readonly EventID LethalAttack = new EventID("LethalAttack", true);
        public static readonly EventID ItemOffering = new EventID("ItemOffering", true);
        public static readonly EventID ItemTransaction = new EventID("ItemTransaction", true);
        public static readonly EventID Theft = new EventID("Theft", true);
    }
    /// <summary>How near, in pixels, an offering or a hand-over takes place, and for how many ticks a let-go item is just let go.</summary>
    const float Near = 100f;
    const int Moments = 100;
    public Room room;
    /// <summary>Who let go of which item, and how many ticks ago.</summary>
    readonly List<(Creature releaser, PhysicalObject item, int age)> letGo = new List<(Creature, PhysicalObject, int)>();
    /// <summary>The offerings going on: player, item, creature offered to.</summary>
    List<(Creature, PhysicalObject, Creature)> offerings = new List<(Creature, PhysicalObject, Creature)>();
    public SocialEventRecognizer(Room room) { this.room = room; }

    public void SocialEvent(EventID ID, Creature subjectCrit, Creature objectCrit, PhysicalObject involvedItem)
    {
        foreach (var ac in room.abstractRoom.creatures.ToArray())
        {
            if (ac.realizedCreature == null || ac.realizedCreature.dead) continue;
            if (ac.abstractAI?.RealAI is IReactToSocialEvents listener) listener.SocialEvent(ID, subjectCrit, objectCrit, involvedItem);
        }
    }

    /// <summary>A creature hurt another (reported by Creature.Violence): lethal when the victim died of it.</summary>
    public void CreatureViolence(Creature attacker, Creature victim, bool lethal)
        => SocialEvent(lethal ? EventID.LethalAttack : EventID.NonLethalAttack, attacker, victim, null);

    /// <summary>Each tick: a player holding an object near a conscious creature that sees it offers it to that creature,
    /// told once while the offering lasts.</summary>
    public void Update()
    {
        for (int i = letGo.Count - 1; i >= 0; i--)
        {
            if (letGo[i].age >= Moments) letGo.RemoveAt(i);
            else letGo[i] = (letGo[i].releaser, letGo[i].item, letGo[i].age + 1);
        }
        var now = new List<(Creature, PhysicalObject, Creature)>();
        var creatures = room.abstractRoom.creatures.ConvertAll(ac => ac.realizedCreature);
        foreach (var player in creatures)
        {
            if (!(player is Player) || !player.Consious) continue;
            foreach (var g in player.grasps)
            {
                if (g == null) continue;
                foreach (var c in creatures)
                {
                    if (c == null || c == player || c == g.grabbed || !c.Consious || c.room != room || !RWCustom.Custom.DistLess(c.mainBodyChunk.pos, g.grabbedChunk.pos, Near) || !room.VisualContact(c.VisionPoint, g.grabbedChunk.pos)) continue;
                    now.Add((player, g.grabbed, c));
                    if (!offerings.Contains((player, g.grabbed, c))) SocialEvent(EventID.ItemOffering, player, c, g.grabbed);
                }
            }
        }
        offerings = now;
    }

    /// <summary>A creature let go of an object (reported by Creature.Grasp.Release).</summary>
    public void LetGo(Creature releaser, PhysicalObject item) => letGo.Add((releaser, item, 0));

    /// <summary>A creature took hold of an object (reported by Creature.Grab): taken out of another's grasp it is a theft;
    /// let go of moments before by another creature near the taker, it was handed over.</summary>
    public void TookHold(Creature taker, PhysicalObject item, Creature robbed)
    {
        if (robbed != null)
        {
            SocialEvent(EventID.Theft, taker, robbed, item);
            return;
        }
        var from = letGo.FindLast(l => l.item == item && l.releaser != taker).releaser;
        if (from != null && from.room == room && RWCustom.Custom.DistLess(from.mainBodyChunk.pos, taker.mainBodyChunk.pos, Near))
            SocialEvent(EventID.ItemTransaction, from, taker, item);
    }
}

public class Noise
{
    public class InGameNoise
    {
        public Vector2 pos;
        public float strength, interesting;
        public PhysicalObject sourceObject;
        public InGameNoise(Vector2 pos, float strength, PhysicalObject sourceObject, float interesting)
        {
            this.pos = pos; this.strength = strength; this.sourceObject = sourceObject; this.interesting = interesting;
        }
    }
}

namespace HUD
{
    /// <summary>The game's heads-up display; the plug-in only imports its namespace.</summary>
    public class HUD { }
}
