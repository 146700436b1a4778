/*
 * Holds the tunable stats for a weaver creature: body, health, movement, biting, water jumps,
 * dodging, bubble spitting, its shield and glow. The constructor first sets the bubble weaver
 * baseline and builds the per-damage-type shield tables, sized to the DamageType registry at that
 * moment. It then either runs the SapphiricWeaverStats preset or fills item relationships from
 * BubbleWeaverCritob. Winterize and Void are public virtual modifiers that scale or offset
 * whatever values are current. Their results therefore depend on which preset ran and on whether
 * either modifier was already applied.
 */
using System;
using UnityEngine;
using static BubbleWeavers.BWEnums;
using DevInterface;
using MoreSlugcats;
using BubbleWeavers.Objects;
using DamageType = Creature.DamageType;

namespace BubbleWeavers.Fisobs
{
    public class BWBreedParams : BreedParameters
    {
        /// <summary>
        /// Stored from the constructor argument. The preset choice compares that argument directly,
        /// not this field.
        /// </summary>
        public CreatureTemplate.Type WeaverType;

        // ===== BODY ===== //

        public float Body_SizeMult = 1f;
        public float Body_MassMult = 1f;
        public float Body_LegLength = 120f;
        public float Body_LegWidth = 1f;

        // ===== HEALTH ===== //

        public float Health_Multiplier = 1f;        
        public float Stun_Multiplier = 1f;

        public float Health_RegenTime = 1200f;        
        public float Health_BleedoutThreshold = 0.4f;
        public bool Health_FleesWhenAtBleedout = true;        
        public float Health_AffectsMovementSpeed = 1f;
        public float Health_AffectsJumpStrength = 0.5f;
        public float Health_AffectsSpitChargeRate = 1f;        
        /// <summary>
        /// Defaults to 0, and only Void changes it (to -1).
        /// </summary>
        public float Health_MinHPNeededForRegen;

        public float Damage_FacestabVulnerability = 1.3333334f;

        // ===== MOVEMENT ===== //

        public float Movement_LandSpeed = 1f;
        public float Movement_SwimSpeed = 0.7f;
        public float Movement_WaterRetardationImmunity = 0.98f; // this value can be anywhere from 0 to 1, where 0 is the weaver not being immune at all, and 1 will have no creature be able to slow it down at all while swimming        

        // ===== SENSES ===== //

        public float Senses_HearingStrength = 1.5f;        

        // ===== BITING ATTACK ===== //

        public float Bite_ExtraReach = 15f;
        public float Bite_Dominance = 0.6f;
        public bool Bite_OverpowerRivalGrabs = true;

        public float Bite_Damage = 0.7f;
        public float Bite_Stun = 35f;
        public int Bites_WhileGrabbed = 3;
        public int Bite_DelayBetweenGrabbedBites = 30;

        // ===== GENERAL AI ===== //

        public float AI_TileDistTooCloseForComfort = 10f;
        public float AI_MaxStressTime = 1600f; // max "comfortTime" in the code
        /// <summary>
        /// Sized to the number of registered object types when this instance is created, and
        /// indexed in that registry order. An object type whose index is at or past this length has
        /// no slot.
        /// </summary>
        public CreatureTemplate.Relationship[] AI_ItemRelationships = new CreatureTemplate.Relationship[AbstractPhysicalObject.AbstractObjectType.values.entries.Count];

        // ===== WATER JUMP ===== //

        public float Jump_ChargeRate = 0.041666668f;
        public float Jump_Strength = 1f;
        public float Jump_StrengthInWater = 0.6f;
        public float Jump_PreJumpTrackingAccuracy = 0.2f;
        public float Jump_TrackingSpeed = 0.4f;
        public int Jump_MaxDuration = 320;
        public int Jump_BaseCooldown = 70;          
        public int Jump_UnderwaterCooldown = 140;
        public int Jump_MaxCooldownVariation = 20;
        public int Jump_InterruptCooldown = 20;
        public bool Jump_MustBeAnnoyedToUse;
        public bool Jump_NeedsPreyVisualForAttacks = true; // this means that in any instance that would cause the weaver to jump, they won't start a pre-jump if they can't see the thing their attacking.
        /// <summary>
        /// These are two-element flag arrays created in the constructor. The meaning of each index
        /// is decided by the code that reads them; Winterize writes index 1.
        /// </summary>
        public bool[] CanBite;
        public bool[] CanBiteWithProlongedContact;
        public bool[] CanJump;
        public float Jump_Floatiness;
        /// <summary>
        /// Defaults to 0, and neither preset nor modifier sets it.
        /// </summary>
        public int Jump_BubblesCooldown; // for after this weaver does a bubble jump

        // ===== DODGE =====
        public bool[] CanDodge;
        public float Dodge_MinDodgeDistance = 50f;
        public float Dodge_ExtraJumpForce = 6f;
        public int Dodge_ExtraJumpCooldown;

        // ===== BUBBLES ===== //

        public bool[] CanSpit;
        public float Bubbles_ChargeRate = 0.041666668f;
        public bool Bubbles_Ensnare;
        public bool Bubbles_MustBeAnnoyedToUse = true;
        /// <summary>
        /// Void overwrites this with a Lerp toward the already scaled Bubbles_ChargeRate, which
        /// drops it far below 2.
        /// </summary>
        public float Bubbles_ChargeRateMultiplierAfterFirstBubble = 2f;
        public float Bubbles_SpitDirVariance = 1.5f;
        public float Bubbles_ShieldDrainPerShot = 0.1f;

        // for the bubbles that a bubble weaver shoots
        public float Bubbles_Radius = 12f;
        public float Bubbles_RadiusVariation = 8f;
        public int Bubbles_AmountOfBouncers = 1;
        public int Bubbles_Lifetime = 320;
        public int Bubbles_LifetimeVariation = 80;

        public int Bubbles_BaseCooldown = 360;
        public int Bubbles_CooldownVariation = 120;
        public int Bubbles_InterruptCooldown = 10;
        /// <summary>
        /// Copied from Jump_BaseCooldown in the constructor (70). Later changes to
        /// Jump_BaseCooldown by Winterize or Void do not update it.
        /// </summary>
        public int Bubbles_JumpCooldown;

        // ===== SHIELD ===== //
        
        public bool CanFormShield = true;
        public float Shield_Health = 1f;
        public float Shield_SizeMult = 1f;        
        public float Shield_StunResistance = 1f;
        public float Shield_MaxAirTime = 1280f;
        public float Shield_ChillRate;
        public float Shield_DPSToCreaturesInside;
        public bool Shield_DeflectsSpears = false;

        /// <summary>
        /// Equals 1/600 per step of whatever code applies it. The Sapphiric value 0.004166667
        /// equals 1/240.
        /// </summary>
        public float Shield_BaseRegenRate = 0.0016666667f;
        /// <summary>
        /// Winterize and Void both add 0 here, so this keeps its preset value (0 or 0.00020833334).
        /// </summary>
        public float Shield_BaseRegenRateAfterFullyGrowing = 0.000f;
        /// <summary>
        /// A float that Winterize and Void Lerp 10% toward 1. At the default of 1 it stays at 1.
        /// </summary>
        public float Shield_NeedsWaterToRegen = 1f;

        public float Shield_BasePopDamage = 0.05f;
        public float Shield_BasePopStun = 40f;
        public float Shield_PopRangeMultiplier = 1f;
        public bool Shield_CanKillPlayers;        
        /// <summary>
        /// Winterize may remap this element, and Void forces it to Explosion.
        /// </summary>
        public Creature.DamageType Shield_Element = Creature.DamageType.Water;

        public bool Shield_DamageAbsorption = false; // when true, this makes the weaver's shield heal based on the amount of damage it takes

        /// <summary>
        /// Indexed by DamageType.Index. Any type the constructor does not name keeps a multiplier
        /// of 0 until Void sets every entry to 1.
        /// </summary>
        public float[] Shield_DamageTypeMultipliers; // this should be the length of DamageType.values.entries since it's an enum array
        /// <summary>
        /// Has one row per damage type and two columns. The constructor fills only the Electric and
        /// Explosion rows; every other row starts as 0, 0.
        /// </summary>
        public float[,] Shield_DamageTypesThatPierce;

        public int Shield_BaseCooldown = 400;

        public bool Shield_ColorAffectedByWater = true;

        // ===== SAPPHIRIC WEAVER STATS ===== //

        public bool AI_UsesDynamicRelationshipsForSpitting;

        // ===== GLOWING PARAMS (for lizards way down low) ===== //

        public bool Glows;
        public float Glow_SizeMult;
        public float Glow_Strength;

        public BWBreedParams(CreatureTemplate.Type weaverType)
        {
            WeaverType = weaverType;

            CanBite = new bool[] { true, true };
            CanBiteWithProlongedContact = new bool[] { true, true };

            CanJump = new bool[] { true, true };

            CanDodge = new bool[] { true, false };            

            CanSpit = new bool[] { true, true };
            // Runs before the preset, so it captures the bubble weaver's 70. SapphiricWeaverStats
            // later sets its own value explicitly.
            Bubbles_JumpCooldown = Jump_BaseCooldown;

            // The array length comes from the live DamageType registry, so the Index values used
            // below must fall inside it.
            Shield_DamageTypeMultipliers = new float[DamageType.values.entries.Count];
            Shield_DamageTypeMultipliers[DamageType.Electric.Index] = 2f;
            Shield_DamageTypeMultipliers[DamageType.Explosion.Index] = 1.5f;
            Shield_DamageTypeMultipliers[DamageType.Stab.Index] = 1.5f;
            Shield_DamageTypeMultipliers[DamageType.Bite.Index] = 1.5f;
            Shield_DamageTypeMultipliers[DamageType.Water.Index] = 0.25f;

            // Cold and Heat are matched by entry name rather than by a static field. If no entry
            // with that name is registered, the loop leaves the table unchanged.
            for (int i = 0; i < DamageType.values.entries.Count; i++)
            {
                if(DamageType.values.entries[i] == "Cold")
                {
                    Shield_DamageTypeMultipliers[i] = 1.5f;
                }

                else if(DamageType.values.entries[i] == "Heat")
                {
                    Shield_DamageTypeMultipliers[i] = 0.75f;
                }
            }

            Shield_DamageTypesThatPierce = new float[DamageType.values.entries.Count, 2];

            Shield_DamageTypesThatPierce[DamageType.Electric.Index, 0] = 1;
            Shield_DamageTypesThatPierce[DamageType.Electric.Index, 1] = 0.5f;

            Shield_DamageTypesThatPierce[DamageType.Explosion.Index, 0] = 0.5f;
            Shield_DamageTypesThatPierce[DamageType.Explosion.Index, 1] = 1f;

            // Any type other than SapphiricWeaver takes the bubble weaver path, including item
            // relationships.
            if (weaverType == CreatureType.SapphiricWeaver)
            {
                SapphiricWeaverStats();
            }
            else // BubbleWeaver type
            {
                for (int i = 0; i < AI_ItemRelationships.Length; i++)
                {
                    // Builds an object type from each registry entry name. It stores
                    // BubbleWeaverCritob's relationship for that type at the matching index.
                    AI_ItemRelationships[i] = BubbleWeaverCritob.StaticItemRelationships(new AbstractPhysicalObject.AbstractObjectType(AbstractPhysicalObject.AbstractObjectType.values.entries[i]));
                }
            }
        }

        /// <summary>
        /// Runs after the shared defaults, so any field it does not set keeps its bubble weaver
        /// value. For shield multipliers, Electric goes 2 to 3, Water goes 0.25 to 0.5, Cold goes
        /// 1.5 to 2 and Heat goes 0.75 to 0.5, while Explosion, Stab and Bite stay at 1.5.
        /// </summary>
        private void SapphiricWeaverStats()
        {
            Body_SizeMult = 1.15f;
            Body_MassMult = 2f;

            Health_RegenTime = 640f;
            Health_BleedoutThreshold = 0.2f;
            Health_AffectsMovementSpeed = 0.5f;
            Health_AffectsJumpStrength = 1f;
            Health_AffectsSpitChargeRate = 0.25f;

            Movement_LandSpeed = 0.8f;
            Movement_SwimSpeed = 1f;

            Senses_HearingStrength = 2f;

            Bite_ExtraReach = 0f;
            Bite_Dominance = 0.45f;
            Bite_Damage = 0.55f;
            Bite_Stun = 55f;
            Bites_WhileGrabbed = 2;
            Bite_DelayBetweenGrabbedBites = 70;

            Jump_ChargeRate = 0.033333335f;
            Jump_Strength = 0.8f;
            Jump_StrengthInWater = 0.8f;
            Jump_PreJumpTrackingAccuracy = 0.7f;
            Jump_TrackingSpeed = 0.7f;
            Jump_Floatiness = 0.25f;
            Jump_MaxDuration = 320;
            Jump_BaseCooldown = 140;
            Jump_UnderwaterCooldown = 100;
            Jump_MaxCooldownVariation = 40;
            Jump_InterruptCooldown = 40;
            
            // Assigns a new array instead of editing the one the constructor made.
            CanDodge = new bool[] { true, true };
            Dodge_MinDodgeDistance = 125f;

            Bubbles_ChargeRate = 0.033333335f;
            Bubbles_MustBeAnnoyedToUse = false;
            Bubbles_ShieldDrainPerShot = 0.02f;

            Bubbles_AmountOfBouncers = 3;
            // Set explicitly to 280 instead of being derived from this preset's Jump_BaseCooldown
            // of 140.
            Bubbles_JumpCooldown = 280;

            Shield_Health = 2f;
            Shield_StunResistance = 1.5f;
            Shield_MaxAirTime = 1200f;            
            Shield_BaseRegenRate = 0.004166667f;
            Shield_BaseRegenRateAfterFullyGrowing = 0.00020833334f;

            Shield_BasePopDamage = 0.075f;
            Shield_BasePopStun = 30f;
            Shield_PopRangeMultiplier = 1.5f;

            Shield_DamageAbsorption = true;

            Shield_BaseCooldown = 800;

            Shield_ColorAffectedByWater = false;

            Shield_DamageTypeMultipliers[DamageType.Electric.Index] = 3f;
            Shield_DamageTypeMultipliers[DamageType.Water.Index] = 0.5f;
            for (int i = 0; i < DamageType.values.entries.Count; i++)
            {
                if (DamageType.values.entries[i] == "Cold")
                {
                    Shield_DamageTypeMultipliers[i] = 2f;
                }

                else if (DamageType.values.entries[i] == "Heat")
                {
                    Shield_DamageTypeMultipliers[i] = 0.5f;
                }
            }

            Glows = true;
            Glow_SizeMult = 1f;
            Glow_Strength = 1f;

            AI_TileDistTooCloseForComfort = 12f;
            AI_MaxStressTime = 2000f;

            // Overwrites every slot with SapphiricWeaverCritob's relationships, indexed in the
            // same way as the bubble weaver path.
            for (int i = 0; i < AI_ItemRelationships.Length; i++)
            {
                AI_ItemRelationships[i] = SapphiricWeaverCritob.StaticItemRelationships(new AbstractPhysicalObject.AbstractObjectType(AbstractPhysicalObject.AbstractObjectType.values.entries[i]));
            }

            AI_UsesDynamicRelationshipsForSpitting = true;
        }

        // Winter weavers

        public virtual void Winterize()
        {
            // Applies on top of current values, so a second call compounds. For example, the
            // Sapphiric Body_SizeMult goes 1.15 to 1.265 on the first call.
            Body_SizeMult *= 1.1f;
            Body_MassMult *= 1.4f;
            Body_LegWidth += 0.5f;

            Health_Multiplier *= 1.2f;
            Health_RegenTime *= 1.25f;
            Damage_FacestabVulnerability *= 0.75f;

            Stun_Multiplier *= 0.85f;

            Movement_LandSpeed *= 0.9f;
            Movement_SwimSpeed *= 0.9f;

            Senses_HearingStrength *= 0.75f;

            Bite_ExtraReach += 10f;
            Bite_Damage += 0.25f;
            Bite_Stun += 25f;
            Bite_Dominance += 0.1f;
            // The constructor already sets this index to true, so the line only matters if
            // something cleared it first.
            CanBiteWithProlongedContact[1] = true;
            Bites_WhileGrabbed += 1;
            Bite_DelayBetweenGrabbedBites += 25;

            Jump_ChargeRate *= 0.8f;
            Jump_Strength *= 1.2f;
            Jump_StrengthInWater *= 0.9f;
            // Moves 20% of the way toward 1. The bubble weaver's 0.2 becomes 0.36, and the
            // Sapphiric 0.7 becomes 0.76.
            Jump_PreJumpTrackingAccuracy = Mathf.Lerp(Jump_PreJumpTrackingAccuracy, 1f, 0.2f);
            Jump_TrackingSpeed *= 0.75f;
            // The bubble weaver's default of 0 becomes -0.1 here. The Sapphiric 0.25 becomes 0.15.
            Jump_Floatiness -= 0.1f;
            Jump_BaseCooldown += 25;
            Jump_UnderwaterCooldown += 25;
            // The int cast truncates the result: 20 becomes 15, and the Sapphiric 40 becomes 30.
            Jump_MaxCooldownVariation = (int)(Jump_MaxCooldownVariation * 0.75f);
            Jump_InterruptCooldown += 20;

            Dodge_MinDodgeDistance *= 0.8f;
            // With the default of 6 this gives -4 + (6 - -4) * 0.25 = -1.5, so the extra dodge
            // force turns negative.
            Dodge_ExtraJumpForce = Mathf.Lerp(-4f, Dodge_ExtraJumpForce, 0.25f);

            // For the bubble weaver this turns 1/24 into 1/12.
            Bubbles_ChargeRate *= 2;
            Bubbles_ChargeRateMultiplierAfterFirstBubble *= 0.6f;
            Bubbles_SpitDirVariance *= 0.66666666f;
            Bubbles_ShieldDrainPerShot *= 1.25f;
            Bubbles_Radius *= 0.85f;
            Bubbles_RadiusVariation *= 0.7f;
            Bubbles_Ensnare = false;
            Bubbles_AmountOfBouncers += 2;
            Bubbles_Lifetime += 240;
            // 360 * 0.8 gives 288. Later, Void multiplies whatever value this leaves.
            Bubbles_BaseCooldown = (int)(Bubbles_BaseCooldown * 0.8f);
            Bubbles_InterruptCooldown -= 5;

            Shield_SizeMult *= 0.85f;
            Shield_Health += 0.5f;
            Shield_DeflectsSpears = true;
            Shield_BaseRegenRate *= 0.6f;
            Shield_BaseRegenRateAfterFullyGrowing += 0f;
            Shield_NeedsWaterToRegen = Mathf.Lerp(Shield_NeedsWaterToRegen, 1f, 0.1f);
            Shield_BasePopDamage += 0.1f;
            Shield_BasePopStun += 10f;
            Shield_CanKillPlayers = true;
            Shield_PopRangeMultiplier *= 0.8f;
            // The chain is if/else-if, so each call remaps at most once. Explosion becomes Blunt,
            // not Stab. Water becomes Cold only when a Cold entry is registered; otherwise it
            // stays Water.
            if (Shield_Element == Creature.DamageType.Explosion) Shield_Element = Creature.DamageType.Blunt;
            else if (Shield_Element == Creature.DamageType.Blunt) Shield_Element = Creature.DamageType.Stab;
            else if (Shield_Element == Creature.DamageType.Water)
            {
                for (int i = 0; i < DamageType.values.entries.Count; i++)
                {
                    if (DamageType.values.entries[i] == "Cold")
                    {
                        Shield_Element = new Creature.DamageType("Cold");
                        break;
                    }
                }
            }
            // Turns the Explosion row from 0.5, 1 into 0.9, 1.2.
            Shield_DamageTypesThatPierce[DamageType.Explosion.Index, 0] += 0.4f;
            Shield_DamageTypesThatPierce[DamageType.Explosion.Index, 1] += 0.2f;
            for (int i = 0; i < DamageType.values.entries.Count; i++)
            {
                if (DamageType.values.entries[i] == "Cold")
                {
                    // Moves the value halfway toward 0. The Cold multiplier goes 1.5 to 0.75 for a
                    // bubble weaver and 2 to 1 for Sapphiric. Cold pierce values start at 0, so
                    // they stay 0.
                    Shield_DamageTypeMultipliers[i] = Mathf.Lerp(Shield_DamageTypeMultipliers[i], 0f, 0.5f);
                    Shield_DamageTypesThatPierce[i, 0] = Mathf.Lerp(Shield_DamageTypesThatPierce[i, 0], 0f, 0.5f);
                    Shield_DamageTypesThatPierce[i, 1] = Mathf.Lerp(Shield_DamageTypesThatPierce[i, 1], 0f, 0.5f);
                }

                else if (DamageType.values.entries[i] == "Heat")
                {
                    // Heat goes 0.75 to 1.125 for a bubble weaver and 0.5 to 0.75 for Sapphiric.
                    // Its pierce row goes from 0, 0 to 0.2, 0.2.
                    Shield_DamageTypeMultipliers[i] *= 1.5f;
                    Shield_DamageTypesThatPierce[i, 0] += 0.2f;
                    Shield_DamageTypesThatPierce[i, 1] += 0.2f;
                }
            }
            // Gives 400 to 480 for the bubble weaver and 800 to 960 for Sapphiric.
            Shield_BaseCooldown = (int)(Shield_BaseCooldown * 1.2f);
            Shield_ChillRate += 0.00025f;

            // A bubble weaver starts with Glow_SizeMult and Glow_Strength at 0, so the scaling
            // leaves them at 0. Sapphiric goes from 1 to 0.75.
            Glows = true;
            Glow_SizeMult *= 0.75f;
            Glow_Strength *= 0.75f;
        }

        // region of void

        public virtual void Void()
        {
            // Like Winterize, this scales the current values, so the order in which the two
            // modifiers run changes the final numbers.
            Health_Multiplier *= 0.5f;
            Health_RegenTime *= 2f;
            Health_MinHPNeededForRegen = -1f; // negative because there's an out of bounds check
            Health_FleesWhenAtBleedout = false;
            // Each health influence moves halfway to 0. For example, 1 becomes 0.5, and the
            // Sapphiric 0.5 becomes 0.25.
            Health_AffectsMovementSpeed = Mathf.Lerp(Health_AffectsMovementSpeed, 0f, 0.5f);
            Health_AffectsJumpStrength = Mathf.Lerp(Health_AffectsJumpStrength, 0f, 0.5f);
            Health_AffectsSpitChargeRate = Mathf.Lerp(Health_AffectsSpitChargeRate, 0f, 0.5f);
            
            Stun_Multiplier *= 0.6f;
            
            Movement_LandSpeed += 0.1f;
            Movement_SwimSpeed += 0.1f;
            
            Senses_HearingStrength += 0.5f;
            
            Bite_ExtraReach += 5f;
            Bite_Damage += 0.4f;
            Bite_Stun += 5f;
            Bite_Dominance += 0.2f;
            Bite_OverpowerRivalGrabs = true;
            // The int cast truncates the result: 30 becomes 21, and the Sapphiric 70 becomes 49.
            Bite_DelayBetweenGrabbedBites = (int)(Bite_DelayBetweenGrabbedBites * 0.7f);

            Jump_ChargeRate *= 1.25f;
            Jump_Strength += 0.1f;
            Jump_StrengthInWater += 0.1f;
            Jump_PreJumpTrackingAccuracy = 0f;
            // The bubble weaver's 0.4 becomes 1.55.
            Jump_TrackingSpeed += 1.15f;
            // 0 becomes 0.3 for a bubble weaver, and the Sapphiric 0.25 becomes 0.475.
            Jump_Floatiness = Mathf.Lerp(Jump_Floatiness, 1f, 0.3f);
            // 70 * 0.25 = 17.5 truncates to 17. The Sapphiric 140 becomes 35.
            Jump_BaseCooldown = (int)(Jump_BaseCooldown * 0.25f);
            Jump_UnderwaterCooldown = (int)(Jump_UnderwaterCooldown * 0.5f);
            // Lerp(20, 5, 0.75) gives 8.75, which truncates to 8. The Sapphiric 40 gives 13.75,
            // which truncates to 13.
            Jump_MaxCooldownVariation = (int)Mathf.Lerp(Jump_MaxCooldownVariation, 5f, 0.75f);
            // Subtracts the truncated half of itself. 20 becomes 10, while an odd value such as 21
            // becomes 21 - 10 = 11.
            Jump_InterruptCooldown -= (int)Mathf.Lerp(Jump_InterruptCooldown, 0f, 0.5f);
            
            Dodge_MinDodgeDistance *= 0.66666666f;
            Dodge_ExtraJumpForce += 1.5f;

            Bubbles_ChargeRate *= 1.5f;
            // Uses the charge rate after its 1.5 scaling. For a bubble weaver, Lerp(2, 0.0625,
            // 0.5) gives 1.03125.
            Bubbles_ChargeRateMultiplierAfterFirstBubble = Mathf.Lerp(Bubbles_ChargeRateMultiplierAfterFirstBubble, Bubbles_ChargeRate, 0.5f);
            Bubbles_SpitDirVariance *= 1.33333334f;
            Bubbles_ShieldDrainPerShot *= 0.75f;
            Bubbles_Radius *= 0.6f;
            Bubbles_RadiusVariation *= 0.6f;
            // The int cast truncates: 320 * 0.7 gives 224, and after Winterize 560 * 0.7 gives
            // 392.
            Bubbles_Lifetime = (int)(Bubbles_Lifetime * 0.7f);
            Bubbles_BaseCooldown = (int)(Bubbles_BaseCooldown * 1.5f);

            Shield_SizeMult *= 1.3f;
            // Sets the shield health to zero outright, regardless of any earlier Winterize bonus.
            Shield_Health = 0f;
            Shield_BaseRegenRate *= 0.6f;
            Shield_BaseRegenRateAfterFullyGrowing += 0f;
            Shield_NeedsWaterToRegen = Mathf.Lerp(Shield_NeedsWaterToRegen, 1f, 0.1f);
            Shield_BasePopDamage += 0.3f;
            Shield_BasePopStun *= 0.85f;
            Shield_CanKillPlayers = false;
            Shield_PopRangeMultiplier *= 2f;
            Shield_Element = Creature.DamageType.Explosion;
            // Resets every damage type to 1 in both tables, which discards the preset and
            // Winterize values.
            for (int i = 0; i < DamageType.values.entries.Count; i++)
            {
                Shield_DamageTypesThatPierce[i, 0] = 1f;
                Shield_DamageTypesThatPierce[i, 1] = 1f;
                Shield_DamageTypeMultipliers[i] = 1f;
            }
            // 400 * 0.8 gives 320, and after Winterize 480 becomes 384.
            Shield_BaseCooldown = (int)(Shield_BaseCooldown * 0.8f);
            Shield_DPSToCreaturesInside += 0.00025f;

            // The bubble weaver's 10 becomes 30.
            AI_TileDistTooCloseForComfort += 20f;

            Glows = true;
            // As in Winterize, a bubble weaver's glow values start at 0 and stay 0 under scaling.
            Glow_SizeMult *= 1.3f;
            Glow_Strength *= 1.3f;
        }
    }
}
