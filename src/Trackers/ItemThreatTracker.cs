using System.Collections.Generic;
using UnityEngine;

namespace BubbleWeavers.Trackers
{
    /// <summary>
    /// The item counterpart of ThreatTracker: remembers threatening items and finds where to flee
    /// from them.
    /// </summary>
    public class ItemThreatTracker : AIModule
    {
        public class ThreatItem
        {
            public ItemTracker.ItemRepresentation itemRep;
            public float intensity;
        }

        public List<ThreatItem> threats = new List<ThreatItem>();
        public int maxRemembered;
        public ItemTracker.ItemRepresentation mostThreateningItem;
        public WorldCoordinate fleeTo = new WorldCoordinate(-1, -1, -1, -1);
        /// <summary>
        /// Tiles over which an item's threat fades from its intensity to nothing.
        /// </summary>
        public float threatRange = 20f;

        public ItemThreatTracker(ArtificialIntelligence AI, int maxRemembered) : base(AI)
        {
            this.maxRemembered = maxRemembered;
        }

        /// <summary>
        /// Called every tick for each threat item. The intensity is refreshed on each call and kept
        /// in between, since every item reads as Ignores while fleeing and is not added then.
        /// </summary>
        public virtual void AddThreatItem(ItemTracker.ItemRepresentation itemRep)
        {
            if (itemRep == null || Gone(itemRep)) return;
            ThreatItem threat = this.threats.Find(t => t.itemRep == itemRep);
            if (threat == null)
            {
                threat = new ThreatItem { itemRep = itemRep };
                this.threats.Add(threat);
            }
            threat.intensity = ((ITrackItemRelationships)this.AI).ObjectRelationship(itemRep.representedItem, null, itemRep).intensity;
            if (this.threats.Count > this.maxRemembered)
            {
                ThreatItem least = threat;
                foreach (ThreatItem t in this.threats)
                {
                    if (Threat(t, this.AI.creature.pos) < Threat(least, this.AI.creature.pos)) least = t;
                }
                this.threats.Remove(least);
            }
        }

        /// <summary>
        /// Drops destroyed items and those that another module now tracks (food, say), then picks
        /// the one that threatens the creature's own tile most.
        /// </summary>
        public override void Update()
        {
            ITrackItemRelationships relationships = (ITrackItemRelationships)this.AI;
            this.threats.RemoveAll(t => Gone(t.itemRep) || relationships.ModuleToTrackItemRelationship(relationships.ObjectRelationship(t.itemRep.representedItem, null, t.itemRep)) is AIModule module && module != this);
            this.mostThreateningItem = null;
            float most = 0f;
            foreach (ThreatItem t in this.threats)
            {
                float threat = Threat(t, this.AI.creature.pos);
                if (threat > most)
                {
                    most = threat;
                    this.mostThreateningItem = t.itemRep;
                }
            }
        }

        public override float Utility() => Mathf.Clamp01(ThreatOfTile(this.AI.creature.pos));

        /// <summary>
        /// The intensity at the item's tile, falling to 0 at threatRange tiles and in other rooms.
        /// </summary>
        public virtual float Threat(ThreatItem t, WorldCoordinate tile)
        {
            WorldCoordinate pos = t.itemRep.BestGuessForPosition();
            return pos.room != tile.room ? 0f : t.intensity * Mathf.InverseLerp(this.threatRange, 0f, tile.Tile.FloatDist(pos.Tile));
        }

        /// <summary>
        /// The summed threat of all items at a tile; 0 with no threats.
        /// </summary>
        public virtual float ThreatOfTile(WorldCoordinate tile)
        {
            float threat = 0f;
            foreach (ThreatItem t in this.threats)
            {
                threat += Threat(t, tile);
            }
            return threat;
        }

        /// <summary>
        /// Heads home when the den is less threatened than here. Otherwise tries reevaluations
        /// random tiles of the room each call and keeps the best flee spot found so far.
        /// </summary>
        public virtual WorldCoordinate FleeTo(WorldCoordinate from, int reevaluations, int distancePreference, bool runAndKeepDistance, bool wantToHeadHome)
        {
            if (wantToHeadHome && this.AI.denFinder?.GetDenPosition() is WorldCoordinate den && ThreatOfTile(den) < ThreatOfTile(from)) return den;
            Room room = this.AI.creature.Room.realizedRoom;
            if (room == null || this.mostThreateningItem == null) return from;
            if (this.fleeTo.room != from.room || !this.fleeTo.TileDefined) this.fleeTo = from;
            for (int i = 0; i < reevaluations; i++)
            {
                WorldCoordinate test = new WorldCoordinate(from.room, UnityEngine.Random.Range(0, room.TileWidth), UnityEngine.Random.Range(0, room.TileHeight), -1);
                if (FleeScore(test, from, distancePreference, runAndKeepDistance) < FleeScore(this.fleeTo, from, distancePreference, runAndKeepDistance)) this.fleeTo = test;
            }
            return this.fleeTo;
        }

        /// <summary>
        /// Lower is better. Threat dominates; then keeping distance aims for distancePreference
        /// tiles from the worst item, and otherwise the nearest safe tile wins.
        /// </summary>
        public virtual float FleeScore(WorldCoordinate test, WorldCoordinate from, int distancePreference, bool runAndKeepDistance)
        {
            if (!this.AI.pathFinder.CoordinateReachableAndGetbackable(test)) return float.MaxValue;
            float score = ThreatOfTile(test) * 1000f;
            if (runAndKeepDistance && this.mostThreateningItem != null)
            {
                return score + Mathf.Abs(distancePreference - test.Tile.FloatDist(this.mostThreateningItem.BestGuessForPosition().Tile));
            }
            return score + from.Tile.FloatDist(test.Tile);
        }

        private static bool Gone(ItemTracker.ItemRepresentation itemRep) => itemRep.deleteMeNextFrame || itemRep.representedItem == null || itemRep.representedItem.slatedForDeletion;
    }
}
