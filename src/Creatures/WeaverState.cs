/*
 * Keeps a creature's state on top of HealthState. That state covers health regeneration driven by
 * breed parameters, bubble size and colour, gifts offered to it, and IDs of dead friends. ToString
 * and LoadFromString store these in the save string as <cB>-separated Key<cC>value entries, with
 * gifts and dead friends as ;-separated lists, and entries they don't handle pass through
 * unrecognizedSaveStrings. CycleTick forgets the gifts and nudges the like of each relationship
 * whose subject is a player. The gift lookups search OfferedGifts linearly by gift ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Random = UnityEngine.Random;
using BubbleWeavers.Fisobs;
using System.Linq.Expressions;

namespace BubbleWeavers.Creatures
{
    public class WeaverState : HealthState
    {
        /// <summary>
        /// Records one offered gift: the item's ID, who gave it, and a three-state flag for whether
        /// it was meant for this creature.
        /// </summary>
        public class GiftMemory
        {
            public EntityID GiftID;
            public EntityID GifterID;
            public bool? forMe;

            public GiftMemory(EntityID GiftID, EntityID GifterID, bool? forMe)
            {
                this.GiftID = GiftID;
                this.GifterID = GifterID;
                this.forMe = forMe;
            }
            public override string ToString()
            {
                // The layout is GiftID<gM>GifterID<gM>flag, with flag 1 for true, 0 for false and
                // 2 for null; LoadFromString parses this same layout, so the two must change
                // together.
                string str = $"{GiftID}<gM>{GifterID}<gM>";
                if (forMe.HasValue)
                {
                    str += (!forMe.Value) ? "0" : "1";
                }
                else
                {
                    str += "2";
                }
                return str;
            }
        }

        /// <summary>
        /// Built once in the constructor from the creature template's type; supplies the regen
        /// settings that HealthUpdate reads.
        /// </summary>
        public BWBreedParams Params;
        public float bubbleSize;
        public Color baseBubbleColor;
        /// <summary>
        /// LoadFromString appends to this list and every CycleTick clears it, so gift memories last
        /// a single cycle; DeadFriendIDs is not cleared here.
        /// </summary>
        public List<GiftMemory> OfferedGifts = new List<GiftMemory>();
        public List<EntityID> DeadFriendIDs = new List<EntityID>();


        /// <summary>
        /// Both are false whenever ModManager.MSC is off, and the creature's own flag is not read
        /// in that case.
        /// </summary>
        public bool Winterized => ModManager.MSC && this.creature.Winterized;
        public bool Voided => ModManager.MSC && this.creature.IsVoided();

        public WeaverState(AbstractCreature creature) : base(creature)
        {
            Params = new BWBreedParams(creature.creatureTemplate.type);
        }
        /// <summary>
        /// With Health_RegenTime 0, any missing health is restored at once. Otherwise each call
        /// adds 1/Health_RegenTime, capped at 1, but only while health is above
        /// Health_MinHPNeededForRegen. For example, RegenTime 400 adds 0.0025 per call, so health
        /// 0.5 reaches 1 after 200 calls, while health at or below the threshold does not change.
        /// </summary>
        public virtual void HealthUpdate()
        {
            // Two-tiered regen
            if (Params.Health_RegenTime == 0f && this.health < 1f)
            {
                this.health = 1f;
            }
            else if (this.health > Params.Health_MinHPNeededForRegen)
            {
                health = Mathf.Min(1f, health + 1 / Params.Health_RegenTime);
            }
        }
        #region SaveData
        public override string ToString()
        {
            // Each extra field follows the base health string as <cB>Key<cC>value; fields at their
            // default (size 0 or less, an all-zero colour, empty lists) are left out.
            string str = this.HealthBaseSaveString();
            if (bubbleSize > 0f)
            {
                str += $"<cB>BubbleSize<cC>{bubbleSize}";
            }
            // Only r, g and b are written; alpha is not saved.
            if (baseBubbleColor != default(Color))
            {
                str += $"<cB>Color<cC>{baseBubbleColor.r};{baseBubbleColor.g};{baseBubbleColor.b}";
            }
            if (OfferedGifts.Count > 0)
            {
                str += $"<cB>OfferedGifts<cC>";
                for (int i = 0; i < OfferedGifts.Count; i++)
                {
                    str += OfferedGifts[i].ToString();
                    if (i < (OfferedGifts.Count - 1))
                    {
                        str += ";";
                    }
                }
            }
            if (DeadFriendIDs.Count > 0)
            {
                str += $"<cB>DeadFriends<cC>";
                for (int i = 0; i < DeadFriendIDs.Count; i++)
                {
                    str += DeadFriendIDs[i].ToString();
                    if (i < (DeadFriendIDs.Count - 1))
                    {
                        str += ";";
                    }
                }
            }
            // Entries kept from loading that this class does not handle are written back
            // unchanged.
            foreach (KeyValuePair<string, string> unrecognizedString in unrecognizedSaveStrings)
            {
                str += "<cB>" + unrecognizedString.Key + "<cC>" + unrecognizedString.Value;
            }
            return str;
        }
        public override void LoadFromString(string[] saveData)
        {
            base.LoadFromString(saveData);
            // Loaded values are added to the existing lists rather than replacing them.
            for (int i = 0; i < saveData.Length; i++)
            {
                string[] dataPair = Regex.Split(saveData[i], "<cC>");
                // This loop ignores keys that match no case.
                switch (dataPair[0])
                {
                    // single float value
                    case "BubbleSize":
                        float validatedFloat;
                        // An unparsable value leaves bubbleSize unchanged.
                        if (float.TryParse(dataPair[1], out validatedFloat))
                        {
                            this.bubbleSize = validatedFloat;
                        }
                        break;
                    // RGB array
                    case "Color":
                        // Expects at least three ;-separated parts; each channel is set only if it
                        // parses, so a bad channel keeps its previous value.
                        string[] colorArray = Regex.Split(dataPair[1], ";");
                        if (float.TryParse(colorArray[0], out validatedFloat))
                        {
                            this.baseBubbleColor.r = validatedFloat;
                        }
                        if (float.TryParse(colorArray[1], out validatedFloat))
                        {
                            this.baseBubbleColor.g = validatedFloat;
                        }
                        if (float.TryParse(colorArray[2], out validatedFloat))
                        {
                            this.baseBubbleColor.b = validatedFloat;
                        }
                        break;
                    // Offered Gifts
                    case "OfferedGifts":
                        string[] giftArray = Regex.Split(dataPair[1], ";");
                        for (int grabNewGift = 0; grabNewGift < giftArray.Length; grabNewGift++)
                        {
                            // Each gift needs three <gM> parts; a flag other than 0 or 1 loads as
                            // null.
                            string[] singleGiftArray = Regex.Split(giftArray[grabNewGift], "<gM>");
                            bool? forBool;
                            switch (singleGiftArray[2])
                            {
                                case "0":
                                    forBool = false;
                                    break;
                                case "1":
                                    forBool = true;
                                    break;
                                case "2":
                                    forBool = null;
                                    break;
                                default:
                                    forBool = null;
                                    break;
                            }
                            this.OfferedGifts.Add(new GiftMemory(EntityID.FromString(singleGiftArray[0]), EntityID.FromString(singleGiftArray[1]), forBool));
                        }
                        break;
                    // Dead Friends list
                    case "DeadFriends":
                        string[] deadFriendArray = Regex.Split(dataPair[1], ";");
                        for (int grabNewEntity = 0; grabNewEntity < deadFriendArray.Length; grabNewEntity++)
                        {
                            this.DeadFriendIDs.Add(EntityID.FromString(deadFriendArray[grabNewEntity]));
                        }
                        break;
                }
            }
            // ToString writes these keys itself, so removing any copies held in
            // unrecognizedSaveStrings stops them being appended a second time.
            this.unrecognizedSaveStrings.Remove("BubbleSize");
            this.unrecognizedSaveStrings.Remove("Color");
            this.unrecognizedSaveStrings.Remove("OfferedGifts");
            this.unrecognizedSaveStrings.Remove("DeadFriends");
        }
        #endregion
        public override void CycleTick()
        {
            base.CycleTick();
            // Gift memories last only until the next cycle.
            if (this.OfferedGifts != null)
            {
                this.OfferedGifts.Clear();
            }
            if (this.socialMemory?.relationShips != null)
            {
                for (int i = 0; i < this.socialMemory.relationShips.Count; i++)
                {
                    if (this.socialMemory.relationShips[i] == null) continue;
                    // tempLike is zeroed for every relationship, whether or not its subject is a
                    // player.
                    this.socialMemory.relationShips[i].tempLike = 0f;
                    if (!(this.creature.world.game.session == null) && this.creature.world.game.session.Players.Count >= 1)
                    {
                        for (int j = 0; j < this.creature.world.game.session.Players.Count; j++)
                        {
                            if (this.creature.world.game.session.Players[j] != null && this.creature.world.game.session.Players[j].ID == this.socialMemory.relationShips[i].subjectID)
                            {
                                // InverseLerp runs from 0.75 down to -0.75 and clamps, so a
                                // community like of 0.75 or more gives target 0, -0.75 or less
                                // gives 1, and 0 gives 0.5.
                                float likeTarget = Mathf.InverseLerp(0.75f, -0.75f, this.creature.world.game.session.creatureCommunities.LikeOfPlayer(this.creature.creatureTemplate.communityID, this.creature.world.RegionNumber, (this.creature.world.game.session.Players[j].state as PlayerState).playerNumber));
                                float pull = Mathf.Abs(this.socialMemory.relationShips[i].like);
                                pull = 1f - Mathf.Pow(pull, 0.8f);
                                // pull shrinks as the current like moves away from 0 and grows
                                // with the size of the target. For example, like 0 and likeTarget
                                // 0.5 give pull 0.5^0.8 ≈ 0.574, so the step is 0.25 × 0.574 ≈
                                // 0.144 of the way, a change of about 0.072. InfluenceLike
                                // receives this difference, not the new value.
                                pull = Mathf.Pow(Mathf.Abs(likeTarget), 0.8f) * pull;
                                // With like 0 and likeTarget 1, the target becomes 0.25 of the way toward
                                // likeTarget.
                                this.socialMemory.relationShips[i].InfluenceLike(Mathf.Lerp(this.socialMemory.relationShips[i].like, likeTarget, pull * 0.25f) - this.socialMemory.relationShips[i].like);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// True when any stored memory has this gift ID.
        /// </summary>
        public bool HasBeenOfferedGift(EntityID giftID) => GetGiftMemory(giftID) != null;

        /// <summary>
        /// Linear search that returns the first memory whose GiftID matches, or null when none
        /// does.
        /// </summary>
        public GiftMemory GetGiftMemory(EntityID giftID)
        {
            for (int i = 0; i < OfferedGifts.Count; i++)
            {
                if (OfferedGifts[i].GiftID == giftID)
                {
                    return OfferedGifts[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as GetGiftMemory, but returns the position of the first match, or -1 when
        /// none is found.
        /// </summary>
        public int GetGiftIndex(EntityID giftID)
        {
            for (int i = 0; i < OfferedGifts.Count; i++)
            {
                if (OfferedGifts[i].GiftID == giftID)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
