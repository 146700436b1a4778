/*
 * Extends ItemTracker with two ways to drop remembered items: forgetting one abstract object, or
 * clearing every tracked item at once.
 */
using UnityEngine;
using RWCustom;

namespace BubbleWeavers.Trackers
{
    public class ImprovedItemTracker : ItemTracker
    {
        public ImprovedItemTracker(ArtificialIntelligence AI, int seeAroundCorners, int maxTrackedItems, int framesToRememberItems, int forgetDistance, bool stopTrackingCarried) : base(AI, seeAroundCorners, maxTrackedItems, framesToRememberItems, forgetDistance, stopTrackingCarried)
        {
        }

        public virtual void ForgetItem(AbstractPhysicalObject item)
        {
            // Scans from the end and destroys only the first matching entry it meets. An item that
            // is not tracked leaves the list unchanged.
            for (int i = this.items.Count - 1; i >= 0; i--)
            {
                var itemToCheck = this.items[i].representedItem;
                if (itemToCheck != null && itemToCheck == item)
                {
                    this.items[i].Destroy();
                    break;
                }
            }
        }

        public virtual void ForgetAllItems()
        {
            // This empties the list directly and does not call Destroy on each entry, unlike
            // ForgetItem.
            this.items.Clear();
        }
    }
}
