/*
 * Holds per-creature tracking values on top of the base tracked state; only totalMass has a
 * starting value, 1.
 */
using RWCustom;
using MoreSlugcats;
using UnityEngine;

namespace BubbleWeavers.Trackers
{
    public class BWTrackCreatureState : RelationshipTracker.TrackedCreatureState
    {
        public bool consious;
        public int weaponsHeld;
        public float tileDist;
        public bool closeBy;
        public float rivalFleeDist;
        public int rivalStopCounter;
        public bool TooStressful;
        public float totalMass = 1f;
    }
}
