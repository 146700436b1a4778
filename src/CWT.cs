/*
 * Attaches flight data to Weapon instances without owning them, so each entry is dropped along
 * with its weapon: the bubbles hit and a saved velocity.
 */
using RWCustom;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BubbleWeavers
{
    public class CWT
    {
        public static ConditionalWeakTable<Weapon, WeaponInfo> WeaponData = new ConditionalWeakTable<Weapon, WeaponInfo>();
        public class WeaponInfo
        {
            public List<PhysicalObject> BubblesHitDuringFlight = new List<PhysicalObject>();

            public Vector2 velOnBubbleHit = new Vector2();
        }
    }
}
