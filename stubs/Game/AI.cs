// Stand-in for the game's creature AI framework: ArtificialIntelligence and its modules (Tracker,
// PreyTracker, ThreatTracker, ItemTracker, RelationshipTracker, AgressionTracker, UtilityComparer,
// NoiseTracker, RainTracker, DenFinder, StuckTracker, FriendTracker), the abstract creature AI and
// the interfaces an AI implements. Everything is chosen from what is really in the creature's room:
// sight within the template's visual radius over the room's tiles, relationship types and
// intensities, tile distances and what the creature has heard.
using System;
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

public interface IUseARelationshipTracker
{
    AIModule ModuleToTrackRelationship(CreatureTemplate.Relationship relationship);
    CreatureTemplate.Relationship UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation);
    RelationshipTracker.TrackedCreatureState CreateTrackedCreatureState(RelationshipTracker.DynamicRelationship rel);
}

public interface IUseItemTracker
{
    bool TrackItem(AbstractPhysicalObject obj);
    void SeeThrownWeapon(PhysicalObject obj, Creature thrower);
}

public interface IAINoiseReaction
{
    void ReactToNoise(NoiseTracker.TheorizedSource source, Noise.InGameNoise noise);
}

public class ArtificialIntelligence
{
    public AbstractCreature creature;
    public List<AIModule> modules = new List<AIModule>();
    public PathFinder pathFinder;
    public Tracker tracker;
    public PreyTracker preyTracker;
    public ThreatTracker threatTracker;
    public ItemTracker itemTracker;
    public RelationshipTracker relationshipTracker;
    public AgressionTracker agressionTracker;
    public UtilityComparer utilityComparer;
    public NoiseTracker noiseTracker;
    public RainTracker rainTracker;
    public DenFinder denFinder;
    public StuckTracker stuckTracker;
    public FriendTracker friendTracker;
    /// <summary>True while no exit or den of the room can be reached.</summary>
    public bool stranded;

    public ArtificialIntelligence(AbstractCreature creature, World world) { this.creature = creature; }

    public Room room => creature.realizedCreature?.room ?? creature.Room?.realizedRoom;

    /// <summary>Adds a module and, by its kind, makes it the AI's pathfinder, tracker, prey tracker and so on.</summary>
    public void AddModule(AIModule module)
    {
        modules.Add(module);
        switch (module)
        {
            case PathFinder m: pathFinder = m; break;
            case Tracker m: tracker = m; break;
            case PreyTracker m: preyTracker = m; break;
            case ThreatTracker m: threatTracker = m; break;
            case ItemTracker m: itemTracker = m; break;
            case RelationshipTracker m: relationshipTracker = m; break;
            case AgressionTracker m: agressionTracker = m; break;
            case UtilityComparer m: utilityComparer = m; break;
            case NoiseTracker m: noiseTracker = m; break;
            case RainTracker m: rainTracker = m; break;
            case DenFinder m: denFinder = m; break;
            case StuckTracker m: stuckTracker = m; break;
            case FriendTracker m: friendTracker = m; break;
        }
    }

    /// <summary>Updates every module in the order they were added.</summary>
    public virtual void Update()
    {
        Room r = room;
        if (r != null && pathFinder != null)
        {
            stranded = true;
            foreach (ShortcutData s in r.shortcuts)
                if (pathFinder.CoordinateReachable(r.GetWorldCoordinate(s.StartTile))) { stranded = false; break; }
        }
        for (int i = 0; i < modules.Count; i++) modules[i].Update();
    }

    public void SetDestination(WorldCoordinate destination) => pathFinder?.SetDestination(destination);

    public CreatureTemplate.Relationship StaticRelationship(AbstractCreature otherCreature)
        => otherCreature == creature ? new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.DoesntTrack, 0f) : creature.creatureTemplate.CreatureRelationship(otherCreature.creatureTemplate);

    /// <summary>The relationship the relationship tracker last worked out, or the static one for an untracked creature.</summary>
    public CreatureTemplate.Relationship DynamicRelationship(AbstractCreature crit)
    {
        Tracker.CreatureRepresentation rep = tracker?.RepresentationForCreature(crit, false);
        return rep != null ? DynamicRelationship(rep) : StaticRelationship(crit);
    }

    public CreatureTemplate.Relationship DynamicRelationship(Tracker.CreatureRepresentation rep)
        => rep.dynamicRelationship?.currentRelationship ?? StaticRelationship(rep.representedCreature);

    public virtual Tracker.CreatureRepresentation CreateTrackerRepresentationForCreature(AbstractCreature otherCreature)
        => new Tracker.ElaborateCreatureRepresentation(tracker, otherCreature, 1f, 3);

    public virtual bool TrackerToDiscardDeadCreature(AbstractCreature crit) => true;

    /// <summary>How well the creature's eyes reach a point: 1 at the eyes, 0 at the visual radius times
    /// (1 + bonus), the radius scaled by water vision when both are under water and by through-surface
    /// vision when only one is.</summary>
    public virtual float VisualScore(Vector2 lookAtPoint, float bonus)
    {
        Creature self = creature.realizedCreature;
        if (self?.room == null) return 0f;
        Vector2 eye = self.VisionPoint;
        float radius = creature.creatureTemplate.visualRadius;
        bool eyeWet = self.room.PointSubmerged(eye), pointWet = self.room.PointSubmerged(lookAtPoint);
        if (eyeWet && pointWet) radius *= creature.creatureTemplate.waterVision;
        else if (eyeWet != pointWet) radius *= creature.creatureTemplate.throughSurfaceVision;
        return Mathf.InverseLerp(radius * (1f + bonus), 0f, Vector2.Distance(eye, lookAtPoint));
    }

    /// <summary>Seen when the point is within sight range and no solid tile stands between it and the eyes.</summary>
    public virtual bool VisualContact(Vector2 pos, float bonus = 0f)
    {
        Creature self = creature.realizedCreature;
        if (self?.room == null || self.Blinded) return false;
        return VisualScore(pos, bonus) > 0f && self.room.VisualContact(self.VisionPoint, pos);
    }

    public bool VisualContact(BodyChunk chunk)
        => chunk?.owner?.room != null && chunk.owner.room == creature.realizedCreature?.room && VisualContact(chunk.pos, chunk.owner is Creature c ? c.VisibilityBonus : 0f);

    public virtual PathCost TravelPreference(MovementConnection connection, PathCost cost) => cost;

    public virtual bool WantToStayInDenUntilEndOfCycle() => rainTracker != null && rainTracker.Utility() > 0.5f;

    /// <summary>The intensity of a hunting or attacking relationship toward the player, 0 for any other.</summary>
    public virtual float CurrentPlayerAggression(AbstractCreature player)
    {
        CreatureTemplate.Relationship rel = DynamicRelationship(player);
        return rel.GoForKill ? rel.intensity : 0f;
    }
}

public abstract class AIModule
{
    public ArtificialIntelligence AI;
    protected AIModule(ArtificialIntelligence AI) { this.AI = AI; }
    public virtual void Update() { }
    public virtual float Utility() => 0f;

    /// <summary>Tiles from the AI's creature to a coordinate; a coordinate in another room counts as far.</summary>
    internal float TileDist(WorldCoordinate pos, float far)
        => pos.room == AI.creature.pos.room && pos.TileDefined ? AI.creature.pos.Tile.FloatDist(pos.Tile) : far;

    /// <summary>The module that the AI's relationship to a creature hands it to (this, when the AI has no relationship tracker).</summary>
    internal AIModule ModuleFor(Tracker.CreatureRepresentation rep)
        => AI is IUseARelationshipTracker user ? user.ModuleToTrackRelationship(AI.DynamicRelationship(rep)) : this;
}

public class Tracker : AIModule
{
    public abstract class CreatureRepresentation
    {
        public AbstractCreature representedCreature;
        public RelationshipTracker.DynamicRelationship dynamicRelationship;
        public bool VisualContact, deleteMeNextFrame;
        public int TicksSinceSeen, age;
        public WorldCoordinate lastSeenCoord;

        protected CreatureRepresentation(Tracker parent, AbstractCreature representedCreature, float priority)
        {
            this.representedCreature = representedCreature;
            lastSeenCoord = representedCreature.pos;
        }

        /// <summary>Where the creature was last seen.</summary>
        public virtual WorldCoordinate BestGuessForPosition() => lastSeenCoord;

        public virtual void Update()
        {
            age++;
            TicksSinceSeen++;
            VisualContact = false;
        }

        internal void Seen()
        {
            Creature c = representedCreature.realizedCreature;
            lastSeenCoord = c?.room != null ? c.room.GetWorldCoordinate(c.mainBodyChunk.pos) : representedCreature.pos;
            TicksSinceSeen = 0;
            VisualContact = true;
        }

        public virtual void Destroy() => deleteMeNextFrame = true;
    }

    /// <summary>A light representation, forgotten as soon as it is out of sight when asked so.</summary>
    public class SimpleCreatureRepresentation : CreatureRepresentation
    {
        public bool forgetWhenNotVisible;
        public SimpleCreatureRepresentation(Tracker parent, AbstractCreature representedCreature, float priority, bool forgetWhenNotVisible)
            : base(parent, representedCreature, priority) { this.forgetWhenNotVisible = forgetWhenNotVisible; }
    }

    public class ElaborateCreatureRepresentation : CreatureRepresentation
    {
        /// <summary>
        /// The ghost count is ignored, so an unseen creature's guessed place stays where it was
        /// last seen, unlike the game's elaborate representation, which moves ghosts out from that
        /// spot to guess where it went.
        /// </summary>
        public ElaborateCreatureRepresentation(Tracker parent, AbstractCreature representedCreature, float priority, int numberOfGhosts)
            : base(parent, representedCreature, priority) { }
    }

    public List<CreatureRepresentation> creatures = new List<CreatureRepresentation>();
    public int maxTrackedCreatures, framesToRememberCreatures;

    /// <param name="framesToRememberCreatures">Ticks unseen before a creature is forgotten; -1 never forgets.</param>
    public Tracker(ArtificialIntelligence AI, int seeAroundCorners, int maxTrackedCreatures, int framesToRememberCreatures, float ghostSpeed, int ghostPlacementSpacing, int ghostLookAhead, int ghostsPerCreature) : base(AI)
    {
        // Only these two limits are kept; the ghost speed, spacing, look-ahead and per-creature
        // count, which the game's tracker uses for its ghosts, go unused here.
        this.maxTrackedCreatures = maxTrackedCreatures;
        this.framesToRememberCreatures = framesToRememberCreatures;
    }

    /// <summary>Ages every representation, forgets the gone, the long unseen and the discarded dead, then
    /// sees every creature of the room within sight.</summary>
    public override void Update()
    {
        foreach (CreatureRepresentation rep in creatures) rep.Update();
        Room r = AI.room;
        if (r != null)
        {
            foreach (AbstractCreature crit in r.abstractRoom.creatures.ToArray())
                if (crit != AI.creature && crit.realizedCreature?.room == r && AI.VisualContact(crit.realizedCreature.mainBodyChunk)) SeeCreature(crit);
        }
        for (int i = creatures.Count - 1; i >= 0; i--)
        {
            CreatureRepresentation rep = creatures[i];
            AbstractCreature crit = rep.representedCreature;
            if (rep.deleteMeNextFrame || crit.slatedForDeletion || framesToRememberCreatures > -1 && rep.TicksSinceSeen > framesToRememberCreatures
                || crit.state != null && crit.state.dead && AI.TrackerToDiscardDeadCreature(crit)
                || rep is SimpleCreatureRepresentation s && s.forgetWhenNotVisible && !rep.VisualContact)
                ForgetCreature(i);
        }
        while (creatures.Count > maxTrackedCreatures && maxTrackedCreatures > 0)
        {
            int oldest = 0;
            for (int i = 1; i < creatures.Count; i++)
                if (creatures[i].TicksSinceSeen > creatures[oldest].TicksSinceSeen) oldest = i;
            ForgetCreature(oldest);
        }
    }

    private void ForgetCreature(int index)
    {
        creatures[index].Destroy();
        creatures.RemoveAt(index);
    }

    /// <summary>Notes the creature as seen now, tracking it from here on unless the AI does not track its kind or
    /// discards it dead.</summary>
    public void SeeCreature(AbstractCreature crit)
    {
        if (crit == null || crit == AI.creature || AI.StaticRelationship(crit).type == CreatureTemplate.Relationship.Type.DoesntTrack
            || crit.state != null && crit.state.dead && AI.TrackerToDiscardDeadCreature(crit)) return;
        RepresentationForCreature(crit, true)?.Seen();
    }

    public CreatureRepresentation RepresentationForCreature(AbstractCreature crit, bool addIfMissing)
    {
        if (crit == null) return null;
        foreach (CreatureRepresentation rep in creatures)
            if (rep.representedCreature == crit && !rep.deleteMeNextFrame) return rep;
        if (!addIfMissing || crit == AI.creature) return null;
        CreatureRepresentation added = AI.CreateTrackerRepresentationForCreature(crit);
        creatures.Add(added);
        AI.relationshipTracker?.EstablishDynamicRelationship(added);
        return added;
    }

    public CreatureRepresentation RepresentationForObject(PhysicalObject obj, bool AddIfMissing)
        => obj is Creature c ? RepresentationForCreature(c.abstractCreature, AddIfMissing) : null;
}

public class ItemTracker : AIModule
{
    public class ItemRepresentation
    {
        public AbstractPhysicalObject representedItem;
        public bool deleteMeNextFrame;
        public int TicksSinceSeen, age;
        public WorldCoordinate lastSeenCoord;

        public ItemRepresentation(ItemTracker parent, AbstractPhysicalObject representedItem, float priority)
        {
            this.representedItem = representedItem;
            lastSeenCoord = representedItem.pos;
        }

        /// <summary>Where the item was last seen.</summary>
        public WorldCoordinate BestGuessForPosition() => lastSeenCoord;

        public void Update()
        {
            age++;
            TicksSinceSeen++;
        }

        internal void Seen()
        {
            PhysicalObject o = representedItem.realizedObject;
            lastSeenCoord = o?.room != null && o.bodyChunks.Length > 0 ? o.room.GetWorldCoordinate(o.firstChunk.pos) : representedItem.pos;
            TicksSinceSeen = 0;
        }

        /// <summary>Forgotten at the tracker's next update.</summary>
        public void Destroy() => deleteMeNextFrame = true;
    }

    public List<ItemRepresentation> items = new List<ItemRepresentation>();
    public int maxTrackedItems, framesToRememberItems, forgetDistance;
    public bool stopTrackingCarried;

    /// <param name="forgetDistance">Tiles beyond which an item is forgotten.</param>
    public ItemTracker(ArtificialIntelligence AI, int seeAroundCorners, int maxTrackedItems, int framesToRememberItems, int forgetDistance, bool stopTrackingCarried) : base(AI)
    {
        this.maxTrackedItems = maxTrackedItems;
        this.framesToRememberItems = framesToRememberItems;
        this.forgetDistance = forgetDistance;
        this.stopTrackingCarried = stopTrackingCarried;
    }

    public int ItemCount => items.Count;
    public ItemRepresentation GetRep(int index) => items[index];

    /// <summary>Ages every item, sees the items of the room that the AI wants to track and can see, then forgets the
    /// destroyed, the long unseen, the far, the carried (when asked) and the least recently seen beyond the maximum.</summary>
    public override void Update()
    {
        foreach (ItemRepresentation rep in items) rep.Update();
        Room r = AI.room;
        var user = AI as IUseItemTracker;
        if (r != null && user != null)
        {
            foreach (List<PhysicalObject> layer in r.physicalObjects)
            {
                foreach (PhysicalObject obj in layer.ToArray())
                {
                    if (obj is Creature || obj.bodyChunks.Length == 0 || !user.TrackItem(obj.abstractPhysicalObject) || !AI.VisualContact(obj.firstChunk)) continue;
                    SeeItem(obj.abstractPhysicalObject);
                    if (obj is Weapon weapon && weapon.mode == Weapon.Mode.Thrown && weapon.thrownBy != null && weapon.thrownBy != AI.creature.realizedCreature) user.SeeThrownWeapon(weapon, weapon.thrownBy);
                }
            }
        }
        for (int i = items.Count - 1; i >= 0; i--)
        {
            ItemRepresentation rep = items[i];
            AbstractPhysicalObject item = rep.representedItem;
            if (rep.deleteMeNextFrame || item.slatedForDeletion || framesToRememberItems > -1 && rep.TicksSinceSeen > framesToRememberItems
                || TileDist(rep.BestGuessForPosition(), float.MaxValue) > forgetDistance
                || stopTrackingCarried && item.realizedObject != null && item.realizedObject.grabbedBy.Count > 0)
                Forget(i);
        }
        while (items.Count > maxTrackedItems && maxTrackedItems > 0)
        {
            int oldest = 0;
            for (int i = 1; i < items.Count; i++)
                if (items[i].TicksSinceSeen > items[oldest].TicksSinceSeen) oldest = i;
            Forget(oldest);
        }
    }

    private void Forget(int index)
    {
        items[index].Destroy();
        items.RemoveAt(index);
    }

    public void SeeItem(AbstractPhysicalObject item)
    {
        if (item == null) return;
        ItemRepresentation rep = items.Find(i => i.representedItem == item && !i.deleteMeNextFrame);
        if (rep == null) items.Add(rep = new ItemRepresentation(this, item, 1f));
        rep.Seen();
    }

    public ItemRepresentation RepresentationForObject(PhysicalObject obj, bool AddIfMissing)
    {
        if (obj == null) return null;
        ItemRepresentation rep = items.Find(i => i.representedItem == obj.abstractPhysicalObject && !i.deleteMeNextFrame);
        if (rep == null && AddIfMissing)
        {
            SeeItem(obj.abstractPhysicalObject);
            rep = items[items.Count - 1];
        }
        return rep;
    }
}

public class PreyTracker : AIModule
{
    public class TrackedPrey
    {
        public PreyTracker owner;
        public Tracker.CreatureRepresentation critRep;
        public WorldCoordinate lastBestGuessPos;
        /// <summary>Ticks spent near where the prey should be without seeing it.</summary>
        public int atPositionButCantSeeCounter;
        public int unreachableCounter;

        public TrackedPrey(PreyTracker owner, Tracker.CreatureRepresentation critRep)
        {
            this.owner = owner; this.critRep = critRep;
            lastBestGuessPos = critRep.BestGuessForPosition();
        }

        public void Update() => On.PreyTracker.TrackedPrey.InvokeUpdate(this, p => p.OrigUpdate());

        private void OrigUpdate()
        {
            WorldCoordinate guess = critRep.BestGuessForPosition();
            if (critRep.VisualContact) atPositionButCantSeeCounter = 0;
            else if (owner.TileDist(guess, float.MaxValue) < 5f) atPositionButCantSeeCounter++;
            else if (atPositionButCantSeeCounter > 0) atPositionButCantSeeCounter--;
            lastBestGuessPos = guess;
            PathFinder pf = owner.AI.pathFinder;
            unreachableCounter = pf == null || pf.CoordinateReachableAndGetbackable(guess) ? 0 : unreachableCounter + 1;
        }

        /// <summary>The relationship intensity, or 0 once the prey is given up as unreachable or lost.</summary>
        public float Intensity
            => unreachableCounter > owner.giveUpOnUnreachablePrey || atPositionButCantSeeCounter > 100 ? 0f : owner.AI.DynamicRelationship(critRep).intensity;

        public float Distance => owner.TileDist(critRep.BestGuessForPosition(), owner.sureToLosePreyDistance);
        public float Attractiveness => Intensity * Mathf.InverseLerp(owner.sureToLosePreyDistance, 0f, Distance);
    }

    public List<TrackedPrey> prey = new List<TrackedPrey>();
    public int maxRememberedCreatures;
    public float persistanceBias, sureToGetPreyDistance, sureToLosePreyDistance, frustrationSpeed, frustration;
    public int giveUpOnUnreachablePrey = 400;
    private TrackedPrey currentPrey;
    private float closestDist = float.MaxValue;

    public PreyTracker(ArtificialIntelligence AI, int maxRememberedCreatures, float persistanceBias, float sureToGetPreyDistance, float sureToLosePreyDistance, float frustrationSpeed) : base(AI)
    {
        this.maxRememberedCreatures = maxRememberedCreatures;
        this.persistanceBias = persistanceBias;
        this.sureToGetPreyDistance = sureToGetPreyDistance;
        this.sureToLosePreyDistance = sureToLosePreyDistance;
        this.frustrationSpeed = frustrationSpeed;
    }

    public Tracker.CreatureRepresentation MostAttractivePrey => currentPrey?.critRep;
    public int TotalTrackedPrey => prey.Count;
    public Tracker.CreatureRepresentation GetTrackedPrey(int index) => prey[index].critRep;

    public void AddPrey(Tracker.CreatureRepresentation rep)
    {
        if (rep == null || rep.deleteMeNextFrame || prey.Exists(p => p.critRep == rep)) return;
        prey.Add(new TrackedPrey(this, rep));
        if (prey.Count > maxRememberedCreatures)
        {
            TrackedPrey least = null;
            foreach (TrackedPrey p in prey)
                if (p != currentPrey && (least == null || p.Attractiveness < least.Attractiveness)) least = p;
            prey.Remove(least);
        }
    }

    public void ForgetPrey(AbstractCreature crit)
    {
        prey.RemoveAll(p => p.critRep.representedCreature == crit);
        if (currentPrey != null && !prey.Contains(currentPrey)) currentPrey = null;
    }

    /// <summary>Drops prey no longer tracked as prey, updates each, and follows the most attractive one; frustration
    /// grows by frustrationSpeed over 400 ticks in which it gets no closer.</summary>
    public override void Update()
    {
        prey.RemoveAll(p => p.critRep.deleteMeNextFrame || ModuleFor(p.critRep) != this);
        TrackedPrey best = null;
        float bestScore = 0f;
        foreach (TrackedPrey p in prey.ToArray())
        {
            p.Update();
            float score = p.Attractiveness * (p == currentPrey ? persistanceBias : 1f);
            if (score > bestScore) { bestScore = score; best = p; }
        }
        if (best != currentPrey)
        {
            currentPrey = best;
            frustration = 0f;
            closestDist = float.MaxValue;
        }
        if (currentPrey != null)
        {
            float dist = currentPrey.Distance;
            frustration = Mathf.Clamp01(frustration + (dist < closestDist ? -10f : 1f) * frustrationSpeed / 400f);
            closestDist = Mathf.Min(closestDist, dist);
        }
    }

    public override float Utility()
    {
        if (currentPrey == null) return 0f;
        return Mathf.Clamp01(currentPrey.Intensity * Mathf.InverseLerp(sureToLosePreyDistance, sureToGetPreyDistance, currentPrey.Distance) * (1f - frustration));
    }
}

public class ThreatTracker : AIModule
{
    public class ThreatCreature
    {
        public Tracker.CreatureRepresentation creature;
        public ThreatCreature(Tracker.CreatureRepresentation creature) { this.creature = creature; }
    }

    public List<ThreatCreature> threatCreatures = new List<ThreatCreature>();
    public int maxRememberedCreatures;
    public Tracker.CreatureRepresentation mostThreateningCreature;
    /// <summary>Tiles over which a creature's threat fades from its intensity to nothing.</summary>
    public float threatRange = 20f;
    private WorldCoordinate fleeTo;

    public ThreatTracker(ArtificialIntelligence AI, int maxRememberedCreatures) : base(AI) { this.maxRememberedCreatures = maxRememberedCreatures; }

    public void AddThreatCreature(Tracker.CreatureRepresentation rep)
    {
        if (rep == null || rep.deleteMeNextFrame || GetThreatCreature(rep.representedCreature) != null) return;
        threatCreatures.Add(new ThreatCreature(rep));
        if (threatCreatures.Count > maxRememberedCreatures)
        {
            ThreatCreature least = threatCreatures[0];
            foreach (ThreatCreature t in threatCreatures)
                if (Threat(t, AI.creature.pos, false) < Threat(least, AI.creature.pos, false)) least = t;
            threatCreatures.Remove(least);
        }
    }

    public void RemoveThreatCreature(AbstractCreature crit) => threatCreatures.RemoveAll(t => t.creature.representedCreature == crit);

    public ThreatCreature GetThreatCreature(AbstractCreature crit) => threatCreatures.Find(t => t.creature.representedCreature == crit);

    public override void Update()
    {
        threatCreatures.RemoveAll(t => t.creature.deleteMeNextFrame || ModuleFor(t.creature) != this);
        mostThreateningCreature = null;
        float most = 0f;
        foreach (ThreatCreature t in threatCreatures)
        {
            float threat = Threat(t, AI.creature.pos, false);
            if (threat > most) { most = threat; mostThreateningCreature = t.creature; }
        }
    }

    public override float Utility() => Mathf.Clamp01(ThreatOfTile(AI.creature.pos, false));

    /// <summary>The intensity at the threat's guessed tile, falling to 0 at threatRange tiles and in other rooms; halved
    /// where the threat's own kind could not go, when asked to account for that.</summary>
    public float Threat(ThreatCreature t, WorldCoordinate tile, bool accountThreatCreatureAccessibility)
    {
        WorldCoordinate pos = t.creature.BestGuessForPosition();
        if (pos.room != tile.room || !tile.TileDefined) return 0f;
        float threat = AI.DynamicRelationship(t.creature).intensity * Mathf.InverseLerp(threatRange, 0f, tile.Tile.FloatDist(pos.Tile));
        Room r = AI.room;
        if (accountThreatCreatureAccessibility && r != null && !r.aimap.TileAccessibleToCreature(tile.Tile, t.creature.representedCreature.creatureTemplate)) threat /= 2f;
        return threat;
    }

    public float ThreatOfTile(WorldCoordinate coord, bool accountThreatCreatureAccessibility)
    {
        float threat = 0f;
        foreach (ThreatCreature t in threatCreatures) threat += Threat(t, coord, accountThreatCreatureAccessibility);
        return threat;
    }

    /// <summary>Heads home when the den is less threatened than here; otherwise tries reevaluations random tiles of the
    /// room each call and keeps the best reachable flee spot found so far.</summary>
    public WorldCoordinate FleeTo(WorldCoordinate from, int reevaluations, int distancePreference, bool runAndKeepDistance, bool wantToHeadHome)
    {
        if (wantToHeadHome && AI.denFinder?.GetDenPosition() is WorldCoordinate den && ThreatOfTile(den, true) < ThreatOfTile(from, true)) return den;
        Room r = AI.room;
        if (r == null || mostThreateningCreature == null) return from;
        if (fleeTo.room != from.room || !fleeTo.TileDefined) fleeTo = from;
        for (int i = 0; i < reevaluations; i++)
        {
            var test = new WorldCoordinate(from.room, UnityEngine.Random.Range(0, r.TileWidth), UnityEngine.Random.Range(0, r.TileHeight), -1);
            if (FleeScore(test, from, distancePreference, runAndKeepDistance) < FleeScore(fleeTo, from, distancePreference, runAndKeepDistance)) fleeTo = test;
        }
        return fleeTo;
    }

    /// <summary>Lower is better: threat first, then either distancePreference tiles from the worst threat or the nearest
    /// safe tile.</summary>
    private float FleeScore(WorldCoordinate test, WorldCoordinate from, int distancePreference, bool runAndKeepDistance)
    {
        if (AI.pathFinder != null && !AI.pathFinder.CoordinateReachableAndGetbackable(test)) return float.MaxValue;
        float score = ThreatOfTile(test, true) * 1000f;
        if (runAndKeepDistance && mostThreateningCreature != null)
            return score + Mathf.Abs(distancePreference - test.Tile.FloatDist(mostThreateningCreature.BestGuessForPosition().Tile));
        return score + from.Tile.FloatDist(test.Tile);
    }
}

public class RelationshipTracker : AIModule
{
    public class TrackedCreatureState
    {
        public bool alive = true;
    }

    public class DynamicRelationship
    {
        public Tracker.CreatureRepresentation trackerRep;
        public TrackedCreatureState state;
        public CreatureTemplate.Relationship currentRelationship;
        public AIModule trackedByModule;

        public DynamicRelationship(RelationshipTracker rt, Tracker.CreatureRepresentation trackerRep)
        {
            this.trackerRep = trackerRep;
            currentRelationship = rt.AI.StaticRelationship(trackerRep.representedCreature);
            state = (rt.AI as IUseARelationshipTracker)?.CreateTrackedCreatureState(this) ?? new TrackedCreatureState();
        }
    }

    public List<DynamicRelationship> relationships = new List<DynamicRelationship>();
    public Tracker visualCreatureTracker;

    public RelationshipTracker(ArtificialIntelligence AI, Tracker visualCreatureTracker) : base(AI) { this.visualCreatureTracker = visualCreatureTracker; }

    public void EstablishDynamicRelationship(Tracker.CreatureRepresentation rep)
    {
        if (rep.dynamicRelationship != null) return;
        rep.dynamicRelationship = new DynamicRelationship(this, rep);
        relationships.Add(rep.dynamicRelationship);
    }

    /// <summary>Works out each tracked creature's relationship through the AI and hands the creature to the module
    /// that relationship calls for.</summary>
    public override void Update()
    {
        foreach (Tracker.CreatureRepresentation rep in visualCreatureTracker.creatures) EstablishDynamicRelationship(rep);
        var user = AI as IUseARelationshipTracker;
        for (int i = relationships.Count - 1; i >= 0; i--)
        {
            DynamicRelationship rel = relationships[i];
            if (rel.trackerRep.deleteMeNextFrame)
            {
                Untrack(rel.trackedByModule, rel.trackerRep.representedCreature);
                relationships.RemoveAt(i);
                continue;
            }
            rel.currentRelationship = user != null ? user.UpdateDynamicRelationship(rel) : AI.StaticRelationship(rel.trackerRep.representedCreature);
            AIModule module = user?.ModuleToTrackRelationship(rel.currentRelationship);
            if (module != rel.trackedByModule) Untrack(rel.trackedByModule, rel.trackerRep.representedCreature);
            rel.trackedByModule = module;
            switch (module)
            {
                case PreyTracker m: m.AddPrey(rel.trackerRep); break;
                case ThreatTracker m: m.AddThreatCreature(rel.trackerRep); break;
                case AgressionTracker m: m.IncomingCreature(rel.trackerRep); break;
            }
        }
    }

    private static void Untrack(AIModule module, AbstractCreature crit)
    {
        switch (module)
        {
            case PreyTracker m: m.ForgetPrey(crit); break;
            case ThreatTracker m: m.RemoveThreatCreature(crit); break;
            case AgressionTracker m: m.ForgetCreature(crit); break;
        }
    }
}

public class AgressionTracker : AIModule
{
    public class AngerRelationship
    {
        public Tracker.CreatureRepresentation crit;
        public float anger;
        public AngerRelationship(Tracker.CreatureRepresentation crit) { this.crit = crit; }
    }

    public List<AngerRelationship> creatures = new List<AngerRelationship>();
    public AngerRelationship highestAgressionTarget;
    /// <summary>Anger gained per tick in sight, scaled by intensity, and lost per tick.</summary>
    public float angerGrowth, angerDecline;

    public AgressionTracker(ArtificialIntelligence AI, float angerGrowth, float angerDecline) : base(AI)
    {
        this.angerGrowth = angerGrowth;
        this.angerDecline = angerDecline;
    }

    public void IncomingCreature(Tracker.CreatureRepresentation rep)
    {
        if (rep != null && !rep.deleteMeNextFrame && Find(rep) == null) creatures.Add(new AngerRelationship(rep));
    }

    public void ForgetCreature(AbstractCreature crit) => creatures.RemoveAll(a => a.crit.representedCreature == crit);

    public void SetAnger(Tracker.CreatureRepresentation crit, float anger, float mustBeKilled)
    {
        IncomingCreature(crit);
        AngerRelationship a = Find(crit);
        if (a == null) return;
        a.anger = Mathf.Max(0f, anger);
    }

    private AngerRelationship Find(Tracker.CreatureRepresentation rep) => creatures.Find(a => a.crit == rep);

    public Tracker.CreatureRepresentation AgressionTarget() => highestAgressionTarget?.crit;

    public override void Update()
    {
        creatures.RemoveAll(a => a.crit.deleteMeNextFrame || ModuleFor(a.crit) != this);
        highestAgressionTarget = null;
        foreach (AngerRelationship a in creatures)
        {
            a.anger = Mathf.Max(0f, a.anger - angerDecline + (a.crit.VisualContact ? angerGrowth * AI.DynamicRelationship(a.crit).intensity : 0f));
            if (a.anger > 0f && (highestAgressionTarget == null || a.anger > highestAgressionTarget.anger)) highestAgressionTarget = a;
        }
    }

    public override float Utility() => Mathf.Clamp01(highestAgressionTarget?.anger ?? 0f);
}

public class UtilityComparer : AIModule
{
    public class UtilityTracker
    {
        public AIModule module;
        public float weight, exponent, utility;
        /// <summary>
        /// The smoother is ignored, so Update takes the module's utility as it stands each tick,
        /// whereas the game passes each utility through the given smoother first.
        /// </summary>
        public UtilityTracker(AIModule module, object smoother, float weight, float exponent)
        {
            this.module = module; this.weight = weight; this.exponent = exponent;
        }
        /// <summary>The module's utility (0..1) raised to the exponent, times the weight.</summary>
        public void Update() => utility = Mathf.Pow(Mathf.Clamp01(module.Utility()), exponent) * weight;
    }

    public List<UtilityTracker> uTrackers = new List<UtilityTracker>();
    private UtilityTracker highest;

    public UtilityComparer(ArtificialIntelligence AI) : base(AI) { }

    public void AddComparedModule(AIModule module, object smoother, float weight, float exponent)
        => uTrackers.Add(new UtilityTracker(module, smoother, weight, exponent));

    public UtilityTracker GetUtilityTracker(AIModule module) => uTrackers.Find(u => u.module == module);

    public override void Update()
    {
        highest = null;
        foreach (UtilityTracker u in uTrackers)
        {
            u.Update();
            if (u.utility > 0f && (highest == null || u.utility > highest.utility)) highest = u;
        }
    }

    /// <summary>The module with the highest weighted utility at the last update, or null when none is above 0.</summary>
    public AIModule HighestUtilityModule() => highest?.module;
    public float HighestUtility() => highest?.utility ?? 0f;
}

public class NoiseTracker : AIModule
{
    /// <summary>Where the creature believes a sound it heard came from.</summary>
    public class TheorizedSource
    {
        public WorldCoordinate pos;
        public int age;
        public TheorizedSource(NoiseTracker noiseTracker, WorldCoordinate pos) { this.pos = pos; }
        public WorldCoordinate BestGuessForPosition() => pos;
    }

    public List<TheorizedSource> sources = new List<TheorizedSource>();
    public float hearingSkill = 1f, mysteriousNoises;
    public int mysteriousNoiseCounter;
    public TheorizedSource soundToExamine;
    /// <summary>Ticks a heard source is remembered.</summary>
    public int forgetSourceAfter = 400;

    public NoiseTracker(ArtificialIntelligence AI, Tracker tracker) : base(AI) { }

    public WorldCoordinate ExaminePos => soundToExamine?.BestGuessForPosition() ?? AI.creature.pos;

    /// <summary>Called by the room for every noise. Heard when it is nearer than its strength times the hearing skill;
    /// it joins a source within 5 tiles or starts a new one, and the AI reacts to it.</summary>
    public void HeardNoise(Noise.InGameNoise noise)
    {
        Creature self = AI.creature.realizedCreature;
        Room r = self?.room;
        if (r == null || noise.sourceObject == self || Vector2.Distance(self.mainBodyChunk.pos, noise.pos) > noise.strength * hearingSkill) return;
        WorldCoordinate at = r.GetWorldCoordinate(noise.pos);
        TheorizedSource source = sources.Find(s => s.pos.room == at.room && s.pos.Tile.FloatDist(at.Tile) < 5f);
        if (source == null) sources.Add(source = new TheorizedSource(this, at));
        source.pos = at;
        source.age = 0;
        (AI as IAINoiseReaction)?.ReactToNoise(source, noise);
    }

    /// <summary>Ages and forgets sources; the wish to examine fades, and ends once the creature stands at the sound or
    /// the counter runs out.</summary>
    public override void Update()
    {
        foreach (TheorizedSource s in sources) s.age++;
        sources.RemoveAll(s => s.age > forgetSourceAfter);
        mysteriousNoises = Mathf.Max(0f, mysteriousNoises - 0.025f);
        if (mysteriousNoiseCounter > 0) mysteriousNoiseCounter--;
        if (soundToExamine != null && (!sources.Contains(soundToExamine) || mysteriousNoiseCounter < 1 || TileDist(soundToExamine.pos, float.MaxValue) < 2f))
            soundToExamine = null;
    }

    public override float Utility() => soundToExamine == null ? 0f : Mathf.InverseLerp(0f, 40f, mysteriousNoises);
}

public class RainTracker : AIModule
{
    public RainTracker(ArtificialIntelligence AI) : base(AI) { }

    /// <summary>Rises from 0 to 1 over the last 2400 ticks before the rain comes.</summary>
    public override float Utility()
    {
        RainCycle rain = AI.creature.world?.rainCycle;
        return rain == null ? 0f : Mathf.InverseLerp(2400f, 0f, rain.TimeUntilRain);
    }
}

public class NodeFinder : AIModule
{
    public enum Status { Working, Finished, NoAccessible }
    public Status status = Status.Working;
    public NodeFinder(ArtificialIntelligence AI) : base(AI) { }
}

/// <summary>Finds the nearest reachable den entrance of the creature's room.</summary>
public class DenFinder : NodeFinder
{
    private WorldCoordinate? den;

    public DenFinder(ArtificialIntelligence AI, AbstractCreature creature) : base(AI) { }

    public WorldCoordinate? GetDenPosition()
    {
        if (status == Status.Working) Update();
        return den;
    }

    public override void Update()
    {
        den = null;
        Room r = AI.room;
        if (r == null) { status = Status.Working; return; }
        float best = float.MaxValue;
        for (int i = 0; i < r.shortcuts.Length; i++)
        {
            ShortcutData s = r.shortcuts[i];
            if (s.shortCutType != ShortcutData.Type.CreatureHole) continue;
            var entrance = new WorldCoordinate(r.abstractRoom.index, s.StartTile.x, s.StartTile.y, i);
            if (AI.pathFinder != null && !AI.pathFinder.CoordinateReachableAndGetbackable(entrance)) continue;
            float dist = TileDist(entrance, float.MaxValue);
            if (dist < best) { best = dist; den = entrance; }
        }
        status = den.HasValue ? Status.Finished : Status.NoAccessible;
    }
}

public class StuckTracker : AIModule
{
    public bool trackPastPositions;
    public int stuckCounter, minStuckCounter = 100, maxStuckCounter = 200;
    public List<WorldCoordinate> pastPositions = new List<WorldCoordinate>();

    public StuckTracker(ArtificialIntelligence AI, bool trackPastPositions, bool trackNotFollowingCurrentGoal) : base(AI)
    {
        this.trackPastPositions = trackPastPositions;
    }

    /// <summary>Counts ticks in which the creature wants to go somewhere more than 3 tiles off yet has not moved 3 tiles
    /// (over the last 40 ticks, or since the last tick); moving pays the count back.</summary>
    public override void Update()
    {
        WorldCoordinate pos = AI.creature.pos;
        pastPositions.Add(pos);
        if (pastPositions.Count > (trackPastPositions ? 40 : 2)) pastPositions.RemoveAt(0);
        WorldCoordinate dest = AI.pathFinder?.GetDestination ?? pos;
        bool wantsToMove = dest.room != pos.room || dest.TileDefined && pos.Tile.FloatDist(dest.Tile) > 3f;
        bool moved = pastPositions[0].room != pos.room || pastPositions[0].Tile.FloatDist(pos.Tile) > (trackPastPositions ? 3f : 0f);
        if (wantsToMove && !moved) stuckCounter++;
        else stuckCounter = Math.Max(0, stuckCounter - 5);
    }

    public override float Utility() => Mathf.InverseLerp(minStuckCounter, maxStuckCounter, stuckCounter);
}

public class FriendTracker : AIModule
{
    public Creature friend;
    public FriendTracker(ArtificialIntelligence AI) : base(AI) { }
}

/// <summary>A developer view of an AI's destination; nothing is drawn here.</summary>
public class DebugDestinationVisualizer
{
    public DebugDestinationVisualizer(AbstractCreatureAI abstractAI) { }
    public void Update() { }
}

public class AbstractCreatureAI
{
    public World world;
    public AbstractCreature parent;
    public ArtificialIntelligence RealAI;
    public WorldCoordinate destination;
    public AbstractCreature followCreature;
    /// <summary>A room the creature means to move to, if any.</summary>
    public WorldCoordinate? MigrationDestination;

    public AbstractCreatureAI(World world, AbstractCreature parent)
    {
        this.world = world;
        this.parent = parent;
        destination = parent.pos;
    }

    public bool WantToMigrate => MigrationDestination.HasValue && MigrationDestination.Value.room != parent.pos.room;

    public virtual void SetDestination(WorldCoordinate destination)
    {
        this.destination = destination;
        RealAI?.SetDestination(destination);
    }

    public virtual void Update(int time)
    {
        if (parent.realizedCreature == null) AbstractBehavior(time);
    }

    /// <summary>Abstract roaming: keeps heading for a followed creature, and clears a migration once it is done.</summary>
    public virtual void AbstractBehavior(int time)
    {
        if (MigrationDestination.HasValue && !WantToMigrate) MigrationDestination = null;
        if (followCreature != null && followCreature.pos.room != destination.room) SetDestination(followCreature.pos.WashTileData());
    }

    public void MoveWithCreature(AbstractCreature crit, bool goToCritDestination)
    {
        followCreature = crit;
        SetDestination(goToCritDestination && crit.abstractAI != null ? crit.abstractAI.destination : crit.pos);
    }

    public bool WantToStayInDenUntilEndOfCycle() => RealAI?.WantToStayInDenUntilEndOfCycle() ?? false;

    public void RealAIDestroyed() => RealAI = null;

    /// <summary>Migrates to the room where the creature fears the fewest creatures; the stand-in world does not link its
    /// rooms, so every other room of the world counts as a neighbour.</summary>
    public void MoveToMoreAttractiveNeighborRoom()
    {
        AbstractRoom here = parent.Room;
        if (here == null) return;
        AbstractRoom best = null;
        float bestScore = float.MaxValue;
        foreach (AbstractRoom r in world.abstractRooms)
        {
            if (r == null || r == here) continue;
            float score = 0f;
            foreach (AbstractCreature c in r.creatures)
            {
                CreatureTemplate.Relationship rel = parent.creatureTemplate.CreatureRelationship(c.creatureTemplate);
                if (rel.type == CreatureTemplate.Relationship.Type.Afraid || rel.type == CreatureTemplate.Relationship.Type.StayOutOfWay) score += rel.intensity;
            }
            if (score < bestScore) { bestScore = score; best = r; }
        }
        if (best == null) return;
        MigrationDestination = new WorldCoordinate(best.index, -1, -1, 0);
        SetDestination(MigrationDestination.Value);
    }
}
