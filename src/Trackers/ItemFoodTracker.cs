using System.Collections.Generic;
using UnityEngine;

namespace BubbleWeavers.Trackers
{
    /// <summary>
    /// The item counterpart of PreyTracker: remembers food items and picks the most attractive one.
    /// </summary>
    public class ItemFoodTracker : AIModule
    {
        public class TrackedFood
        {
            public ItemTracker.ItemRepresentation itemRep;
            public int unreachableCounter;

            public TrackedFood(ItemTracker.ItemRepresentation itemRep)
            {
                this.itemRep = itemRep;
            }
        }

        public List<TrackedFood> food = new List<TrackedFood>();
        public int maxRemembered;
        public float persistanceBias, sureToGetDistance, sureToLoseDistance, frustrationSpeed;
        public float frustration;
        public int giveUpOnUnreachablePrey = 400;
        private TrackedFood currentFood;
        private float closestDist;

        public ItemTracker.ItemRepresentation MostAttractiveItem => this.currentFood?.itemRep;
        public int TotalTrackedFood => this.food.Count;
        public ItemTracker.ItemRepresentation GetTrackedFood(int index) => this.food[index].itemRep;

        public ItemFoodTracker(ArtificialIntelligence AI, int maxRemembered, float persistanceBias, float sureToGetDistance, float sureToLoseDistance, float frustrationSpeed) : base(AI)
        {
            this.maxRemembered = maxRemembered;
            this.persistanceBias = persistanceBias;
            this.sureToGetDistance = sureToGetDistance;
            this.sureToLoseDistance = sureToLoseDistance;
            this.frustrationSpeed = frustrationSpeed;
        }

        /// <summary>
        /// Called every tick for each food item, so repeats and destroyed reps are ignored. Past
        /// maxRemembered the least attractive entry other than the current one is dropped.
        /// </summary>
        public virtual void AddFood(ItemTracker.ItemRepresentation itemRep)
        {
            if (itemRep == null || Gone(itemRep) || this.food.Exists(f => f.itemRep == itemRep)) return;
            this.food.Add(new TrackedFood(itemRep));
            if (this.food.Count > this.maxRemembered)
            {
                TrackedFood least = null;
                foreach (TrackedFood f in this.food)
                {
                    if (f != this.currentFood && (least == null || Attractiveness(f) < Attractiveness(least))) least = f;
                }
                this.food.Remove(least);
            }
        }

        public override void Update()
        {
            this.food.RemoveAll(f => Gone(f.itemRep));
            TrackedFood best = null;
            float bestAttractiveness = 0f;
            foreach (TrackedFood f in this.food)
            {
                // Counts the ticks the food cannot be reached; reaching it again resets the count.
                f.unreachableCounter = this.AI.pathFinder.CoordinateReachableAndGetbackable(f.itemRep.BestGuessForPosition()) ? 0 : f.unreachableCounter + 1;
                float attractiveness = Attractiveness(f) * (f == this.currentFood ? this.persistanceBias : 1f);
                if (attractiveness > bestAttractiveness)
                {
                    bestAttractiveness = attractiveness;
                    best = f;
                }
            }
            if (best != this.currentFood)
            {
                this.currentFood = best;
                this.frustration = 0f;
                this.closestDist = float.MaxValue;
            }
            if (this.currentFood != null)
            {
                // Frustration builds while the food gets no closer, and eases each time a new
                // closest distance is reached.
                float dist = Distance(this.currentFood.itemRep);
                this.frustration = Mathf.Clamp01(this.frustration + (dist < this.closestDist ? -10f : 1f) * this.frustrationSpeed);
                this.closestDist = Mathf.Min(this.closestDist, dist);
            }
        }

        /// <summary>
        /// Full within sureToGetDistance, nothing past sureToLoseDistance, scaled by intensity and
        /// by what frustration leaves.
        /// </summary>
        public override float Utility()
        {
            if (this.currentFood == null) return 0f;
            return Mathf.Clamp01(Intensity(this.currentFood) * Mathf.InverseLerp(this.sureToLoseDistance, this.sureToGetDistance, Distance(this.currentFood.itemRep)) * (1f - this.frustration));
        }

        /// <summary>
        /// The relationship intensity, or 0 once the item is given up as unreachable or no longer
        /// counts as food (every item reads as Ignores while fleeing).
        /// </summary>
        public virtual float Intensity(TrackedFood f)
        {
            ITrackItemRelationships relationships = (ITrackItemRelationships)this.AI;
            CreatureTemplate.Relationship rel = relationships.ObjectRelationship(f.itemRep.representedItem, null, f.itemRep);
            if (f.unreachableCounter > this.giveUpOnUnreachablePrey || relationships.ModuleToTrackItemRelationship(rel) != this) return 0f;
            return rel.intensity;
        }

        public virtual float Attractiveness(TrackedFood f) => Intensity(f) * Mathf.InverseLerp(this.sureToLoseDistance, 0f, Distance(f.itemRep));

        /// <summary>
        /// Tiles to the item's best guessed position; an item in another room counts as
        /// sureToLoseDistance away.
        /// </summary>
        public virtual float Distance(ItemTracker.ItemRepresentation itemRep)
        {
            WorldCoordinate pos = itemRep.BestGuessForPosition();
            return pos.room == this.AI.creature.pos.room ? this.AI.creature.pos.Tile.FloatDist(pos.Tile) : this.sureToLoseDistance;
        }

        private static bool Gone(ItemTracker.ItemRepresentation itemRep) => itemRep.deleteMeNextFrame || itemRep.representedItem == null || itemRep.representedItem.slatedForDeletion;
    }
}
