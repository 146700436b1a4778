/*
 * Lets a Weaver's off-screen AI pick a well-liked creature and trail it around the world. A friend
 * is chosen from social memory by FindFollowFriendID, then located by FindFollowFriendInWorld,
 * which scans every room's creatures and dens. Friends found dead are added to the state's
 * DeadFriendIDs so they are never chosen again. AbstractBehavior counts ticks and moves with a
 * live friend once 2400 have passed, or at once if the friend is in another room; only when there
 * is no live friend does it run the base behavior, and then only while unrealized.
 */
using UnityEngine;
namespace BubbleWeavers.Creatures
{
    public class WeaverAbstractAI : AbstractCreatureAI
    {
        public WeaverState State => this.parent.state as WeaverState;
        public SocialMemory SocialMemory => this.parent.state?.socialMemory;
        public WeaverAbstractAI(AbstractCreature parent, World world) : base(world, parent)
        {
            this.FindFollowFriendInWorld();
        }
        public AbstractCreature FollowFriend;
        public int findFriendCounter;
        /// <summary>
        /// Keeps the best relationship with like at least 0.75 whose subject is not a known dead
        /// friend; ties go to the later entry, and once a 1.0 is held another 1.0 replaces it on a
        /// coin flip. Likes 0.8, 0.9, 0.7 give the 0.9 subject; none qualifying returns the default
        /// ID.
        /// </summary>
        public EntityID FindFollowFriendID()
        {
            if (this.SocialMemory == null)
            {
                return default(EntityID);
            }
            EntityID result = default(EntityID);
            var bestLike = 0f;
            for (int i = 0; i < this.SocialMemory.relationShips.Count; i++)
            {
                if (this.SocialMemory.relationShips[i].like >= 0.75f && this.SocialMemory.relationShips[i].like >= bestLike && !this.State.DeadFriendIDs.Contains(this.SocialMemory.relationShips[i].subjectID) && (bestLike != 1f || UnityEngine.Random.value < 0.5f))
                {
                    bestLike = this.SocialMemory.relationShips[i].like;
                    result = this.SocialMemory.relationShips[i].subjectID;
                }
            }
            return result;
        }
        public void FindFollowFriendInWorld()
        {
            var friendID = this.FindFollowFriendID();
            // A default ID means no candidate, so FollowFriend is left unchanged.
            if (friendID == default(EntityID))
            {
                return;
            }
            // Only the first room entry matching the ID decides the outcome; every branch below
            // returns after it.
            for (int i = world.firstRoomIndex; i < world.firstRoomIndex + world.NumberOfRooms; i++)
            {
                if (world.abstractRooms[i] == null)
                {
                    continue;
                }
                if (world.abstractRooms[i].creatures.Count > 0)
                {
                    for (int j = 0; j < world.abstractRooms[i].creatures.Count; j++)
                    {
                        if (world.abstractRooms[i].creatures[j] != null && world.abstractRooms[i].creatures[j].ID == friendID)
                        {
                            var creature = world.abstractRooms[i].creatures[j];
                            if (!creature.state.dead)
                            {
                                this.FollowFriend = creature;
                                return;
                            }
                            // The dead friend is recorded before the search repeats, so
                            // FindFollowFriendID skips it and each repeat tries a new candidate.
                            if (this.SocialMemory?.GetRelationship(creature.ID) != null)
                            {
                                if (!this.State.DeadFriendIDs.Contains(creature.ID))
                                {
                                    this.State.DeadFriendIDs.Add(creature.ID);
                                }
                                this.FindFollowFriendInWorld();
                            }
                            return;
                        }
                    }
                }
                // Dens are checked only after the room's active creatures, and only entries that
                // are creatures.
                if (world.abstractRooms[i].entitiesInDens.Count > 0)
                {
                    for (int j = 0; j < world.abstractRooms[i].entitiesInDens.Count; j++)
                    {
                        if (world.abstractRooms[i].entitiesInDens[j] != null && world.abstractRooms[i].entitiesInDens[j] is AbstractCreature && world.abstractRooms[i].entitiesInDens[j].ID == friendID)
                        {
                            var creature = world.abstractRooms[i].entitiesInDens[j] as AbstractCreature;
                            if (!creature.state.dead)
                            {
                                this.FollowFriend = creature;
                                return;
                            }
                            if (this.SocialMemory?.GetRelationship(creature.ID) != null)
                            {
                                if (!this.State.DeadFriendIDs.Contains(creature.ID))
                                {
                                    this.State.DeadFriendIDs.Add(creature.ID);
                                }
                                this.FindFollowFriendInWorld();
                            }
                            return;
                        }
                    }
                }
            }
        }
        public bool lastShouldFollowFollowFriend;
        /// <summary>
        /// True when the friend is in another room or farther than a distance threshold. The
        /// threshold halves while already following: visualRadius 800 starts following beyond 40
        /// and stops within 20, so following doesn't flicker at one distance.
        /// </summary>
        public bool ShouldFollowFollowFriend()
        {
            if (this.FollowFriend == null)
            {
                return false;
            }
            if (this.parent.Room.index != this.FollowFriend.Room.index)
            {
                return true;
            }
            if (this.FollowFriend.pos.TileDefined && this.parent.pos.Tile.FloatDist(this.FollowFriend.pos.Tile) > parent.creatureTemplate.visualRadius / (!lastShouldFollowFollowFriend ? 20f : 40f))
            {
                return true;
            }
            return false;
        }
        public override void AbstractBehavior(int time)
        {
            findFriendCounter++;
            if (this.FollowFriend != null)
            {
                // A dead friend is recorded and cleared, then control falls through to the base
                // behavior below.
                if (this.FollowFriend.state.dead)
                {
                    if (!this.State.DeadFriendIDs.Contains(this.FollowFriend.ID))
                    {
                        this.State.DeadFriendIDs.Add(this.FollowFriend.ID);
                    }
					this.FollowFriend = null;
				}
                else
                {
                    // A friend in another room pushes the counter past 2400 so following starts on
                    // this tick.
                    if (findFriendCounter <= 2400 && this.FollowFriend.Room.index != this.parent.Room.index)
                    {
                        findFriendCounter += 2400;
                    }
                    if (findFriendCounter > 2400)
                    {
                        if (this.ShouldFollowFollowFriend())
                        {
                            lastShouldFollowFollowFriend = true;
                            this.followCreature = this.FollowFriend;
                            this.MoveWithCreature(FollowFriend, false);
                        }
                        else
                        {
                            lastShouldFollowFollowFriend = false;
                            // Reaching the friend restarts the 2400-tick wait before the next
                            // check.
                            findFriendCounter = 0;
                        }
                    }
                    // While a live friend exists, the base behavior is skipped entirely.
                    return;
                }
            }
            else
            {
                // The counter is not reset here, so once past 2400 the world is searched on every
                // tick until a friend is found.
                if (findFriendCounter > 2400)
                {
                    this.FindFollowFriendInWorld();
                }
            }
            if (this.parent.realizedCreature == null)
            {
                base.AbstractBehavior(time);
            }
        }
    }
}
