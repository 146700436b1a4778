/*
 * Runs a weaver creature's decisions each tick, built on the game's ArtificialIntelligence
 * modules. The constructor registers the path finder, creature and item trackers, and a utility
 * comparer. Update then refreshes timers and tracked items. UpdateBehavior picks a Behavior from
 * the module with the highest utility or from what the weaver is holding, and UpdateDestination
 * and UpdateRunspeed act on that choice. Creature relationships come from
 * UpdateDynamicRelationship and item relationships from ObjectRelationship; both are shaped by the
 * SocialMemory kept in WeaverState, and TrackerUsedForEntity routes each object to the module that
 * handles it. Witnessed social events and gift exchanges change that memory, while
 * TravelPreference and the idle and keepaway scoring steer where the path finder goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RWCustom;
using BubbleWeavers.Trackers;
using BubbleWeavers.Objects;
using DevInterface;
using UnityEngine;

namespace BubbleWeavers.Creatures
{
    /// <summary>
    /// Several game AI interfaces are implemented so the base modules call back here: creature
    /// relationships are routed and rebuilt through the IUseARelationshipTracker members, items
    /// through TrackItem and ModuleToTrackItemRelationship, sounds through ReactToNoise and
    /// witnessed interactions through SocialEvent.
    /// </summary>
    public class WeaverAI : ArtificialIntelligence, IUseARelationshipTracker, IAINoiseReaction, IUseItemTracker, ITrackItemRelationships, IReactToSocialEvents
    {
        /// <summary>
        /// Extensible enum of the states UpdateBehavior chooses between. RunSpeedGoal and
        /// UpdateDestination switch on the string value, so a new entry without matching case
        /// labels gets RunSpeedGoal's default and no destination handling.
        /// </summary>
        public class Behavior : ExtEnum<Behavior>
        {
            public Behavior(string value, bool register = false) : base(value, register)
            {
            }

            public static readonly Behavior Idle = new Behavior("Idle", true);

            public static readonly Behavior Flee = new Behavior("Flee", true);

            public static readonly Behavior Hunt = new Behavior("Hunt", true);

            public static readonly Behavior EscapeRain = new Behavior("EscapeRain", true);

            /// <summary>
            /// Set while holding an edible object; CurrentUtility reports 1 for it and
            /// UpdateDestination sends the weaver to its den.
            /// </summary>
            public static readonly Behavior ReturnPrey = new Behavior("ReturnPrey", true);

            public static readonly Behavior GetUnstuck = new Behavior("GetUnstuck", true);

            public static readonly Behavior InvestigateSound = new Behavior("InvestigateSound", true);

            /// <summary>
            /// Chosen when the aggression tracker holds the highest utility. UpdateDestination
            /// handles it exactly as Hunt, and ObjectRelationship pauses item relationships while
            /// it lasts.
            /// </summary>
            public static readonly Behavior AtTheirFuckingLimit = new Behavior("AtTheirFuckingLimit", true);

            /// <summary>
            /// Set by UpdateBehavior only while holding an object the weaver PlaysWith;
            /// PlaytimeBehavior then looks for spots in water.
            /// </summary>
            public static readonly Behavior PlayTime = new Behavior("PlayTime", true);

            /// <summary>
            /// Set when no held item decided the behavior and the abstract AI's
            /// lastShouldFollowFollowFriend is true; the destination then tracks
            /// AbsAI.FollowFriend.
            /// </summary>
            public static readonly Behavior FollowFriend = new Behavior("FollowFriend", true);
        }

        public AbstractPhysicalObject FocusGift;// Refers to the last object given to the weaver by the player.

        // Behaviour
        public Behavior behavior;
        /// <summary>
        /// Copy of behavior taken at the start of UpdateBehavior, so after it runs the two differ
        /// only on the tick the behavior changed. The Idle and PlayTime switches use it to shorten
        /// idlePosCounter.
        /// </summary>
        public Behavior lastBehavior;

        // Debugging
        private DebugDestinationVisualizer debugDestinationVisualizer;

        //
        //  I D L E
        //
        public List<WorldCoordinate> prevIdlePositions;
        /// <summary>
        /// Best candidate idle tile found so far. Each tick a random tile replaces it only if
        /// IdleScore rates the new tile lower, and it becomes idlePos when the idle timer runs out.
        /// </summary>
        public WorldCoordinate tempIdlePos;
        /// <summary>
        /// Tile the weaver rests at in Idle and PlayTime; UpdateDestination resets it to the
        /// current position under any behavior other than Idle, PlayTime, GetUnstuck and
        /// InvestigateSound.
        /// </summary>
        public WorldCoordinate idlePos;
        /// <summary>
        /// Ticks left before a new idle spot is picked; IdleBehavior refills it to 800–1599 and
        /// PlaytimeBehavior to 160–320.
        /// </summary>
        public int idlePosCounter;

        /// <summary>
        /// Set to 30 after each noise reaction and counted down in UpdateTimers; ReactToNoise
        /// ignores any noise whose strength / 50 is below the remaining value.
        /// </summary>
        public int noiseReactionDelay;

        // Behaviour timers
        public int scubaTime;

        /// <summary>
        /// True once PlaytimeBehavior has run since the last IdleBehavior; each method flips it and
        /// treats the flip as a reason to pick a fresh idle spot at once.
        /// </summary>
        public bool playtimeIdle;

        /// <summary>
        /// Grows by 1 to 3 per tick in GetUnstuck; past 720 the weaver heads to a random point and
        /// the timer restarts, and it is zeroed whenever another behavior runs.
        /// </summary>
        public float getUnstuckTimer;

        // DevTools controls
        public WorldCoordinate devtoolsDirection;
        /// <summary>
        /// devtoolsDirection holds a dev-tools target, with the default coordinate meaning none;
        /// this flag turns holding E into a single toggle per press.
        /// </summary>
        public bool lastDevtoolsDirectionPress;

        /// <summary>
        /// Best-scoring standoff point, kept across ticks by KeepawayDestination; Vector2.zero
        /// stands for unset.
        /// </summary>
        public Vector2 keepawayPos;

        // Trackers
        public ItemFoodTracker itemFoodTracker;
        /// <summary>
        /// Kept as fields so the rest of the class can reach them by type;
        /// UpdateTrackedCreaturesAndItems hands them items each tick.
        /// </summary>
        public ItemThreatTracker itemThreatTracker;

        // Readonlys
        public StandardPather Pathfinder => this.pathFinder as StandardPather;
        /// <summary>
        /// Each cast yields null if the realized creature, state or abstract AI is missing or of
        /// another type; methods here dereference Weaver directly, so they assume a realized
        /// weaver.
        /// </summary>
        public Weaver Weaver => this.creature.realizedCreature as Weaver;
        public WeaverState State => this.creature.state as WeaverState;
        public WeaverAbstractAI AbsAI => this.creature.abstractAI as WeaverAbstractAI;

        /// <summary>
        /// Per-creature like, fear and knowledge records that the relationship, social-event and
        /// gift code read and update.
        /// </summary>
        public SocialMemory SocialMemory => this.State.socialMemory;

        #region Utilities

        /// <summary>
        /// Picks one target among the aggression target, the most attractive food item and the most
        /// attractive creature prey by comparing relationship intensities. A missing candidate
        /// yields ObjectRelationship's DoesntTrack result with intensity 0, so it cannot win.
        /// </summary>
        public virtual AbstractPhysicalObject CurrentPrey
        {
            get
            {
                List<float> intensities = new List<float>
                {
                    ObjectRelationship(this.agressionTracker?.AgressionTarget()?.representedCreature).intensity,
                    ObjectRelationship(this.itemFoodTracker?.MostAttractiveItem?.representedItem).intensity,
                    ObjectRelationship(this.preyTracker?.MostAttractivePrey?.representedCreature).intensity,
                };
                // The aggression target wins only if it is strictly above both others. For
                // example, intensities 1.0, 1.0 and 0.5 skip it, and then the item beats the prey
                // because 1.0 > 0.5.
                if (this.agressionTracker?.AgressionTarget()?.representedCreature != null && intensities[0] > intensities[1] && intensities[0] > intensities[2])
                {
                    return this.agressionTracker.AgressionTarget().representedCreature;
                }
                // A tie between the item and the creature prey goes to the creature prey, which
                // may itself be null.
                if (this.itemFoodTracker?.MostAttractiveItem?.representedItem != null && intensities[1] > intensities[2])
                {
                    return this.itemFoodTracker.MostAttractiveItem.representedItem;
                }
                return this.preyTracker?.MostAttractivePrey?.representedCreature;
            }
        }

        /// <summary>
        /// An item threat is chosen only when its intensity is strictly greater than that of the
        /// most threatening creature; otherwise the creature threat, possibly null, is returned.
        /// </summary>
        public virtual AbstractPhysicalObject CurrentThreat
        {
            get
            {
                if (this.itemThreatTracker?.mostThreateningItem?.representedItem != null && ObjectRelationship(this.itemThreatTracker.mostThreateningItem.representedItem).intensity > ObjectRelationship(this.threatTracker?.mostThreateningCreature?.representedCreature).intensity)
                {
                    return this.itemThreatTracker.mostThreateningItem.representedItem;
                }
                return this.threatTracker?.mostThreateningCreature?.representedCreature;
            }
        }

        /// <summary>
        /// Highest module utility clamped to 0..1, or 0 when there is no comparer. ReturnPrey is
        /// pinned to 1, which keeps UpdateBehavior's idle threshold from ending a carry.
        /// </summary>
        public virtual float CurrentUtility
        {
            get
            {
                if (this.behavior == Behavior.ReturnPrey)
                {
                    return 1.0f;
                }
                return Mathf.Clamp01(this.utilityComparer?.HighestUtility() ?? 0.0f);
            }
        }

        /// <summary>
        /// Base speed per behavior, plus up to 0.1 each for an Antagonizes or AgressiveRival prey
        /// and for an Uncomfortable or Afraid threat (intensity / 2 clamped to 0..1), then scaled
        /// by speedBoost. Example: Flee gives 0.6, an Afraid threat of intensity 1 adds 0.05 to
        /// make 0.65, and speedBoost 10 maps to 1.375, giving about 0.894.
        /// </summary>
        public virtual float RunSpeedGoal
        {
            get
            {
                float result;
                switch (this.behavior.value)
                {
                    case "Idle":
                        result = 0.3f;
                        break;
                    case "Hunt":
                        result = 0.5f;
                        break;
                    case "Flee":
                        result = 0.6f;
                        break;
                    case "EscapeRain":
                    case "ReturnPrey":
                        result = 0.7f;
                        break;
                    case "PlayTime":
                        result = 0.4f;
                        break;
                    case "GetUnstuck":
                        // As stuck utility rises from 0 to 1, the goal goes from 0.7 to 1.0.
                        result = 0.7f + 0.3f * this.stuckTracker.Utility();
                        break;
                    case "AtTheirFuckingLimit":
                        result = 0.6f;
                        break;
                    case "InvestigateSound":
                        // Noise utility moves the goal linearly from 0.3 to 0.6.
                        result = Mathf.Lerp(0.3f, 0.6f, this.noiseTracker.Utility());
                        break;
                    default:
                        result = 10f;
                        break;
                }
                if (CurrentPrey != null)
                {
                    CreatureTemplate.Relationship preyRelationship = ObjectRelationship(CurrentPrey);
                    if (preyRelationship.type == CreatureTemplate.Relationship.Type.Antagonizes || preyRelationship.type == CreatureTemplate.Relationship.Type.AgressiveRival)
                    {
                        result += 0.1f * Mathf.Clamp01(preyRelationship.intensity / 2f);
                    }
                }
                if (CurrentThreat != null)
                {
                    CreatureTemplate.Relationship threatRelationship = ObjectRelationship(CurrentThreat);
                    if (threatRelationship.type == CreatureTemplate.Relationship.Type.Uncomfortable || threatRelationship.type == CreatureTemplate.Relationship.Type.Afraid)
                    {
                        result += 0.1f * Mathf.Clamp01(threatRelationship.intensity / 2f);
                    }
                }
                // speedBoost maps linearly from -20..20 onto a 0.25..1.75 multiplier, so 0 would
                // give 1; that case skips the multiply.
                if (this.Weaver.speedBoost != 0)
                {
                    result *= Custom.LerpMap(this.Weaver.speedBoost, -20f, 20f, 0.25f, 1.75f);
                }
                return result;
            }
        }

        /// <summary>
        /// True only in Flee when the current threat is Afraid-typed, was seen within the last 40
        /// ticks and the weaver still has bubbles to spit.
        /// </summary>
        public virtual bool ShouldRunBackwards
        {
            get
            {
                if (this.behavior == Behavior.Flee && ObjectRelationship(this.CurrentThreat).type == CreatureTemplate.Relationship.Type.Afraid && this.ThreatVisual(40) && this.Weaver.bubbles_toSpit > 0) { return true; }
                return false;
            }
        }

        /// <summary>
        /// Step size for temporary fear and like changes in the relationship and social code. It is
        /// the reciprocal of the configured maximum stress time, so 400 gives 0.0025.
        /// </summary>
        public virtual float StressRate { get => 1f/this.Weaver.Params.AI_MaxStressTime; }
        public virtual bool UsesDynamicRelForSpitting { get => this.Weaver.Params.AI_UsesDynamicRelationshipsForSpitting; }
        /// <summary>
        /// Get and lose distances for the PreyTracker. The food item tracker gets 1.5 times each
        /// (18 and 90), and WouldPreferSpittingBubbles reuses the first.
        /// </summary>
        public virtual int SureToGetPreyDistance { get => 12; }
        public virtual int SureToLosePreyDistance { get => 60; }

        /// <summary>
        /// True for the two den-bound behaviors. FearBehavior enlarges its flee distance while this
        /// holds, and TravelPreference stops discouraging drops.
        /// </summary>
        public virtual bool WantToHeadHome
        {
            get
            {
                if (this.behavior == Behavior.ReturnPrey || this.behavior == Behavior.EscapeRain) { return true; }
                return false;
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Registers the AI modules, which must happen in order. RelationshipTracker and
        /// NoiseTracker are handed this.tracker, so the Tracker module is added before them, and
        /// UtilityComparer comes after every module it compares. Assigning Weaver.AI first needs
        /// the creature to be realized as a Weaver. The local value 640 is the give-up time shared
        /// by both prey trackers.
        /// </summary>
        public WeaverAI(AbstractCreature absBW, World world) : base(absBW, world)
        {
            // Initialise states
            Weaver.AI = this;

            // Tracker values
            int giveUpOnUnreachablePrey = 640;

            // Trackers
            AddModule(new StandardPather(this, world, this.creature));
            // Raises how many accessibility and path steps the pather processes per frame.
            this.pathFinder.accessibilityStepsPerFrame = 40;
            this.pathFinder.stepsPerFrame = 20;
            AddModule(new Tracker(this, 10, 10, -1, 0.5f, 5, 5, 10));
            AddModule(new PreyTracker(this, 4, 1.25f, SureToGetPreyDistance, SureToLosePreyDistance, 0.6f));
            AddModule(new ThreatTracker(this, 3));
            AddModule(new RelationshipTracker(this, this.tracker));
            this.preyTracker.giveUpOnUnreachablePrey = giveUpOnUnreachablePrey;
            
            AddModule(new ImprovedItemTracker(this, 10, 6, 1000, 35, false));
            // Food items use 1.5 times the creature prey's get and lose distances.
            this.itemFoodTracker = new ItemFoodTracker(this, 4, 2f, SureToGetPreyDistance * 1.5f, SureToLosePreyDistance * 1.5f, 1 / 800f);
            this.itemThreatTracker = new ItemThreatTracker(this, 3);

            AddModule(this.itemFoodTracker);
            AddModule(this.itemThreatTracker);
            
            // Same 640-tick give-up value as the creature prey tracker, set after construction.
            this.itemFoodTracker.giveUpOnUnreachablePrey = giveUpOnUnreachablePrey;

            AddModule(new NoiseTracker(this, this.tracker));
            AddModule(new RainTracker(this));
            AddModule(new DenFinder(this, this.creature));
            AddModule(new StuckTracker(this, true, false));
            // Counter bounds for the StuckTracker, whose utility drives GetUnstuck.
            this.stuckTracker.minStuckCounter = 400;
            this.stuckTracker.maxStuckCounter = 800;
            AddModule(new AgressionTracker(this, 0f, 0f));

            AddModule(new UtilityComparer(this));
            // Each tracker competes in HighestUtilityModule with its weight and exponent
            // arguments. The aggression tracker's weight of 2 is the largest and the stuck
            // tracker's 0.3 the smallest, and Update rewrites the stuck weight every tick.
            this.utilityComparer.AddComparedModule(this.preyTracker, null, 0.8f, 1.1f);
            this.utilityComparer.AddComparedModule(this.itemFoodTracker, null, 0.9f, 1.25f);
            this.utilityComparer.AddComparedModule(this.threatTracker, null, 1.1f, 1.15f);
            this.utilityComparer.AddComparedModule(this.itemThreatTracker, null, 0.9f, 1.1f);
            this.utilityComparer.AddComparedModule(this.rainTracker, null, 1f, 1.1f);
            this.utilityComparer.AddComparedModule(this.stuckTracker, null, 0.3f, 1.05f);
            this.utilityComparer.AddComparedModule(this.noiseTracker, null, 0.5f, 1.15f);
            this.utilityComparer.AddComparedModule(this.agressionTracker, null, 2f, 1.25f);

            // Both start as Idle so the first UpdateBehavior sees no change.
            this.behavior = Behavior.Idle;
            this.lastBehavior = Behavior.Idle;

            // History of up to nine recent idle spots, which IdleScore penalises so the weaver
            // does not keep returning to them.
            this.prevIdlePositions = new List<WorldCoordinate>();
        }
        #endregion

        #region Update
        /// <summary>
        /// Runs the tick in a fixed order: base modules, then timers, tracked items, behavior
        /// choice, destination and run speed, because destination and speed read the behavior
        /// chosen this tick. Before that, walkPastPointOfNoReturn is allowed when stranded, when no
        /// den is known, when the den cannot be returned from, or when threat utility exceeds 0.95.
        /// </summary>
        public override void Update()
        {
            // The bubble weaver should completely fucking ignore everything if in flee behaviour unless it is in a heavy ai room.
            if (this.behavior == Behavior.Flee && !RainWorldGame.RequestHeavyAi(this.Weaver)) { return; }
            base.Update();
            #region Room.None

            // Without a room none of the room-based steps can run, so the tick ends after the
            // module update.
            if (this.Weaver.room == null) { return; }
            #endregion Room.None
            #region DevTools

            // Dev tools only: while E is held with the camera in this room, the first tick of each
            // press toggles the target between off and the room tile under the mouse.
            if (this.Weaver.room.game.devToolsActive && Input.GetKey("e") && this.Weaver.room.game.cameras[0].room == this.Weaver.room)
            {
                if (!this.lastDevtoolsDirectionPress)
                {
                    // The mouse position is in screen space, so the camera position is added to
                    // turn it into room coordinates.
                    this.devtoolsDirection = (this.devtoolsDirection != default(WorldCoordinate)) ? default(WorldCoordinate) : this.Weaver.room.GetWorldCoordinate((Vector2)Futile.mousePosition + this.Weaver.room.game.cameras[0].pos);
                    this.lastDevtoolsDirectionPress = true;
                }
            }
            else
            {
                this.lastDevtoolsDirectionPress = false;
            }
            if (this.debugDestinationVisualizer != null)
            {
                this.debugDestinationVisualizer.Update();
            }
            #endregion
            
            // Setup pather
            this.Pathfinder.walkPastPointOfNoReturn = stranded || !base.denFinder.GetDenPosition().HasValue || !this.pathFinder.CoordinatePossibleToGetBackFrom(base.denFinder.GetDenPosition().Value) || this.threatTracker.Utility() > 0.95f;
            // The stuck tracker's weight is zeroed while inputWithDiagonals is set and is
            // otherwise the 0.3 given in the constructor.
            this.utilityComparer.GetUtilityTracker(this.stuckTracker).weight = ((this.Weaver.inputWithDiagonals != null) ? 0f : 0.3f);

            // Setup noise sensitivity
            if (base.noiseTracker != null)
            {
                // Hearing is recomputed every tick from stress, posture and shield state.
                this.noiseTracker.hearingSkill = this.UpdateHearing();
            }
            this.UpdateTimers();
            this.UpdateTrackedCreaturesAndItems();
            this.UpdateBehavior();
            // The destination is left alone while inputWithDiagonals is set.
            if (this.Weaver.inputWithDiagonals == null)
            {
                this.UpdateDestination();
            }
            this.UpdateRunspeed();
        }
        /// <summary>
        /// scubaTime counts consecutive ticks fully under water and resets only once the weaver is
        /// fully out, so partial submersion keeps the count unchanged.
        /// </summary>
        public virtual void UpdateTimers()
        {
            if (this.Weaver.Submersion == 1f)
            {
                this.scubaTime++;
            }
            else if (this.Weaver.Submersion == 0f && this.scubaTime > 0)
            {
                this.scubaTime = 0;
            }
            // Counts the noise cooldown down to 0; see ReactToNoise.
            if (this.noiseReactionDelay > 0)
            {
                this.noiseReactionDelay--;
            }
        }

        //
        //  B E H A V I O U R S
        //

        public virtual void UpdateBehavior()
        {
            // Chooses the behavior from the module with the highest utility, then lets a held item
            // or the follow-friend flag override it, except during Flee and EscapeRain.
            // lastBehavior is saved first so it holds the previous tick's value throughout.
            this.lastBehavior = this.behavior;
            // A dev-tools target forces Idle and skips module selection entirely.
            if (this.devtoolsDirection != default(WorldCoordinate))
            {
                this.behavior = Behavior.Idle;
            }
            else
            {
                this.AbsAI.AbstractBehavior(1);
                AIModule highestUtilityModule = this.utilityComparer.HighestUtilityModule();
                // CurrentUtility still sees the behavior left from the previous tick, so after
                // ReturnPrey it returns 1 and the Idle branch cannot be taken. An aggression
                // tracker on top with any positive utility wins before the 0.05 idle threshold is
                // checked.
                if (this.CurrentUtility > 0f && highestUtilityModule != null && highestUtilityModule is AgressionTracker)
                {
                    this.behavior = Behavior.AtTheirFuckingLimit;
                }
                else if (this.CurrentUtility < 0.05f)
                {
                    // Leaving PlayTime for Idle caps the remaining idle timer at 240 ticks, so a
                    // new spot is picked within that time instead of after up to 1599.
                    if (this.lastBehavior == Behavior.PlayTime && this.idlePosCounter > 240)
                    {
                        this.idlePosCounter = 240;
                    }
                    this.behavior = Behavior.Idle;
                }
                else if (highestUtilityModule != null)
                {
                    // Maps the winning module type to a behavior; the creature and item versions
                    // of threat and of food share one behavior each.
                    if (highestUtilityModule is ThreatTracker || highestUtilityModule is ItemThreatTracker)
                    {
                        this.behavior = Behavior.Flee;
                    }
                    else if (highestUtilityModule is RainTracker)
                    {
                        this.behavior = Behavior.EscapeRain;
                    }
                    else if (highestUtilityModule is PreyTracker || highestUtilityModule is ItemFoodTracker)
                    {
                        this.behavior = Behavior.Hunt;
                    }
                    else if (highestUtilityModule is NoiseTracker)
                    {
                        this.behavior = Behavior.InvestigateSound;
                    }
                    else if (highestUtilityModule is StuckTracker)
                    {
                        this.behavior = Behavior.GetUnstuck;
                    }
                }
                // Held items and the follow-friend flag can override any behavior except Flee and
                // EscapeRain.
                if (this.behavior != Behavior.Flee && this.behavior != Behavior.EscapeRain)
                {
                    bool behaviorSetByHeldItem = false;
                    // WantsToGrab on the held object decides whether it is worth keeping; a
                    // PlaysWith object then means PlayTime and an edible one ReturnPrey.
                    if (this.WantsToGrab(this.Weaver.Grip?.grabbed?.abstractPhysicalObject))
                    {
                        AbstractPhysicalObject absobj = this.Weaver.Grip.grabbed.abstractPhysicalObject;
                        if (this.ObjectRelationship(absobj).type == CreatureTemplate.Relationship.Type.PlaysWith)
                        {
                            // Entering PlayTime from Idle caps the idle timer at 240, mirroring
                            // the opposite switch.
                            if (this.lastBehavior == Behavior.Idle && this.idlePosCounter > 240)
                            {
                                this.idlePosCounter = 240;
                            }
                            this.behavior = Behavior.PlayTime;
                            behaviorSetByHeldItem = true;
                        }
                        else if (this.IsEntityFood(absobj))
                        {
                            this.behavior = Behavior.ReturnPrey;
                            behaviorSetByHeldItem = true;
                        }
                    }
                    // FollowFriend applies only when no held item has set the behavior.
                    if (!behaviorSetByHeldItem && this.AbsAI.lastShouldFollowFollowFriend)
                    {
                        this.behavior = Behavior.FollowFriend;
                    }
                }
            }
            
        }

        //
        //  D E S T I N A T I O N S
        //

        public virtual void UpdateDestination()
        {
            // Sends the destination for the current behavior to the abstract AI. Outside Idle,
            // PlayTime, GetUnstuck and InvestigateSound the idle spot follows the creature, so a
            // later Idle starts from where the weaver is.
            if (this.behavior != Behavior.Idle && this.behavior != Behavior.PlayTime && this.behavior != Behavior.GetUnstuck && this.behavior != Behavior.InvestigateSound)
            {
                this.idlePos = this.creature.pos;
            }
            // The unstuck timer only builds up across consecutive GetUnstuck ticks.
            if (this.getUnstuckTimer > 0f && this.behavior != Behavior.GetUnstuck)
            {
                this.getUnstuckTimer = 0f;
            }
            if (this.devtoolsDirection != default(WorldCoordinate))
            {
                this.AbsAI.SetDestination(this.devtoolsDirection);
            }
            switch (this.behavior.value)
            {
                case "Idle":
                    this.IdleBehavior();
                    break;
                case "Hunt":
                    // Creatures held as AgressiveRival are circled from a standoff point rather
                    // than chased; see KeepawayDestination.
                    if (this.WantsToPlayKeepaway(this.CurrentPrey))
                    {
                        this.KeepawayDestination(this.CurrentPrey);
                        return;
                    }
                    this.HuntingDestination();
                    // Attacks only when the prey is realized in the same room and
                    // Weaver.WantsToAttack agrees.
                    if (this.CurrentPrey?.realizedObject?.room != null && this.CurrentPrey.realizedObject.room == this.Weaver.room && this.Weaver.WantsToAttack)
                    {
                        this.HuntingBehavior(this.CurrentPrey.realizedObject);
                        return;
                    }
                    break;
                case "Flee":
                    this.FearBehavior();
                    break;
                case "EscapeRain":
                case "ReturnPrey":
                    // Both den-bound behaviors head for the den; if none is known and the den
                    // finder reports NoAccessible, they fall back to idling.
                    if (this.denFinder.GetDenPosition() != null)
                    {
                        this.AbsAI.SetDestination(this.denFinder.GetDenPosition().Value);
                        return;
                    }
                    if (this.denFinder.status == NodeFinder.Status.NoAccessible)
                    {
                        this.IdleBehavior();
                        return;
                    }
                    break;
                case "PlayTime":
                    this.PlaytimeBehavior();
                    break;
                case "GetUnstuck":
                    // Utility is clamped to 0..1, so the timer grows 1 to 3 per tick and passes
                    // 720 after 240 to 720 ticks; the weaver is then sent 100 units from its
                    // bubble in a random direction.
                    this.getUnstuckTimer += 1f + this.CurrentUtility * 2f;
                    if (this.getUnstuckTimer > 720f)
                    {
                        this.getUnstuckTimer = 0f;
                        this.AbsAI.SetDestination(this.Weaver.room.GetWorldCoordinate(this.Weaver.Bubble.pos + Custom.RNV() * 100f));
                        return;
                    }
                    break;
                case "AtTheirFuckingLimit":
                    if (this.WantsToPlayKeepaway(this.CurrentPrey))
                    {
                        this.KeepawayDestination(this.CurrentPrey);
                        return;
                    }
                    this.HuntingDestination();
                    if (this.CurrentPrey?.realizedObject?.room != null && this.CurrentPrey.realizedObject.room == this.Weaver.room && this.Weaver.WantsToAttack)
                    {
                        this.HuntingBehavior(this.CurrentPrey.realizedObject);
                        return;
                    }
                    break;
                case "InvestigateSound":
                    // A remembered sound source is walked to first; once the mysterious-noise
                    // level is 0 or less, the weaver idles.
                    if (this.noiseTracker.soundToExamine != null)
                    {
                        this.AbsAI.SetDestination(this.noiseTracker.ExaminePos);
                        return;
                    }
                    if (this.noiseTracker.mysteriousNoises <= 0f)
                    {
                        this.IdleBehavior();
                        return;
                    }
                    break;
                case "FollowFriend":
                    // In the same room the friend's exact position is used; otherwise WashTileData
                    // is applied to its coordinate first.
                    if (this.AbsAI.FollowFriend != null) { this.AbsAI.SetDestination(this.AbsAI.FollowFriend.Room == this.creature.Room ? this.AbsAI.FollowFriend.pos : this.AbsAI.FollowFriend.pos.WashTileData()); }
                    break;
            }
        }

        //
        // U P D A T E   T R A C K E R S
        //

        public virtual void UpdateTrackedCreaturesAndItems()
        {
            // With More Slugcats active, a living player licking the weaver is marked seen every
            // tick, and temporary fear toward them moves 1% of the way to 1.
            if (ModManager.MSC && this.Weaver.LickedByPlayer != null && !this.Weaver.LickedByPlayer.dead)
            {
                this.tracker.SeeCreature(this.Weaver.LickedByPlayer.abstractCreature);
                SocialMemory.Relationship lickerRelationship = this.SocialMemory.GetOrInitiateRelationship(this.Weaver.LickedByPlayer.abstractCreature.ID);
                lickerRelationship.tempFear = Mathf.Lerp(lickerRelationship.tempFear, 1f, 0.01f);
            }
            // Walks the items from last to first and hands each to the module TrackerUsedForEntity
            // picks; items routed to neither item module are skipped.
            for (int i = this.itemTracker.ItemCount - 1; i >= 0; i--)
            {
                ItemTracker.ItemRepresentation itemRep = this.itemTracker.GetRep(i);
                if (itemRep == null)
                {
                    continue;
                }
                AIModule aimodule = this.TrackerUsedForEntity(itemRep.representedItem);
                if (aimodule != null)
                {
                    if (aimodule is ItemFoodTracker)
                    {
                        (aimodule as ItemFoodTracker).AddFood(itemRep);
                    }
                    else if (aimodule is ItemThreatTracker)
                    {
                        (aimodule as ItemThreatTracker).AddThreatItem(itemRep);
                    }
                }
            }
            // FocusGift is dropped once it has gone unseen too long. A creature is dropped when
            // untracked or unseen for more than 400 ticks (800 if dead). An item is dropped when
            // unrealized, untracked or unseen for more than 800 ticks.
            if (this.FocusGift != null)
            {
                AbstractCreature abstractCreature = this.FocusGift as AbstractCreature;
                if (abstractCreature != null)
                {
                    Tracker.CreatureRepresentation creatureRepresentation = this.tracker.RepresentationForCreature(abstractCreature, false);
                    if (creatureRepresentation == null || creatureRepresentation.TicksSinceSeen > (abstractCreature.state.dead ? 800 : 400))
                    {
                        this.FocusGift = null;
                        return;
                    }
                }
                else
                {
                    if (this.FocusGift.realizedObject == null)
                    {
                        this.FocusGift = null;
                        return;
                    }
                    ItemTracker.ItemRepresentation itemRepresentation = this.itemTracker.RepresentationForObject(this.FocusGift.realizedObject, false);
                    if (itemRepresentation == null || itemRepresentation.TicksSinceSeen > 800)
                    {
                        this.FocusGift = null;
                    }
                }
            }
        }

        //
        // U P D A T E   R U N S P E E D 
        //

        public virtual void UpdateRunspeed()
        {
            // Eases runSpeed toward RunSpeedGoal with Custom.LerpAndTick, using a 0.02 blend plus
            // a step of at most 0.1 per tick.
            this.Weaver.runSpeed = Custom.LerpAndTick(this.Weaver.runSpeed, this.RunSpeedGoal, 0.02f, 0.1f);
        }

        //
        // H A N D L E   B E H A V I O U R S 
        //

        // Idle Behaviour
        public virtual void IdleBehavior()
        {
            // Samples one random tile per tick and keeps it if it beats tempIdlePos, then walks to
            // idlePos. tempIdlePos is promoted when the timer expires, when PlayTime has just
            // ended, or when idlePos is unset or undefined. Nothing happens while the abstract AI
            // wants to migrate.
            bool endedPlaytime = false;
            if (this.playtimeIdle)
            {
                this.playtimeIdle = false;
                endedPlaytime = true;
            }
            if (!this.AbsAI.WantToMigrate)
            {
                // Decrement timer
                this.idlePosCounter--;

                // Calculate a potential idle position
                WorldCoordinate test = new WorldCoordinate
                {
                    room = this.Weaver.room.abstractRoom.index,
                    abstractNode = -1
                };
                // Integer Random.Range excludes its upper bound, and the lowest tenth of the rows
                // is skipped; a room 50 tiles high gives y from 5 to 49.
                test.x = UnityEngine.Random.Range(0, Weaver.room.TileWidth);
                test.y = UnityEngine.Random.Range((int)(Weaver.room.TileHeight * 0.1f), Weaver.room.TileHeight);
                if (this.IsIdleSpotDesirable(test))
                {
                    this.tempIdlePos = test;
                }
                // idlePos is only followed when it is set to a defined tile.
                if (this.idlePos != default(WorldCoordinate) && this.idlePos.TileDefined)
                {
                    this.AbsAI.SetDestination(this.idlePos);
                }
                // Investigating within Manhattan distance 3 of the idle spot burns five timer
                // ticks per tick, so the weaver moves on sooner.
                if (this.behavior == Behavior.InvestigateSound && Custom.ManhattanDistance(creature.pos, idlePos) < 3)
                {
                    this.idlePosCounter -= 4;
                }
                // Go to the idle position if the timer expires or if we're in a bad spot
                if (endedPlaytime || this.idlePosCounter < 1 || this.idlePos == default(WorldCoordinate) || !this.idlePos.TileDefined || (!this.IsIdleSpotDesirable(this.idlePos) && this.IsIdleSpotDesirable(this.tempIdlePos)))
                {
                    // Reset the idle timer
                    this.idlePosCounter = UnityEngine.Random.Range(800, 1600);
                    // Record idle spot list
                    this.prevIdlePositions.Add(this.idlePos);
                    // The history holds the nine most recent spots, dropping the oldest first.
                    if (this.prevIdlePositions.Count > 9)
                    {
                        this.prevIdlePositions.RemoveAt(0);
                    }

                    // tempIdlePos restarts from a fresh random tile in this room with the same row
                    // range, so the next comparisons run against a new candidate.
                    this.idlePos = this.tempIdlePos;
                    this.tempIdlePos = new WorldCoordinate(0, 0, 0, -1);
                    this.tempIdlePos.room = this.Weaver.room.abstractRoom.index;
                    this.tempIdlePos.x = UnityEngine.Random.Range(0, Weaver.room.TileWidth);
                    this.tempIdlePos.y = UnityEngine.Random.Range((int)(Weaver.room.TileHeight * 0.1f), Weaver.room.TileHeight);
                }
            }
        }

        // Hunting Behaviour
        //
        // D E S T I N A T I O N S
        //

        public virtual void HuntingDestination()
        {
            // Targets the best-guess position from whichever of the aggression, prey or food
            // trackers has the highest utility. If none applies, the coordinate stays default and
            // no destination is set.
            WorldCoordinate prey = default(WorldCoordinate);
            if (this.utilityComparer.HighestUtilityModule() is AgressionTracker && this.agressionTracker.AgressionTarget() != null)
            {
                prey = this.agressionTracker.AgressionTarget().BestGuessForPosition();
            }
            else if (this.utilityComparer.HighestUtilityModule() is PreyTracker && this.preyTracker.MostAttractivePrey != null)
            {
                prey = this.preyTracker.MostAttractivePrey.BestGuessForPosition();
            }
            else if (this.utilityComparer.HighestUtilityModule() is ItemFoodTracker && this.itemFoodTracker.MostAttractiveItem != null)
            {
                prey = this.itemFoodTracker.MostAttractiveItem.BestGuessForPosition();
            }
            if (prey != default(WorldCoordinate)) this.AbsAI.SetDestination(prey);
        }

        //
        // B E H A V I O U R S
        //

        public virtual void HuntingBehavior(PhysicalObject prey)
        {
            // Acts only with visual contact to the prey's main body chunk. It spits when
            // WouldPreferSpittingBubbles allows and the body faces the target (dot above 0.2,
            // within about 78 degrees), and jumps under the same facing test. If it is willing to
            // jump but facing away, head and back velocities are pushed to turn it toward the
            // target.
            BodyChunk targetChunk = this.Weaver.MainBodyChunkOfObject(prey);
            if (this.VisualContact(targetChunk) == false) { return; }
            Vector2 targetPos = targetChunk.pos;
            if (this.WouldPreferSpittingBubbles(prey, targetPos))
            {
                Vector2 directionTo = Custom.DirVec(this.Weaver.Head.pos, targetPos);
                CreatureTemplate.Relationship preyRelationship = this.ObjectRelationship(this.CurrentPrey);
                // Number of bubbles per spit, 1 to 3. Intensity above 1 is first reduced by 1, so
                // 1.5 gives Lerp(1,4,0.5)=2.5, truncated to 2. An intensity of exactly 1 or 2 would
                // give 4, so the count is held at 3.
                float spit = Mathf.Min(3, (int)Mathf.Lerp(1, 4, (preyRelationship.intensity - (preyRelationship.intensity > 1f ? 1 : 0))));
                if (Vector2.Dot(directionTo, Weaver.BodyDir) > 0.2f)
                {
                    Weaver.InitiateSpit((int)spit, targetChunk);
                }
            }
            if (this.WillingToJump(targetPos))
            {
                if (Vector2.Dot(Custom.DirVec(this.Weaver.Head.pos, targetPos), this.Weaver.BodyDir) > 0.2f)
                {
                    Weaver.InitiateJump(targetPos);
                }
                else
                {
                    this.Weaver.Head.vel += Custom.DirVec(this.Weaver.Head.pos, targetPos);
                    this.Weaver.Back.vel -= Custom.DirVec(this.Weaver.Back.pos, targetPos);
                }
            }
        }

        /// <summary>
        /// True only for creatures whose dynamic relationship is AgressiveRival; items never
        /// qualify.
        /// </summary>
        public virtual bool WantsToPlayKeepaway(AbstractPhysicalObject obj)
        {
            AbstractCreature abstractCreature = obj as AbstractCreature;
            if (abstractCreature != null)
            {
                if (this.ObjectRelationship(abstractCreature).type == CreatureTemplate.Relationship.Type.AgressiveRival)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps a standoff point scored by KeepawayPosScore. Each tick one candidate is tried:
        /// half the visual radius from the bubble, directly away from the target, plus a random
        /// offset of up to a quarter radius. It replaces keepawayPos only if it scores lower. The
        /// weaver attacks once within 75 units of the point and in the target's room.
        /// </summary>
        public virtual void KeepawayDestination(AbstractPhysicalObject obj)
        {
            if (obj.realizedObject == null) return;
            Vector2 targetPos = this.Weaver.MainBodyChunkOfObject(obj.realizedObject).pos;
            Vector2 test = this.Weaver.Bubble.pos + Custom.DirVec(targetPos, this.Weaver.Bubble.pos) * (this.Weaver.Template.visualRadius / 2) + Custom.RNV() * (this.Weaver.Template.visualRadius / 4) * UnityEngine.Random.value;
            if (this.KeepawayPosScore(test, targetPos) < this.KeepawayPosScore(this.keepawayPos, targetPos))
            {
                this.keepawayPos = test;
            }
            else if (this.keepawayPos == default(Vector2))
            {
                this.keepawayPos = this.Weaver.Bubble.pos;
            }
            this.AbsAI.SetDestination(this.Weaver.room.GetWorldCoordinate(this.keepawayPos));
            PhysicalObject realizedObject = obj.realizedObject;
            if (Custom.DistLess(this.Weaver.Bubble.pos, this.keepawayPos, 75f) && realizedObject.room != null && realizedObject.room == this.Weaver.room && this.Weaver.WantsToAttack)
            {
                this.HuntingBehavior(realizedObject);
            }
        }

        /// <summary>
        /// Lower is better; a point that is unreachable, out of the target's sight or untraversable
        /// scores float.MaxValue. The first term favours standing 200 units from the target: 150 or
        /// 250 units add 50, and 200 adds nothing.
        /// </summary>
        public virtual float KeepawayPosScore(Vector2 test, Vector2 targetPos)
        {
            WorldCoordinate testCoord = this.Weaver.room.GetWorldCoordinate(test);
            if (!this.Pathfinder.CoordinateReachableAndGetbackable(testCoord) || !this.Weaver.room.VisualContact(test, targetPos) || !this.Weaver.CanTraverseOverTile(test))
            {
                return float.MaxValue;
            }
            float score = Mathf.Abs(200f - Vector2.Distance(test, targetPos));
            // Distance from the weaver adds a fifth of itself, so a point 100 units away adds 20.
            score += Vector2.Distance(test, this.Weaver.Bubble.pos) / 5f;
            if (!this.PointIsSubmerged(test))
            {
                score -= this.Weaver.DistToNearbyClimbableTerrain(test) * 25f;
            }
            else
            {
                score -= 50f;
            }
            // Enclosed tiles add 100 and tiles outside the room bounds add 1000.
            if (this.TileInEnclosedArea(testCoord.Tile))
            {
                score += 100f;
            }
            if (!this.Weaver.room.IsPositionInsideBoundries(testCoord.Tile))
            {
                score += 1000f;
            }
            return score;
        }

        /// <summary>
        /// Only living creature targets qualify. Spitting is also refused when the head is in a
        /// corridor, or when the target position or the target's main chunk is in a narrow space.
        /// </summary>
        public virtual bool WouldPreferSpittingBubbles(PhysicalObject target, Vector2 targetPos)
        {
            if (!(target is Creature) || (target as Creature).dead) return false;
            if (!(this.Weaver.room != null && this.Weaver.room.aimap.getAItile(this.Weaver.Head.pos).acc != AItile.Accessibility.Corridor && !this.Weaver.room.aimap.getAItile(targetPos).narrowSpace) || this.Weaver.room.aimap.getAItile(this.Weaver.MainBodyChunkOfObject(target).pos).narrowSpace) { return false; }
            float termdist = SureToGetPreyDistance;
            // Blends the horizontal gap 15% toward 12, then maps 0..12 onto a required distance of
            // 6..12. A target straight above (gap 0) gives 1.8 and a threshold of 6.9, so bubble
            // and target must be more than 6.9 units apart.
            float biasedXDist = Mathf.Lerp(Mathf.Abs(this.Weaver.Bubble.pos.x - targetPos.x), termdist, 0.15f);
            // Also needs a ready spit and no charging jump. A regenerating shield must have final
            // size above 0.5, and stress toward the prey is needed when the parameters require
            // annoyance.
            bool canSpit = this.Weaver.CanSpit && this.Weaver.jump_charge <= 0f && (!this.Weaver.shield_CanRegen || this.Weaver.Shield_FinalSize > 0.5f) && (!this.Weaver.Params.Bubbles_MustBeAnnoyedToUse || this.StressedOutWith(this.CurrentPrey)) && Vector2.Distance(this.Weaver.Bubble.pos, targetPos) > Custom.LerpMap(biasedXDist, 0f, termdist, termdist / 2f, termdist);
            return canSpit;
        }

        /// <summary>
        /// Checks a take-off point 30 units behind the back, away from the target; it must be
        /// solid, accessible without hanging over air, or within 3 of climbable terrain. Also
        /// requires a ready jump, no bubble charge, line of sight from the back, no corridor at the
        /// head and, if configured, stress toward the current prey.
        /// </summary>
        public virtual bool WillingToJump(Vector2 targetPos)
        {
            Vector2 testJumpPos = this.Weaver.Back.pos - Custom.DirVec(this.Weaver.Back.pos, targetPos) * 30f;
            return this.Weaver.CanJump && this.Weaver.bubble_charge <= 0f && this.Weaver.room.VisualContact(this.Weaver.Back.pos, targetPos) && this.Weaver.room.aimap.getAItile(this.Weaver.Head.pos).acc != AItile.Accessibility.Corridor && (!this.Weaver.Params.Jump_MustBeAnnoyedToUse || this.StressedOutWith(this.CurrentPrey)) && (this.Weaver.room.GetTile(testJumpPos).Solid || this.Weaver.TileAccessibleAndNotOverAir(testJumpPos, Weaver.Template) || this.Weaver.DistToNearbyClimbableTerrain(testJumpPos) <= 3);
        }

        // Fear Behaviour
        public virtual void FearBehavior()
        {
            // Flees from CurrentThreat through the creature or item threat tracker's FleeTo, with
            // a preferred distance derived from the relationship intensity.
            if (CurrentThreat == null) { return; }
            var rel = ObjectRelationship(CurrentThreat);
            var staticRel = GetStaticRelationshipForObject(CurrentThreat);
            if (rel.intensity <= 0) { return; }
            // Keep-distance mode applies to Afraid, and to StayOutOfWay only when the dynamic
            // relationship raised it from a different static type, as UpdateDynamicRelationship
            // does for rivals.
            bool runAndKeepDistance = rel.type == CreatureTemplate.Relationship.Type.Afraid || (rel.type == CreatureTemplate.Relationship.Type.StayOutOfWay && staticRel.type != CreatureTemplate.Relationship.Type.StayOutOfWay);
            // Intensity 0..2 is halved and raised to the power 0.75 before mapping onto 10..100.
            // Intensity 1 gives 0.5^0.75 ≈ 0.595 and 63; Afraid or Uncomfortable then adds half
            // using integer division, making 94.
            int distancePreference = (int)Mathf.Lerp(10, 100, Mathf.Pow(rel.intensity/2, 0.75f));
            if (rel.type == CreatureTemplate.Relationship.Type.Afraid || rel.type == CreatureTemplate.Relationship.Type.Uncomfortable)
            {
                distancePreference += distancePreference / 2;
            }
            // Den-bound behaviors add another half, and the same flag is passed on to FleeTo.
            if (WantToHeadHome)
            {
                distancePreference += distancePreference / 2;
            }
            if (this.CurrentThreat is AbstractCreature)
            {
                if (this.threatTracker.mostThreateningCreature != null)
                {
                    this.AbsAI.SetDestination(this.threatTracker.FleeTo(this.creature.pos, 5, distancePreference, runAndKeepDistance, WantToHeadHome));
                }
            }
            else
            {
                if (this.itemThreatTracker.mostThreateningItem != null)
                {
                    this.AbsAI.SetDestination(this.itemThreatTracker.FleeTo(this.creature.pos, 5, distancePreference, runAndKeepDistance, WantToHeadHome));
                }
            }

        }

        /// <summary>
        /// Idle variant used while holding a toy. In a room with safe water it samples tiles below
        /// the surface (above it if the water is inverted) and keeps only submerged ones. In a room
        /// without safe water, outside single-room worlds, it asks the abstract AI for a more
        /// attractive neighbouring room instead of walking to idlePos. Spots change every 160 to
        /// 320 ticks.
        /// </summary>
        public virtual void PlaytimeBehavior()
        {
            bool startedPlaytime = false;
            // The first call after entering PlayTime sets playtimeIdle, which forces an immediate
            // new spot; IdleBehavior clears it.
            if (!this.playtimeIdle && this.behavior == Behavior.PlayTime)
            {
                this.playtimeIdle = true;
                startedPlaytime = true;
            }
            if (this.AbsAI.WantToMigrate == true) return;
            // Decrement idle position timer
            this.idlePosCounter--;
            bool seekNeighborRoom = false;

            // Calculate idle position
            WorldCoordinate test = new WorldCoordinate
            {
                room = this.Weaver.room.abstractRoom.index,
                x = UnityEngine.Random.Range(0, Weaver.room.TileWidth),
                y = UnityEngine.Random.Range((int)(Weaver.room.TileHeight * 0.1f), Weaver.room.TileHeight),
                abstractNode = -1
            };

            if (this.Weaver.RoomHasSafeWater)
            {
                // Water height is sampled at a random x and converted to a tile row by dividing by
                // 20. A level of 300 gives row 15, and a non-inverted room then draws y from a
                // tenth of the height up to row 13.
                int tileY = (int)(Weaver.room.FloatWaterLevel(UnityEngine.Random.Range(0f, Weaver.room.PixelWidth)) / 20f);
                tileY = !Weaver.room.waterInverted ? UnityEngine.Random.Range((int)(Weaver.room.TileHeight * 0.1f), tileY - 1) : UnityEngine.Random.Range(tileY + 1, Weaver.room.TileHeight);
                test.y = tileY;
            }
            else if (!this.creature.world.singleRoomWorld)
            {
                seekNeighborRoom = true;
            }
            // Candidates must also be submerged at the tile centre.
            if (this.IsIdleSpotDesirable(test) && PointIsSubmerged(Weaver.room.MiddleOfTile(test)))
            {
                this.tempIdlePos = test;
            }
            if (seekNeighborRoom)
            {
                AbsAI.MoveToMoreAttractiveNeighborRoom();
            } else if (this.idlePos != default(WorldCoordinate) && this.idlePos.TileDefined)
            {
                this.AbsAI.SetDestination(this.idlePos);
            }

            // Go to the idle position if the timer expires or if we're in a bad spot
            if (startedPlaytime || this.idlePosCounter < 1 || this.idlePos == default(WorldCoordinate) || !this.idlePos.TileDefined || (!this.IsIdleSpotDesirable(this.idlePos) && this.IsIdleSpotDesirable(this.tempIdlePos)))
            {
                // Reset the idle timer
                this.idlePosCounter = UnityEngine.Random.Range(160, 321);
                // Record idle spot list
                this.prevIdlePositions.Add(this.idlePos);
                if (this.prevIdlePositions.Count > 9)
                {
                    this.prevIdlePositions.RemoveAt(0);
                }

                this.idlePos = this.tempIdlePos;
                this.tempIdlePos = new WorldCoordinate(0, 0, 0, -1);
                this.tempIdlePos.room = Weaver.room.abstractRoom.index;
                this.tempIdlePos.x = UnityEngine.Random.Range(0, Weaver.room.TileWidth);
                // The replacement candidate may take any row, but safe water narrows it to below
                // the sampled surface (above it if inverted).
                this.tempIdlePos.y = UnityEngine.Random.Range(0, Weaver.room.TileHeight);
                if (this.Weaver.RoomHasSafeWater)
                {
                    int waterLevel = (int)(Weaver.room.FloatWaterLevel(UnityEngine.Random.Range(0f, Weaver.room.PixelWidth)) / 20f);
                    if (!Weaver.room.waterInverted)
                    {
                        this.tempIdlePos.y = UnityEngine.Random.Range(0, waterLevel);
                    }
                    else
                    {
                        this.tempIdlePos.y = UnityEngine.Random.Range(waterLevel, Weaver.room.TileHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Lower is better. Tiles in another room, unreachable or inaccessible score
        /// float.MaxValue. The rest gain penalties for nearby terrain, narrow or enclosed spaces,
        /// recent spots, distance and visibility, and lose points for height above the floor.
        /// </summary>
        public virtual float IdleScore(WorldCoordinate testPos)
        {
            // If the spot is inaccessible just toss it out
            if (testPos.room != this.creature.pos.room || !base.pathFinder.CoordinateReachableAndGetbackable(testPos) || !this.Weaver.room.aimap.WorldCoordinateAccessibleToCreature(testPos, creature.creatureTemplate))
            {
                return float.MaxValue;
            }
            // Terrain proximity 1 or 2 costs 1000, 3 costs 500 and 11 costs 100, so spots away
            // from walls score lower.
            float score = 1000f / Mathf.Max(1f, this.Weaver.room.aimap.getTerrainProximity(testPos) - 1f);

            if (this.Weaver.room.aimap.getAItile(testPos).narrowSpace)
            {
                score += 600f;
            }
            if (this.TileInEnclosedArea(testPos.Tile))
            {
                score += 400f;
            }
            // A tile with terrain proximity 1 or less adds a further 150.
            if (!(this.Weaver.room.aimap.getTerrainProximity(testPos) > 1))
            {
                score += 150f;
            }
            score -= this.threatTracker.ThreatOfTile(testPos, false) * 500f;
            for (int i = 0; i < this.prevIdlePositions.Count; i++)
            {
                // Each remembered spot within 80 tiles adds a penalty of squared closeness times a
                // weight. The weight falls from 70 for the newest entry to 15 for one eight
                // entries older. The newest spot 42.5 tiles away adds 0.25 × 70 = 17.5, and within
                // 5 tiles it adds the full 70.
                score += Mathf.Pow(Mathf.InverseLerp(80f, 5f, this.prevIdlePositions[i].Tile.FloatDist(testPos.Tile)), 2f) * Custom.LerpMap(this.prevIdlePositions.Count - 1 - i, 0f, 8f, 70f, 15f);
            }
            // Beyond 40 tiles from the weaver, every further 20 tiles adds 1.
            score += Mathf.Max(0f, this.creature.pos.Tile.FloatDist(testPos.Tile) - 40f) / 20f;
            // Visibility adds between 10 and about 33, the least when the visibility value is
            // within 300 of 800.
            score += Mathf.Clamp(Mathf.Abs(800f - this.Weaver.room.aimap.getAItile(testPos).visibility), 300f, 1000f) / 30f;
            // Subtracts twice the smoothed floor altitude, at least 12, so higher perches score
            // lower.
            score -= Mathf.Max(this.Weaver.room.aimap.getAItile(testPos).smoothedFloorAltitude, 6) * 2f;
            return score;
        }

        /// <summary>
        /// A spot qualifies only if all of these hold. It is reachable and returnable, inside the
        /// room bounds, scores below tempIdlePos, and is not enclosed, solid or narrow. It has
        /// footing: accessible without hanging over air, or climbable terrain at distance 1 or 2.
        /// With More Slugcats, it is not submerged in lethal water unless the creature is lava
        /// immune.
        /// </summary>
        public virtual bool IsIdleSpotDesirable(WorldCoordinate testPos)
        {
            if (!(this.pathFinder.CoordinateReachableAndGetbackable(testPos) && this.Weaver.room.IsPositionInsideBoundries(testPos.Tile) && this.IdleScore(testPos) < this.IdleScore(this.tempIdlePos) && !this.TileInEnclosedArea(testPos.Tile) && !this.Weaver.room.GetTile(testPos).Solid && !this.Weaver.room.aimap.getAItile(testPos).narrowSpace))
            {
                return false;
            }
            Vector2 tileCenter = this.Weaver.room.MiddleOfTile(testPos);
            if (!this.Weaver.TileAccessibleAndNotOverAir(tileCenter, Weaver.Template) && this.Weaver.DistToNearbyClimbableTerrain(tileCenter) is not 1 and not 2)
            {
                return false;
            }
            return !ModManager.MSC || !this.PointIsSubmerged(tileCenter) || !this.Weaver.room.waterObject.WaterIsLethal || this.creature.lavaImmune;
        }

        /// <summary>
        /// Adjusts the resistance and legality the path finder gets for each movement connection,
        /// so it steers routes away from threat, bad footing, leaving the room and needless drops.
        /// </summary>
        public override PathCost TravelPreference(MovementConnection connection, PathCost cost)
        {
            // Only an increase in threat over the current tile is charged, 35 per unit, for
            // creature and item threats alike.
            float destWeight = Mathf.Max(0f, this.threatTracker.ThreatOfTile(connection.destinationCoord, true) - this.threatTracker.ThreatOfTile(this.creature.pos, true)) * 35f;
            destWeight += Mathf.Max(0f, this.itemThreatTracker.ThreatOfTile(connection.destinationCoord) - this.itemThreatTracker.ThreatOfTile(this.creature.pos)) * 35f;
            cost.resistance += destWeight;

            // While hunting or playing with Weaver.Grip null, steps ending within 5 tiles of the
            // prey's best-guess tile get cheaper by 5 minus that distance; 2 tiles away saves 3.
            if (this.Weaver.Grip == null && CurrentPrey != null && (this.behavior == Behavior.Hunt || this.behavior == Behavior.AtTheirFuckingLimit || this.behavior == Behavior.PlayTime))
            {
                IntVector2 preyPos = new IntVector2();
                AbstractCreature preyCritter = this.CurrentPrey as AbstractCreature;
                if (preyCritter != null)
                {
                    preyPos = tracker.RepresentationForCreature(preyCritter, false).BestGuessForPosition().Tile;
                }
                else if (this.CurrentPrey.realizedObject != null)
                {
                    preyPos = itemTracker.RepresentationForObject(this.CurrentPrey.realizedObject, false).BestGuessForPosition().Tile;
                }
                if (preyPos != new IntVector2())
                {
                    cost.resistance -= Mathf.Max(0, 5 - connection.DestTile.FloatDist(preyPos));
                }
            }

            // Open steps onto tiles right next to terrain (proximity 1) cost 2 more, unless either
            // end is a narrow space.
            if (connection.destinationCoord.TileDefined && !Weaver.room.aimap.getAItile(connection.StartTile).narrowSpace && !Weaver.room.aimap.getAItile(connection.DestTile).narrowSpace && this.Weaver.room.aimap.getTerrainProximity(connection.DestTile) == 1)
            {
                cost.resistance += 2f;
            }
            // Leaving the room bounds on a non-node coordinate, or stepping into air more than 2
            // from climbable terrain, replaces the cost with an Unallowed one plus 1000. The
            // checks that follow can still adjust it.
            if (!connection.destinationCoord.NodeDefined && !this.Weaver.room.IsPositionInsideBoundries(connection.DestTile))
            {
                // Try your damn hardest not to leave the fucking room.
                cost = new PathCost(cost.resistance + 1000f, PathCost.Legality.Unallowed);
            }
            else if (this.Weaver.room.aimap.getAItile(connection.DestTile).acc == AItile.Accessibility.Air && this.Weaver.DistToNearbyClimbableTerrain(this.Weaver.room.MiddleOfTile(connection.DestTile)) > 2f)
            {
                cost = new PathCost(cost.resistance + 1000f, PathCost.Legality.Unallowed);
            }
            // During PlayTime in a room with water, submerged steps are 5 cheaper and dry ones 5
            // dearer. With More Slugcats and lethal water, submerged steps become an illegal
            // connection instead and dry ones are unchanged.
            if (this.behavior == Behavior.PlayTime && this.Weaver.room.waterObject != null)
            {
                if (this.PointIsSubmerged(this.Weaver.room.MiddleOfTile(connection.DestTile)))
                {
                    if (!ModManager.MSC || !this.Weaver.room.waterObject.WaterIsLethal)
                    {
                        cost.resistance -= 5f;
                    }
                    else
                    {
                        cost = new PathCost(cost.resistance + 1000f, PathCost.Legality.IllegalConnection);
                    }
                }
                else if (!ModManager.MSC || !this.Weaver.room.waterObject.WaterIsLethal)
                {
                    cost.resistance += 5f;
                }
            }

            // Worm grass is 10 cheaper with the shield up; otherwise it costs 25 more and is
            // marked an illegal connection.
            if (Weaver.room.GetTile(connection.DestTile).wormGrass)
            {
                if (this.Weaver.shield_Active)
                {
                    cost.resistance -= 10;
                }
                else
                {
                    cost.resistance += 25;
                    cost.legality = PathCost.Legality.IllegalConnection;
                }
            }
            var lastConnection = Weaver.secondlastFollowedConnection;
            // Drops are discouraged at 10 per unit of distance unless heading home, escaping rain,
            // at the limit, or the second-last followed connection was already a drop. A legality
            // below Unallowed is raised to Unallowed, and stricter ones are kept.
            if (!WantToHeadHome && behavior != Behavior.EscapeRain && behavior != Behavior.AtTheirFuckingLimit && lastConnection.type != MovementConnection.MovementType.DropToFloor && lastConnection.type != MovementConnection.MovementType.DropToClimb && lastConnection.type != MovementConnection.MovementType.DropToWater && (connection.type == MovementConnection.MovementType.DropToFloor || connection.type == MovementConnection.MovementType.DropToClimb || connection.type == MovementConnection.MovementType.DropToWater))
            {
                cost.resistance += 10f * connection.distance;
                if (cost.legality < PathCost.Legality.Unallowed)
                {
                    cost.legality = PathCost.Legality.Unallowed;
                }
            }
            return cost;
        }

        public virtual bool PointIsSubmerged(Vector2 pos) => this.Weaver.room.PointSubmerged(pos);
        #endregion

        //
        // O B J E C T   R E P R E S E N T A T I O N S
        //
        public override bool WantToStayInDenUntilEndOfCycle()
        {
            // Stays in the den whenever rain utility exceeds 0.01.
            return this.rainTracker.Utility() > 0.01f;
        }

        /// <summary>
        /// Samples the four tiles two steps away horizontally and vertically; two or more solid
        /// ones mark the tile enclosed, such as a floor and a ceiling each two tiles away.
        /// </summary>
        public virtual bool TileInEnclosedArea(IntVector2 testTile)
        {
            int solidCount = 0;
            for (int i = 0; i < 4; i++)
            {
                if (this.Weaver.room.GetTile(testTile + Custom.fourDirections[i] * 2).Solid)
                {
                    solidCount++;
                    if (solidCount > 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unmodified relationship: the creature template's for creatures, or the
        /// AI_ItemRelationships entry indexed by object type for items. Null gives DoesntTrack at
        /// 0.
        /// </summary>
        public virtual CreatureTemplate.Relationship GetStaticRelationshipForObject(AbstractPhysicalObject absObj)
        {
            if (absObj == null) return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.DoesntTrack, 0f);
            AbstractCreature abstractCreature = absObj as AbstractCreature;
            if (abstractCreature != null) // For creatures, use the creature template relationship. For items, use the iteminfo.
            {
                return this.Weaver.Template.CreatureRelationship(abstractCreature.creatureTemplate);
            }

            return this.Weaver.Params.AI_ItemRelationships[absObj.type.Index];
        }

        /// <summary>
        /// Routes an object by its current relationship, creatures through
        /// ModuleToTrackRelationship and items through ModuleToTrackItemRelationship; null means no
        /// module handles it.
        /// </summary>
        public virtual AIModule TrackerUsedForEntity(AbstractPhysicalObject obj)
        {
            CreatureTemplate.Relationship target = this.ObjectRelationship(obj);
            if (obj is AbstractCreature) { return ((IUseARelationshipTracker)this).ModuleToTrackRelationship(target); }
            return ((ITrackItemRelationships)this).ModuleToTrackItemRelationship(target);
        }

        /// <summary>
        /// Food is anything routed to the creature prey or item food tracker, so PlaysWith objects
        /// count too.
        /// </summary>
        public virtual bool IsEntityFood(AbstractPhysicalObject obj)
        {
            AIModule aimodule = this.TrackerUsedForEntity(obj);
            if (aimodule != null && (aimodule is PreyTracker || aimodule is ItemFoodTracker))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only realized objects no heavier than MaxWeightLimit can be wanted.
        /// </summary>
        public virtual bool WantsToGrab(AbstractPhysicalObject obj)
        {
            if (obj?.realizedObject == null || obj.realizedObject.TotalMass > this.Weaver.MaxWeightLimit) return false;
            if (this.behavior == Behavior.Flee && (this.Weaver.Grip?.grabbed == null || this.Weaver.Grip.grabbed != obj.realizedObject)) { return false; } // Too scared to steal
            if (obj.stuckObjects.Count > 0)
            {
                for (int i = 0; i < obj.stuckObjects.Count; i++) // Don't steal from other creatures
                {
                    if (obj.stuckObjects[i] is AbstractPhysicalObject.CreatureGripStick cgs && cgs.A != this.creature && cgs.B == obj // Exception for already being grabbed
                        && (cgs.A as AbstractCreature).creatureTemplate.TopAncestor().type != BWEnums.CreatureType.BubbleWeaver) { return false; }
                }
            }
            // Keeps edible objects with positive intensity, except PlaysWith creatures that are
            // still conscious.
            var rel = this.ObjectRelationship(obj);
            if (rel.intensity > 0f && this.IsEntityFood(obj) && (rel.type != CreatureTemplate.Relationship.Type.PlaysWith || obj?.realizedObject is not Creature chter || !chter.Consious))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decides whether the weaver is annoyed enough to spit or jump at an object. Any positive
        /// Antagonizes, Attacks, Afraid or AgressiveRival relationship counts, read dynamically or
        /// statically per UsesDynamicRelForSpitting. While inputWithDiagonals is set, every
        /// realized object counts.
        /// </summary>
        public virtual bool StressedOutWith(AbstractPhysicalObject obj)
        {
            if (obj == null || obj.realizedObject == null) return false;
            if (this.Weaver.inputWithDiagonals != null) { return true; }
            CreatureTemplate.Relationship relationshipToTestAgainst = this.UsesDynamicRelForSpitting ? ObjectRelationship(obj) : GetStaticRelationshipForObject(obj);
            if (relationshipToTestAgainst.intensity <= 0f) return false;
            if (relationshipToTestAgainst.type == CreatureTemplate.Relationship.Type.Antagonizes || relationshipToTestAgainst.type == CreatureTemplate.Relationship.Type.Attacks || relationshipToTestAgainst.type == CreatureTemplate.Relationship.Type.Afraid || relationshipToTestAgainst.type == CreatureTemplate.Relationship.Type.AgressiveRival) { return true; }
            return false;
        }

        /// <summary>
        /// Checks whether the tracker entry matching the current prey's module was seen within the
        /// grace period; a missing entry is treated as never seen.
        /// </summary>
        public virtual bool PreyVisual(int ticksSinceSeenGracePeriod)
        {
            if (this.CurrentPrey == null) return false;
            AIModule module = this.TrackerUsedForEntity(this.CurrentPrey);
            if (module is AgressionTracker && (this.agressionTracker.AgressionTarget()?.TicksSinceSeen ?? float.MaxValue) <= ticksSinceSeenGracePeriod) { return true; }
            if (module is PreyTracker && (this.preyTracker.MostAttractivePrey?.TicksSinceSeen ?? float.MaxValue) <= ticksSinceSeenGracePeriod) { return true; }
            if (module is ItemFoodTracker && (this.itemFoodTracker.MostAttractiveItem?.TicksSinceSeen ?? float.MaxValue) <= ticksSinceSeenGracePeriod) { return true; }
            return false;
        }

        /// <summary>
        /// Same test for the creature or item threat tracker; ShouldRunBackwards calls it with a
        /// 40-tick grace.
        /// </summary>
        public virtual bool ThreatVisual(int ticksSinceSeenGracePeriod)
        {
            if (this.CurrentThreat == null) return false;
            AIModule module = this.TrackerUsedForEntity(this.CurrentThreat);
            if (module is ThreatTracker && (this.threatTracker.mostThreateningCreature?.TicksSinceSeen ?? float.MaxValue) <= ticksSinceSeenGracePeriod) { return true; }
            if (module is ItemThreatTracker && (this.itemThreatTracker.mostThreateningItem?.TicksSinceSeen ?? float.MaxValue) <= ticksSinceSeenGracePeriod) { return true; }
            return false;
        }

        /// <summary>
        /// Each dynamic relationship gets a fresh BWTrackCreatureState, which
        /// UpdateDynamicRelationship casts back to keep per-creature data.
        /// </summary>
        RelationshipTracker.TrackedCreatureState IUseARelationshipTracker.CreateTrackedCreatureState(RelationshipTracker.DynamicRelationship rel)
        {
            return new BubbleWeavers.Trackers.BWTrackCreatureState();
        }

        /// <summary>
        /// Small creatures get the simpler representation.
        /// </summary>
        public override Tracker.CreatureRepresentation CreateTrackerRepresentationForCreature(AbstractCreature otherCreature)
        {
            if (otherCreature.creatureTemplate.smallCreature)
            {
                return new Tracker.SimpleCreatureRepresentation(this.tracker, otherCreature, 0.5f, false);
            }
            return new Tracker.ElaborateCreatureRepresentation(this.tracker, otherCreature, 0.5f, 3);
        }

        /// <summary>
        /// Eats, Antagonizes and PlaysWith go to prey tracking; Attacks and AgressiveRival to
        /// aggression; Uncomfortable, StayOutOfWay and Afraid to threat. Other types, such as Pack
        /// and Ignores, get no module.
        /// </summary>
        AIModule IUseARelationshipTracker.ModuleToTrackRelationship(CreatureTemplate.Relationship rel)
        {
            if (rel.type == CreatureTemplate.Relationship.Type.Eats || rel.type == CreatureTemplate.Relationship.Type.Antagonizes || rel.type == CreatureTemplate.Relationship.Type.PlaysWith)
            {
                return this.preyTracker;
            }
            if (rel.type == CreatureTemplate.Relationship.Type.Attacks || rel.type == CreatureTemplate.Relationship.Type.AgressiveRival)
            {
                return this.agressionTracker;
            }
            if (rel.type == CreatureTemplate.Relationship.Type.Uncomfortable || rel.type == CreatureTemplate.Relationship.Type.StayOutOfWay || rel.type == CreatureTemplate.Relationship.Type.Afraid)
            {
                return this.threatTracker;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the relationship to a tracked creature each time the relationship tracker asks.
        /// It starts from the static relationship with intensity clamped to 0..2, then applies in
        /// order the gift boost and weight and weapon fear. Dead creatures then get their own
        /// rules; living ones get stress, rival, prey-focus, fear and like adjustments,
        /// follow-friend pack logic and rival fatigue. Anger is then pushed to the aggression
        /// tracker. Later steps overwrite types set by earlier ones, so reordering changes results.
        /// </summary>
        CreatureTemplate.Relationship IUseARelationshipTracker.UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dynamRelat)
        {
            AbstractCreature absCtr = dynamRelat.trackerRep.representedCreature;
            SocialMemory.Relationship socialMemoryRel = this.SocialMemory.GetOrInitiateRelationship(absCtr.ID);

            BubbleWeavers.Trackers.BWTrackCreatureState trackedState = dynamRelat.state as BubbleWeavers.Trackers.BWTrackCreatureState;
            // Physical facts are refreshed only while visible, so mass, weapon count and
            // consciousness keep their last seen values otherwise.
            if (dynamRelat.trackerRep.VisualContact)
            {
                trackedState.alive = absCtr.state.alive;
                // Seeing a creature alive removes it from DeadFriendIDs.
                if (State.DeadFriendIDs.Contains(absCtr.ID) && trackedState.alive)
                {
                    State.DeadFriendIDs.Remove(absCtr.ID);
                }
                trackedState.tileDist = this.creature.pos.Tile.FloatDist(dynamRelat.trackerRep.BestGuessForPosition().Tile);
                // closeBy compares against the configured comfort distance in tiles; out of sight
                // it is cleared only after more than 800 unseen ticks.
                trackedState.closeBy = trackedState.tileDist <= this.Weaver.Params.AI_TileDistTooCloseForComfort;

                if (absCtr.realizedCreature != null)
                {
                    Creature realizedCreature = absCtr.realizedCreature;
                    trackedState.consious = realizedCreature.Consious;
                    trackedState.totalMass = realizedCreature.TotalMass;
                    trackedState.weaponsHeld = 0;
                    if (realizedCreature.grasps != null)
                    {
                        for (int j = 0; j < realizedCreature.grasps.Length; j++)
                        {
                            PhysicalObject grabbed = realizedCreature.grasps[j]?.grabbed;
                            if (grabbed != null && grabbed is Weapon) { trackedState.weaponsHeld++; }
                        }
                    }
                }
            }
            else if (trackedState.closeBy && dynamRelat.trackerRep.TicksSinceSeen > 800)
            {
                trackedState.closeBy = false;
            }
            CreatureTemplate.Relationship staticRel = this.StaticRelationship(absCtr);
            CreatureTemplate.Relationship dynamicRel = staticRel;
            dynamicRel.intensity = Mathf.Clamp(dynamicRel.intensity, 0f, 2f);
            // Untracked and ignored creatures skip every adjustment that follows.
            if (dynamicRel.type == CreatureTemplate.Relationship.Type.DoesntTrack || dynamicRel.type == CreatureTemplate.Relationship.Type.Ignores)
            {
                return dynamicRel;
            }
            // A creature given as a gift and routed to prey becomes Eats with 0.4 more intensity,
            // capped at 2, while it was seen within 600 ticks (1200 if dead).
            if (absCtr == FocusGift && ((IUseARelationshipTracker)this).ModuleToTrackRelationship(dynamicRel) is PreyTracker && dynamRelat.trackerRep.TicksSinceSeen < (absCtr.state.dead ? 1200 : 600))
            {
                dynamicRel.type = CreatureTemplate.Relationship.Type.Eats;
                dynamicRel.intensity = Math.Min(2f, dynamicRel.intensity + 0.4f);
            }
            // Consciousness is as of the last sighting; only conscious creatures add weight or
            // weapon fear.
            if (trackedState.consious)
            {
                // Add temp fear if big
                if (trackedState.totalMass > Weaver.MaxWeightLimit)
                {
                    // Creatures heavier than MaxWeightLimit raise temporary fear by StressRate per
                    // call, or half that while shielded.
                    socialMemoryRel.InfluenceTempFear(Weaver.shield_Active ? this.StressRate / 2 : this.StressRate);
                }
                // Add temp fear if targets grasping weapons near us
                if (IsOtherCreatureHostile(absCtr) && trackedState.weaponsHeld > 0)
                {
                    float weaponFear = trackedState.weaponsHeld;
                    // Each weapon held by a hostile creature adds StressRate, halved by the shield
                    // or by a creature no heavier than ComfyWeightLimit; two weapons with neither
                    // give 2 × StressRate.
                    if (Weaver.shield_Active || trackedState.totalMass <= Weaver.ComfyWeightLimit) { weaponFear /= 2; }
                    socialMemoryRel.InfluenceTempFear(StressRate * weaponFear);
                }
            }
            // For dead creatures, heavy ones are ignored and rivals become food. Other non-prey
            // types become Ignores with intensity 1 minus the old value. Temporary fear and the
            // stress flag are cleared.
            if (absCtr.state.dead)
            {
                if (trackedState.totalMass > Weaver.MaxWeightLimit)
                {
                    dynamicRel = new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0);
                }
                else if (dynamicRel.type == CreatureTemplate.Relationship.Type.AgressiveRival)
                {
                    dynamicRel.type = CreatureTemplate.Relationship.Type.Eats;
                }
                else if (((IUseARelationshipTracker)this).ModuleToTrackRelationship(dynamicRel) is not PreyTracker)
                {
                    dynamicRel = new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 1 - dynamicRel.intensity);
                }
                if (socialMemoryRel.tempFear != 0f)
                {
                    socialMemoryRel.InfluenceTempFear(-socialMemoryRel.tempFear);
                }
                if (trackedState.TooStressful)
                {
                    trackedState.TooStressful = false;
                }
            }
            else
            {
                // Pack members skip the stress, rival and prey-focus rules.
                if (dynamicRel.type != CreatureTemplate.Relationship.Type.Pack)
                {
                    if (trackedState.closeBy)
                    {
                        if (socialMemoryRel.tempFear < 1f)
                        {
                            // Closeness stress rises from 1 at 10 tiles to 3 at 3 tiles, plus 2
                            // when in sight, so 6.5 tiles in sight gives 4 × StressRate. It stops
                            // adding once temporary fear reaches 1.
                            float stressMultiplier = Custom.LerpMap(trackedState.tileDist, 10f, 3f, 1f, 3f);
                            if (dynamRelat.trackerRep.VisualContact)
                            {
                                stressMultiplier += 2f;
                            }
                            socialMemoryRel.InfluenceTempFear(this.StressRate * stressMultiplier);
                        }
                    }
                    else if (socialMemoryRel.tempFear != 0f && dynamRelat.trackerRep.TicksSinceSeen > 400)
                    {
                        // Out of range and unseen for more than 400 ticks, temporary fear decays
                        // by 5% per call.
                        socialMemoryRel.InfluenceTempFear(-socialMemoryRel.tempFear * 0.05f);
                    }
                    // A positive rivalFleeDist marks an ongoing retreat from a rival. It ends once
                    // the rival is farther than that distance, or after 120 unseen ticks without
                    // line of sight.
                    if (trackedState.rivalFleeDist > 0f && (trackedState.tileDist > trackedState.rivalFleeDist || (dynamRelat.trackerRep.TicksSinceSeen > 120 && !this.Weaver.room.VisualContact(this.creature.pos, dynamRelat.trackerRep.BestGuessForPosition()))))
                    {
                        trackedState.rivalFleeDist = 0f;
                    }
                    if (dynamicRel.type == CreatureTemplate.Relationship.Type.AgressiveRival)
                    {
                        // A rival becomes StayOutOfWay, or Afraid once temporary fear reaches
                        // 0.45, in two cases: it is too close (under half the comfort distance)
                        // while neither jump nor bubbles are ready, or a retreat is already
                        // running. A retreat to comfort distance plus one is then started.
                        if (this.Weaver.jump_charge == 0f && this.Weaver.bubble_counter < 1 && (trackedState.tileDist < this.Weaver.Params.AI_TileDistTooCloseForComfort / 2f || trackedState.rivalFleeDist > 0f))
                        {
                            dynamicRel.type = ((socialMemoryRel.tempFear < 0.45f) ? CreatureTemplate.Relationship.Type.StayOutOfWay : CreatureTemplate.Relationship.Type.Afraid);
                            if (trackedState.rivalFleeDist == 0f)
                            {
                                trackedState.rivalFleeDist = this.Weaver.Params.AI_TileDistTooCloseForComfort + 1;
                            }
                        }
                    }
                    // With a different current prey, competing targets of the other kind (prey
                    // versus aggression) get half intensity, so attention stays on one target.
                    if (CurrentPrey != null && CurrentPrey != absCtr)
                    {
                        if (TrackerUsedForEntity(CurrentPrey) is AgressionTracker && ((IUseARelationshipTracker)this).ModuleToTrackRelationship(dynamicRel) is PreyTracker) { dynamicRel.intensity /= 2; }
                        if (TrackerUsedForEntity(CurrentPrey) is PreyTracker && ((IUseARelationshipTracker)this).ModuleToTrackRelationship(dynamicRel) is AgressionTracker) { dynamicRel.intensity /= 2; }
                    }
                }
                // The fear bonus is (tempFear / 0.9)² with the ratio clamped to 0..1, so 0.45 adds
                // 0.25; for Ignores it is subtracted instead.
                float fearBonus = Mathf.Pow(Mathf.InverseLerp(0f, 0.9f, socialMemoryRel.tempFear), 2f);
                if (dynamicRel.type == CreatureTemplate.Relationship.Type.Ignores)
                {
                    fearBonus *= -1f;
                }
                dynamicRel.intensity += fearBonus;
                dynamicRel.intensity = Mathf.Clamp(dynamicRel.intensity, 0f, 2f);
                // The threshold rises with fear itself: 0.45 + 0.225 × tempFear, so TooStressful
                // holds from a temporary fear of about 0.58; 0.6 compares against 0.585.
                float stressThreshold = Mathf.LerpUnclamped(0.45f, 0.9f, socialMemoryRel.tempFear * 0.5f);
                trackedState.TooStressful = (socialMemoryRel.tempFear >= stressThreshold);
                // Under stress, Eats becomes Antagonizes, StayOutOfWay becomes Afraid and
                // Uncomfortable becomes AgressiveRival; other types except Pack, Ignores and
                // PlaysWith gain up to 1 more intensity.
                if (trackedState.TooStressful)
                {
                    if (dynamicRel.type == CreatureTemplate.Relationship.Type.Eats)
                    {
                        dynamicRel.type = CreatureTemplate.Relationship.Type.Antagonizes;
                    }
                    else if (dynamicRel.type == CreatureTemplate.Relationship.Type.StayOutOfWay)
                    {
                        dynamicRel.type = CreatureTemplate.Relationship.Type.Afraid;
                    }
                    else if (dynamicRel.type == CreatureTemplate.Relationship.Type.Uncomfortable)
                    {
                        dynamicRel.type = CreatureTemplate.Relationship.Type.AgressiveRival;
                    }
                    else if (dynamicRel.type != CreatureTemplate.Relationship.Type.Pack && dynamicRel.type != CreatureTemplate.Relationship.Type.Ignores && dynamicRel.type != CreatureTemplate.Relationship.Type.PlaysWith)
                    {
                        dynamicRel.intensity += Mathf.InverseLerp(0.45f, 0.9f, socialMemoryRel.tempFear);
                    }
                }
                // When fleeing at bleedout is configured and health lies between the regeneration
                // minimum and the bleedout threshold, prey or aggression targets become
                // StayOutOfWay with intensity halfway to 1.
                bool bleedingOut = this.Weaver.Params.Health_FleesWhenAtBleedout && this.State.health < this.Weaver.Params.Health_BleedoutThreshold && this.State.health > this.Weaver.Params.Health_MinHPNeededForRegen;
                if (bleedingOut && ((IUseARelationshipTracker)this).ModuleToTrackRelationship(dynamicRel) is PreyTracker or AgressionTracker)
                {
                    dynamicRel = new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.StayOutOfWay, Mathf.Lerp(dynamicRel.intensity, 1f, 0.5f));
                }
                // A voided weaver turns fear types into aggressive ones instead of applying like.
                if (this.Weaver.Voided)
                {
                    if (dynamicRel.type == CreatureTemplate.Relationship.Type.StayOutOfWay)
                    {
                        dynamicRel.type = CreatureTemplate.Relationship.Type.Eats;
                    }
                    else if (dynamicRel.type == CreatureTemplate.Relationship.Type.Afraid)
                    {
                        dynamicRel.type = CreatureTemplate.Relationship.Type.Antagonizes;
                    }
                    else if (dynamicRel.type == CreatureTemplate.Relationship.Type.Uncomfortable)
                    {
                        dynamicRel.type = CreatureTemplate.Relationship.Type.AgressiveRival;
                    }
                }
                else if (((IUseARelationshipTracker)this).ModuleToTrackRelationship(dynamicRel) != null)
                {
                    // Like of 0.75 or more turns the creature into Pack with intensity 0..2. From
                    // 0.25 to 0.75 intensity is scaled down, reaching Ignores from 0.65 upward.
                    // Below -0.25 intensity grows, so like -0.5 multiplies it by 1.5. Between
                    // -0.25 and 0.25 it is left as is.
                    float like = socialMemoryRel.like;
                    if (like >= 0.75f)
                    {
                        like = Mathf.InverseLerp(0.75f, 1f, like);
                        dynamicRel = new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Pack, like * 2f);
                    }
                    else if (like < 0.75f && like >= 0.25f)
                    {
                        like = Mathf.InverseLerp(0.25f, 0.75f, like);
                        dynamicRel.intensity *= 1f - like;
                        if (like >= 0.8f)
                        {
                            dynamicRel.type = CreatureTemplate.Relationship.Type.Ignores;
                        }
                    }
                    else if (like < -0.25f)
                    {
                        dynamicRel.intensity *= 1f - like;
                    }
                }
                // While following a friend, others are judged by how they treat that friend.
                // Creatures liking it at 0.75 or more, or having it as their friend-tracker
                // friend, become Pack.
                if (dynamicRel.type != CreatureTemplate.Relationship.Type.Pack && AbsAI.FollowFriend != null && AbsAI.FollowFriend != absCtr)
                {
                    bool packMinded = false;
                    if (absCtr.state.socialMemory?.GetRelationship(AbsAI.FollowFriend.ID) != null && absCtr.state.socialMemory.GetLike(AbsAI.FollowFriend.ID) >= 0.75f)
                    {
                        packMinded = true;
                    }
                    else if (absCtr.abstractAI?.RealAI?.friendTracker?.friend != null && absCtr.abstractAI.RealAI.friendTracker.friend.abstractCreature == AbsAI.FollowFriend)
                    {
                        packMinded = true;
                    }
                    if (packMinded)
                    {
                        // Pack intensity moves from this creature's own like + 1 toward the
                        // friend's like + 1 as temporary fear drops from 1.5 to -1.
                        float like = SocialMemory.GetLike(AbsAI.FollowFriend.ID) + 1f;
                        like = Custom.LerpMap(socialMemoryRel.tempFear, 1.5f, -1f, socialMemoryRel.like + 1f, like);
                        dynamicRel = new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Pack, like);
                        // Fear of the creature eases first. Only when none is left does temporary
                        // like grow, and it is moved into like once it reaches 0.1.
                        if (socialMemoryRel.tempFear > 0f)
                        {
                            socialMemoryRel.InfluenceTempFear(-StressRate * (socialMemoryRel.like + 1f) / 2);
                        }
                        else
                        {
                            socialMemoryRel.InfluenceTempLike(StressRate * Mathf.InverseLerp(1.1f, -1f, socialMemoryRel.like));
                            if (socialMemoryRel.tempLike >= 0.1f)
                            {
                                socialMemoryRel.InfluenceLike(socialMemoryRel.tempLike);
                                socialMemoryRel.InfluenceKnow(socialMemoryRel.tempLike * 0.25f);
                                socialMemoryRel.InfluenceTempLike(-socialMemoryRel.tempLike);
                            }
                        }
                    }
                    else if (absCtr.abstractAI?.RealAI != null)
                    {
                        // A creature whose real AI is aggressive toward a followed player, or is
                        // hunting the friend, becomes AgressiveRival (Attacks above 0.5 fear) with
                        // intensity fear + 1. Fear of it and dislike grow, and a temporary dislike
                        // of -0.1 or lower is committed to like.
                        bool aggresiveTowardsFollowee = AbsAI.FollowFriend.realizedCreature is Player && absCtr.abstractAI.RealAI.CurrentPlayerAggression(AbsAI.FollowFriend) > 0f || absCtr.abstractAI.RealAI.preyTracker?.MostAttractivePrey?.representedCreature == AbsAI.FollowFriend;
                        if (aggresiveTowardsFollowee)
                        {
                            dynamicRel = new CreatureTemplate.Relationship((socialMemoryRel.tempFear <= 0.5f) ? CreatureTemplate.Relationship.Type.AgressiveRival : CreatureTemplate.Relationship.Type.Attacks, socialMemoryRel.tempFear + 1f);
                            socialMemoryRel.InfluenceTempFear(StressRate * Mathf.InverseLerp(1f, -1f, socialMemoryRel.like) * 3);
                            socialMemoryRel.InfluenceTempLike(-StressRate * Mathf.InverseLerp(1.1f, -1f, socialMemoryRel.like));
                            if (socialMemoryRel.tempLike <= -0.1f)
                            {
                                socialMemoryRel.InfluenceLike(socialMemoryRel.tempLike);
                                socialMemoryRel.InfluenceKnow(-socialMemoryRel.tempLike * 0.25f);
                                socialMemoryRel.InfluenceTempLike(-socialMemoryRel.tempLike);
                            }
                        }
                    }
                    else if (absCtr.creatureTemplate.dangerousToPlayer > 0f)
                    {
                        // Without a real AI, any creature dangerous to players is treated as a
                        // rival or attacker the same way.
                        dynamicRel = new CreatureTemplate.Relationship((socialMemoryRel.tempFear <= 0.5f) ? CreatureTemplate.Relationship.Type.AgressiveRival : CreatureTemplate.Relationship.Type.Attacks, socialMemoryRel.tempFear + 1f);
                    }
                }
            }
            // Rival fatigue applies to static rivals. Over the first 1200 calls intensity is
            // scaled from 1 down to 0.5, so 600 calls give 0.75. After that the rival is ignored
            // while hunting other prey, and otherwise becomes StayOutOfWay.
            if (dynamicRel.type == CreatureTemplate.Relationship.Type.AgressiveRival && this.StaticRelationship(absCtr).type == CreatureTemplate.Relationship.Type.AgressiveRival)
            {
                if (trackedState.rivalStopCounter < 1200)
                {
                    trackedState.rivalStopCounter++;
                    dynamicRel.intensity *= 0.5f + Mathf.InverseLerp(1200f, 0f, trackedState.rivalStopCounter) / 2;
                }
                else if (CurrentPrey != null && CurrentPrey != absCtr && (behavior == Behavior.Hunt || behavior == Behavior.AtTheirFuckingLimit))
                {
                    dynamicRel.type = CreatureTemplate.Relationship.Type.Ignores;
                }
                else if (!(absCtr.state is HealthState hs && hs.health <= 0.333333343f)) // Special condition: if creature is dying or almost dying, don't stop attacking.
                {
                    dynamicRel.type = CreatureTemplate.Relationship.Type.StayOutOfWay;
                }

            }
            // Anger toward aggression targets is full while they were seen within 400 ticks and
            // fades to 0 at 800.
            if (((IUseARelationshipTracker)this).ModuleToTrackRelationship(dynamicRel) is AgressionTracker)
            {
                float anger = dynamicRel.intensity * Mathf.InverseLerp(800f, 400f, dynamRelat.trackerRep.TicksSinceSeen);
                this.agressionTracker.SetAnger(dynamRelat.trackerRep, anger, anger);
            }
            return dynamicRel;
        }

        /// <summary>
        /// Hostile means the other creature's static relationship toward the weaver template is
        /// Eats, Attacks, Antagonizes or AgressiveRival.
        /// </summary>
        public virtual bool IsOtherCreatureHostile(AbstractCreature absCtr)
        {
            if (absCtr.creatureTemplate.CreatureRelationship(this.Weaver.Template).type == CreatureTemplate.Relationship.Type.Eats || absCtr.creatureTemplate.CreatureRelationship(this.Weaver.Template).type == CreatureTemplate.Relationship.Type.Attacks || absCtr.creatureTemplate.CreatureRelationship(this.Weaver.Template).type == CreatureTemplate.Relationship.Type.Antagonizes || absCtr.creatureTemplate.CreatureRelationship(this.Weaver.Template).type == CreatureTemplate.Relationship.Type.AgressiveRival)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dead creatures are never discarded from tracking here; UpdateDynamicRelationship's
        /// dead-creature rules handle them.
        /// </summary>
        public override bool TrackerToDiscardDeadCreature(AbstractCreature crit)
        {
            return false;
        }

        /// <summary>
        /// Tracks every non-creature object whose relationship is not DoesntTrack.
        /// </summary>
        bool IUseItemTracker.TrackItem(AbstractPhysicalObject obj)
        {
            return obj != null && obj.type != AbstractPhysicalObject.AbstractObjectType.Creature && this.ObjectRelationship(obj).type != CreatureTemplate.Relationship.Type.DoesntTrack;
        }

        /// <summary>
        /// Thrown weapons get no special reaction.
        /// </summary>
        void IUseItemTracker.SeeThrownWeapon(PhysicalObject obj, Creature thrower)
        {
        }

        /// <summary>
        /// Eats and PlaysWith items go to the food item tracker; Afraid, StayOutOfWay and
        /// Uncomfortable items to the item threat tracker; anything else gets no module.
        /// </summary>
        AIModule ITrackItemRelationships.ModuleToTrackItemRelationship(CreatureTemplate.Relationship relationship)
        {
            if (relationship.type == CreatureTemplate.Relationship.Type.Eats || relationship.type == CreatureTemplate.Relationship.Type.PlaysWith)
            {
                return this.itemFoodTracker;
            }
            if (relationship.type == CreatureTemplate.Relationship.Type.Afraid || relationship.type == CreatureTemplate.Relationship.Type.StayOutOfWay || relationship.type == CreatureTemplate.Relationship.Type.Uncomfortable)
            {
                return this.itemThreatTracker;
            }
            return null;
        }

        /// <summary>
        /// Creatures defer to the base dynamic relationship, which UpdateDynamicRelationship
        /// builds. Items start from AI_ItemRelationships, then get the special cases and the gift
        /// boost. A null object gives DoesntTrack at 0, which CurrentPrey and CurrentThreat rely on
        /// for missing candidates.
        /// </summary>
        public virtual CreatureTemplate.Relationship ObjectRelationship(AbstractPhysicalObject absObj, Tracker.CreatureRepresentation ctrRep = null, ItemTracker.ItemRepresentation itemRep = null)
        {
            if (absObj == null) return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.DoesntTrack, 0f);
            AbstractCreature abstractCreature = absObj as AbstractCreature;
            if (abstractCreature != null)
            {
                return base.DynamicRelationship(abstractCreature);
            }

            if (this.behavior == Behavior.Flee || this.behavior == Behavior.EscapeRain || this.behavior == Behavior.AtTheirFuckingLimit ) { return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0.5f); } // Pause food behaviour for threat behaviours
            CreatureTemplate.Relationship relationship = this.Weaver.Params.AI_ItemRelationships[absObj.type.Index];

            // Unique relationship exceptions
            if (absObj is BubbleGrass.AbstractBubbleGrass abGrass && absObj.type == AbstractPhysicalObject.AbstractObjectType.BubbleGrass)
            {
                // Bubble grass is a toy while it has oxygen left and food once empty.
                relationship.intensity = 0.8f;
                relationship.type = (abGrass.oxygenLeft > 0f) ? CreatureTemplate.Relationship.Type.PlaysWith : CreatureTemplate.Relationship.Type.Eats;
            }
            else if (absObj is SporePlant.AbstractSporePlant abPlant && absObj.type == AbstractPhysicalObject.AbstractObjectType.SporePlant)
            {
                // Spore plants are feared until used or pacified.
                relationship.intensity = 0.7f;
                relationship.type = (abPlant.used || abPlant.pacified) ? CreatureTemplate.Relationship.Type.Eats : CreatureTemplate.Relationship.Type.Afraid;
            }
            else if (absObj is WaterNut.AbstractWaterNut abNut && absObj.type == AbstractPhysicalObject.AbstractObjectType.WaterNut)
            {
                // Water nuts are toys until swollen.
                relationship.intensity = 0.6f;
                relationship.type = (!abNut.swollen) ? CreatureTemplate.Relationship.Type.PlaysWith : CreatureTemplate.Relationship.Type.Eats;
            }
            else if (absObj is DataPearl.AbstractDataPearl abPearl && abPearl.dataPearlType == DataPearl.AbstractDataPearl.DataPearlType.Misc)
            {
                // Misc pearls become toys at 0.25 only when an item representation younger than
                // 1000 ticks is passed in.
                if (itemRep != null && itemRep.age < 1000) { relationship = new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.PlaysWith, 0.25f); }
            }
            // An accepted gift routed to food becomes Eats with 0.4 more intensity, capped at 2,
            // while it was seen within 1200 ticks.
            if (this.FocusGift != null && FocusGift == absObj && absObj.realizedObject != null && ((ITrackItemRelationships)this).ModuleToTrackItemRelationship(relationship) is ItemFoodTracker && this.itemTracker.RepresentationForObject(absObj.realizedObject, false).TicksSinceSeen < 1200)
            {
                relationship.type = CreatureTemplate.Relationship.Type.Eats;
                relationship.intensity = Math.Min(2f, relationship.intensity + 0.4f);
            }
            return relationship;
        }

        public override float VisualScore(Vector2 lookAtPoint, float bonus) // The bubble weaver should not be able to see things as well if it's looking the other way.
        {
            float visScore = base.VisualScore(lookAtPoint, bonus);
            float fov = Vector2.Dot(this.Weaver.BodyDir, Custom.DirVec(this.Weaver.Head.pos, lookAtPoint));
            if (fov < 0f)
            {
                // The penalty is min(1, 2 × |dot|)^1.4 × 0.8. A point at dot -0.25 keeps about 70%
                // of its score, and anything at -0.5 or further back keeps 20%.
                float visionPenalty = Mathf.Min(1f, Mathf.Abs(fov) * 2f);
                visionPenalty = Mathf.Pow(visionPenalty, 1.4f) * 0.8f;
                visScore *= 1f - visionPenalty;
            }
            return visScore;
        }

        /// <summary>
        /// Stress adds before the halving for not sitting, and the shield adds after it. With a
        /// base of 1: stressed gives 1.25, walking 0.625, and a shield at final size 0.5 gives
        /// 1.125.
        /// </summary>
        public virtual float UpdateHearing()
        {
            float hearing = this.Weaver.Params.Senses_HearingStrength;
            if (this.StressedOutWith(this.CurrentPrey) || this.StressedOutWith(this.CurrentThreat)) { hearing += 0.25f; }
            if (!this.Weaver.sitting) { hearing /= 2f; }
            if (this.Weaver.shield_Active) { hearing += Mathf.Lerp(0.25f, 0.75f, this.Weaver.Shield_FinalSize); }
            return hearing;
        }

        /// <summary>
        /// Raises mysterious-noise interest and may mark the source for investigation, then jostles
        /// the body. Loud or interesting noises also turn the head and re-sight a recently seen
        /// creature that made them. Very loud noises out of sight trigger a dodge unless they come
        /// from the weaver's own target.
        /// </summary>
        public void ReactToNoise(NoiseTracker.TheorizedSource source, Noise.InGameNoise noise)
        {
            if (this.noiseReactionDelay > noise.strength / 50) { return; } // The higher the noise volume, the shorter the noise delay. 
            // Right after a reaction, only strength 1500 or more gets through; strength 500 passes
            // once 20 ticks have elapsed.
            noiseReactionDelay = 30;
            // Both counters level off: the noise level adds 20 minus half itself (0, 20, 30,
            // toward 40), and the counter adds 160 minus half itself (toward 320). The first noise
            // already passes the 30 needed to set soundToExamine.
            this.noiseTracker.mysteriousNoises += Mathf.Max(0f, 20f - noiseTracker.mysteriousNoises / 2f);
            this.noiseTracker.mysteriousNoiseCounter += Mathf.Max(0, 160 - noiseTracker.mysteriousNoiseCounter / 2);
            if (noiseTracker.mysteriousNoiseCounter >= 30)
            {
                noiseTracker.soundToExamine = source;
            }
            Weaver.Back.pos += Custom.RNV() * 4f;

            if (noise.strength >= 1000f || noise.interesting > 1f)
            {
                // Head pull grows from 2 at strength 1000 to 10 at 8000, scaled by interest
                // clamped to 0..1.
                Weaver.Head.vel += Custom.DirVec(Weaver.Head.pos, noise.pos) * (2f + 8f * Mathf.InverseLerp(1000f, 8000f, noise.strength)) * Mathf.Clamp01(noise.interesting);
                // Only the relationship entry whose creature made the noise, directly or by
                // throwing the weapon, is considered. If seen within 240 ticks and the noise is
                // within 300 units, it is marked seen again.
                for (int i = 0; i < this.relationshipTracker.relationships.Count; i++)
                {
                    if (noise.sourceObject == null) { break; }
                    Creature noiseMaker = null;
                    Creature sourceCreature = noise.sourceObject as Creature;
                    if (sourceCreature != null)
                    {
                        noiseMaker = sourceCreature;
                    }
                    else
                    {
                        Weapon weapon = noise.sourceObject as Weapon;
                        if (weapon != null && weapon.thrownBy != null)
                        {
                            noiseMaker = weapon.thrownBy;
                        }
                    }
                    if (noiseMaker == null || this.relationshipTracker.relationships[i].trackerRep?.representedCreature?.realizedCreature == null || this.relationshipTracker.relationships[i].trackerRep.representedCreature.realizedCreature != noiseMaker) { continue; }
                    int ticksSinceSeen = this.relationshipTracker.relationships[i].trackerRep.TicksSinceSeen;
                    if (ticksSinceSeen < 240 && Custom.DistLess(Weaver.Head.pos, noise.pos, 300f))
                    {
                        this.tracker.SeeCreature(this.relationshipTracker.relationships[i].trackerRep.representedCreature);
                    }
                    break;
                }
            }
            // JumpDodge is given the direction toward the noise, unless the source is tracked
            // prey, tracked food or the top aggression target.
            if (noise.strength >= 8000f && !this.VisualContact(noise.pos, 0f))
            {
                bool shouldDodge = true;
                if (noise.sourceObject != null)
                {
                    for (int j = 0; j < this.preyTracker.TotalTrackedPrey; j++)
                    {
                        if (this.preyTracker.GetTrackedPrey(j).representedCreature?.realizedCreature != null && this.preyTracker.GetTrackedPrey(j).representedCreature.realizedCreature == noise.sourceObject)
                        {
                            shouldDodge = false;
                            break;
                        }
                    }
                    for (int k = 0; k < this.itemFoodTracker.TotalTrackedFood; k++)
                    {
                        if (this.itemFoodTracker.GetTrackedFood(k).representedItem?.realizedObject != null && this.itemFoodTracker.GetTrackedFood(k).representedItem.realizedObject == noise.sourceObject)
                        {
                            shouldDodge = false;
                            break;
                        }
                    }
                    if (this.agressionTracker.highestAgressionTarget?.crit?.representedCreature?.realizedCreature != null && this.agressionTracker.highestAgressionTarget.crit.representedCreature.realizedCreature == noise.sourceObject)
                    {
                        shouldDodge = false;
                    }
                }
                if (shouldDodge)
                {
                    Weaver.JumpDodge(Custom.DirVec(Weaver.Bubble.pos, noise.pos), 1f);
                }
            }

            // Each leg point is moved a random fraction of the way to the head.
            if (this.Weaver.BWGraphics != null)
            {
                for (int i = 0; i < this.Weaver.BWGraphics.legs.GetLength(0); i++)
                {
                    for (int j = 0; j < this.Weaver.BWGraphics.legs.GetLength(1); j++)
                    {
                        this.Weaver.BWGraphics.legs[i, j].pos = Vector2.Lerp(this.Weaver.BWGraphics.legs[i, j].pos, this.Weaver.Head.pos, UnityEngine.Random.value);
                    }
                }
            }

        }
        /// <summary>
        /// Reacts to an event between a causer and a victim; both need tracker representations
        /// unless the victim is this weaver. Gift events go to the gift methods. Other events get a
        /// weight that changes how the weaver regards the causer, depending on whether the victim
        /// is itself, something it fears, a pack member or kin.
        /// </summary>
        public void SocialEvent(SocialEventRecognizer.EventID ID, Creature CAUSER, Creature VICTIM, PhysicalObject involvedItem)
        {
            Tracker.CreatureRepresentation causerRepresentation = this.tracker.RepresentationForObject(CAUSER, false);
            if (causerRepresentation == null) { return; }

            Tracker.CreatureRepresentation victimRepresentation = null;
            bool victimIsMe = VICTIM == Weaver;

            if (!victimIsMe) // Don't do this (nullcheck irrelevant) if victim is equal to this weaver... because the victim is dead, so they don't have a representation here.
            {
                victimRepresentation = this.tracker.RepresentationForObject(VICTIM, false);
                if (victimRepresentation == null) { return; }
            }

            // Returns when this weaver is dead and the victim is someone else, or when neither
            // party was seen in the last 80 ticks.
            bool victimIsDeadAndVictimIsNotMe = Weaver.dead && !victimIsMe;
            if (victimIsDeadAndVictimIsNotMe || (victimRepresentation != null && causerRepresentation.TicksSinceSeen > 80 && victimRepresentation.TicksSinceSeen > 80)) { return; }

            // Gift events only count when they concern this weaver or its kin.
            if (victimIsMe || this.ConsidersAsKin(VICTIM))
            {
                if (ID == SocialEventRecognizer.EventID.ItemOffering)
                {
                    RecognizeGiftOffering(causerRepresentation, victimRepresentation, victimIsMe, creature.creatureTemplate.type == VICTIM.Template.type, involvedItem);
                    return;
                }
                else if (ID == SocialEventRecognizer.EventID.ItemTransaction)
                {
                    RecognizeGiftAcceptance(causerRepresentation, victimRepresentation, victimIsMe, creature.creatureTemplate.type == VICTIM.Template.type, involvedItem);
                    return;
                }
            }

            bool causerIsKin = ConsidersAsKin(CAUSER) && !ConsidersAsKin(VICTIM); // For witnessing people backstabbing friends
            float weight;
            switch (ID.value)
            {
                case "Theft":
                    // Theft weighs the average of 0.1 × item intensity and 0.1, so intensity 1
                    // gives 0.1 and 0 gives 0.05. Kin acting against non-kin are excused for theft
                    // and attempts, but not for landed attacks.
                    weight = (causerIsKin ? 0f : Mathf.Lerp(0.1f * ObjectRelationship(involvedItem.abstractPhysicalObject).intensity, 0.1f, 0.5f));
                    break;
                case "NonLethalAttackAttempt":
                    weight = (causerIsKin ? 0f : 0.2f);
                    break;
                case "NonLethalAttack":
                    weight = 0.4f;
                    break;
                case "LethalAttackAttempt":
                    weight = (causerIsKin ? 0f : 0.6f);
                    break;
                case "LethalAttack":
                    weight = 1.2f;
                    break;
                default:
                    weight = 0f;
                    break;
            }
            // Event types without a weight change nothing.
            if (weight == 0f)
            {
                return;
            }
            // Events against this weaver count half and those against dead victims a quarter, so a
            // LethalAttack on a dead victim weighs 0.3.
            if (victimIsMe)
            {
                weight /= 2f;
            }
            if (VICTIM.dead)
            {
                weight /= 4f;
            }
            // The victim counts as frightening if it is routed to a threat module or is heavier
            // than MaxWeightLimit.
            bool afraidOfVictim = this.TrackerUsedForEntity(VICTIM.abstractCreature) is ThreatTracker || this.TrackerUsedForEntity(VICTIM.abstractCreature) is ItemThreatTracker || VICTIM.TotalMass > this.Weaver.MaxWeightLimit;

            if (victimIsMe) // Causer is causing victim (us) anxiety
            {
                // Harm to this weaver lowers its regard for the causer by the weight.
                this.WeaverRelationChange(-weight, CAUSER.abstractCreature, afraidOfVictim);
                return;
            }
            
            if (afraidOfVictim) // Causer is attacking something that frightens us
            {
                // Gratitude for hurting something feared starts at 0.1. Up to 0.7 more is added
                // the closer the threat is (full within a quarter of the visual radius), 0.4 if
                // Afraid, and 1 if the victim was holding this weaver, in which case a landed
                // attack counts at weight 1. The change is √weight × gratitude, so
                // NonLethalAttack's 0.4 with gratitude 0.8 gives about 0.51.
                float gratitude = 0.1f;
                if (this.threatTracker.GetThreatCreature(VICTIM.abstractCreature) != null)
                {
                    float visualRadius = this.Weaver.Template.visualRadius;
                    gratitude += 0.7f * Mathf.InverseLerp(visualRadius, visualRadius / 4f, Vector2.Distance(Weaver.Bubble.pos, VICTIM.DangerPos));
                    if (victimRepresentation.dynamicRelationship.currentRelationship.type == CreatureTemplate.Relationship.Type.Afraid)
                    {
                        gratitude += 0.4f;
                    }
                }
                bool victimHoldingMe = false;
                for (int i = 0; i < VICTIM.grasps.Length; i++)
                {
                    if (victimHoldingMe)
                    {
                        break;
                    }
                    if (VICTIM.grasps[i] != null && VICTIM.grasps[i].grabbed == Weaver)
                    {
                        victimHoldingMe = true;
                    }
                }
                if (victimHoldingMe)
                {
                    if (ID == SocialEventRecognizer.EventID.NonLethalAttack || ID == SocialEventRecognizer.EventID.LethalAttack)
                    {
                        weight = 1f;
                    }
                    gratitude += 1f;
                }
                this.WeaverRelationChange(Mathf.Pow(weight, 0.5f) * gratitude, CAUSER.abstractCreature, true);
                return;
            }
            
            // Attacks on pack members count half and are scaled by their pack intensity; attacks
            // on other kin count a quarter, scaled by relationship intensity.
            if (victimRepresentation.dynamicRelationship.currentRelationship.type == CreatureTemplate.Relationship.Type.Pack) //Causer is attacking our friends
            {
                WeaverRelationChange(-weight * 0.5f * victimRepresentation.dynamicRelationship.currentRelationship.intensity, CAUSER.abstractCreature);
                return;
            }
            
            if (this.ConsidersAsKin(VICTIM)) // Causer is attacking our kin
            {
                WeaverRelationChange(-weight * 0.25f * victimRepresentation.dynamicRelationship.currentRelationship.intensity, CAUSER.abstractCreature, false);
                return;
            }
        }
        
        /// <summary>
        /// Applies a regard change to a creature's social memory. A pending temporary like of the
        /// same sign is committed first. Half the change then goes to temporary like and half to
        /// like, temporary fear gets -change / 3, and knowledge gets a quarter of its size. Players
        /// also shift community like by 7.5% of the change. For -0.4 this passes -0.2, -0.2,
        /// +0.133, +0.1 and -0.03.
        /// </summary>
        public virtual void WeaverRelationChange(float change, AbstractCreature relCtr, bool afraidOfVictim = false)
        {
            SocialMemory.Relationship relationship = this.SocialMemory.GetOrInitiateRelationship(relCtr.ID);
            if (relationship.tempLike != 0f && UnityEngine.Mathf.Sign(relationship.tempLike) == UnityEngine.Mathf.Sign(change))
            {
                relationship.InfluenceLike(relationship.tempLike);
                relationship.tempLike = 0f;
            }
            relationship.InfluenceTempLike(change * 0.5f);
            relationship.InfluenceLike(change * 0.5f);
            // If temporary fear sits away from lasting fear in the direction this change pushes,
            // lasting fear moves a third of the change toward it, stopping at temporary fear.
            if (relationship.tempFear != relationship.fear && UnityEngine.Mathf.Sign(-change) == UnityEngine.Mathf.Sign(relationship.tempFear - relationship.fear))
            {
                if (-change < 0f)
                {
                    relationship.fear = UnityEngine.Mathf.Max(relationship.fear - change / 3f, relationship.tempFear);
                }
                else
                {
                    relationship.fear = UnityEngine.Mathf.Min(relationship.fear - change / 3f, relationship.tempFear);
                }
            }
            relationship.InfluenceTempFear(-change / 3f);
            relationship.InfluenceKnow(UnityEngine.Mathf.Abs(change) * 0.25f);

            PlayerState playerState = relCtr.state as PlayerState;
            if (playerState != null)
            {
                this.creature.world.game.session.creatureCommunities.InfluenceLikeOfPlayer(this.Weaver.Template.communityID, this.creature.world.RegionNumber, playerState.playerNumber, change * 0.075f, 0.15f, 0.15f);
            }
        }

        /// <summary>
        /// Handles an item being offered to this weaver, another weaver-lineage creature or a pack
        /// member. It ends early for items without value, for givers disliked beyond a
        /// personality-based limit, and for repeat offers. Otherwise the offer is recorded once and
        /// shifts feelings toward the giver according to the like band.
        /// </summary>
        public virtual void RecognizeGiftOffering(Tracker.CreatureRepresentation gifter, Tracker.CreatureRepresentation offeree, bool offereeIsMe, bool sameWeaverTypeAsMe, PhysicalObject item)
        {
            var hasBeenOfferedBefore = State.HasBeenOfferedGift(item.abstractPhysicalObject.ID);
            // Value is half the relationship intensity, clamped to 0..1; intensity 1.5 gives 0.75.
            float valueOfItem = Mathf.Clamp01(ObjectRelationship(item?.abstractPhysicalObject).intensity / 2f);
            if (valueOfItem > 0f && (offereeIsMe || offeree.representedCreature.creatureTemplate.TopAncestor().type == BWEnums.CreatureType.BubbleWeaver || offeree.dynamicRelationship.currentRelationship.type == CreatureTemplate.Relationship.Type.Pack))
            {
                SocialMemory.Relationship offererRelationship = this.SocialMemory.GetOrInitiateRelationship(gifter.representedCreature.ID);

                // Higher averages of these four personality terms raise the like threshold below
                // which offers are ignored (from -1 to -0.5) and shrink the gain (from full to
                // half).
                var SOC = gifter.representedCreature.personality.aggression;
                SOC += Mathf.Abs(0.5f - gifter.representedCreature.personality.dominance) * 2f; // This is actually interesting cos oracle's gifts actually have SOC related to dominance. It applies here.
                SOC += gifter.representedCreature.personality.nervous;
                SOC += 1f - gifter.representedCreature.personality.sympathy;
                SOC /= 4f;
                if (offererRelationship.like < Mathf.Lerp(-1f, -0.5f, SOC))
                {
                    return;
                }
                // SOC is reused as the gain: value × 0.05 × a factor from 1 down to 0.5. Value
                // 0.75 with a personality average of 0.5 gives about 0.028.
                SOC = valueOfItem * 0.05f * Mathf.Lerp(1f, 0.5f, SOC);
                if (offereeIsMe)
                {
                    // Unless like is below -0.75, the weaver walks to the offered item.
                    if (offererRelationship.like >= -0.75f)
                    {
                        this.AbsAI.SetDestination(item.room.GetWorldCoordinate(Weaver.MainBodyChunkOfObject(item).pos));
                        string offerString = $"{gifter.representedCreature.creatureTemplate.type} {gifter.representedCreature.ID} is offering me an item!";
                        if (hasBeenOfferedBefore) { offerString += ".. Again..."; }
                        Custom.Log(new string[]
                        {
                            offerString + $" | Type: {item.abstractPhysicalObject.type}; worth: {valueOfItem}"
                        });
                    }
                    else
                    {
                        Custom.Log(new string[]
                        {
                            $"{gifter.representedCreature.creatureTemplate.type} {gifter.representedCreature.ID} is offering me an item! They can take it and drown, for all I care."
                        });
                    }
                }
                else if (offeree.dynamicRelationship.currentRelationship.type == CreatureTemplate.Relationship.Type.Pack)
                {
                    // Offers to a pack member count half; offers to a weaver that is not pack end
                    // here.
                    SOC /= 2f;
                }
                else return;

                // The item is marked seen before the repeat check, so repeat offers still refresh
                // tracking.
                if (item is Creature itemCrit) { tracker.SeeCreature(itemCrit.abstractCreature); }
                else { itemTracker.SeeItem(item.abstractPhysicalObject); }

                if (hasBeenOfferedBefore) return;
                // forMe is recorded so RecognizeGiftAcceptance can tell whom the item was meant
                // for.
                State.OfferedGifts.Add(new WeaverState.GiftMemory(item.abstractPhysicalObject.ID, gifter.representedCreature.ID, offereeIsMe));
                // Like bands: from 0.75 both likes rise and temporary fear falls. From 0.25 to
                // 0.75 temporary like rises with wariness fading toward 0.75. From -0.25 to 0.25
                // like and fear rise equally. From -0.75 to -0.25 like rises less and up to 0.375
                // fear is added. Below that temporary like drops and 0.5 fear is added.
                if (offererRelationship.like >= 0.75f)
                {
                    float scale = Mathf.InverseLerp(0.75f, 1f, offererRelationship.like);
                    offererRelationship.InfluenceTempLike(SOC * Mathf.Lerp(0.75f, 0.5f, scale));
                    offererRelationship.InfluenceLike(SOC * Mathf.Lerp(0.25f, 0.5f, scale));
                    offererRelationship.InfluenceTempFear(-SOC * scale);
                }
                else if (offererRelationship.like >= 0.25f)
                {
                    float scale = Mathf.InverseLerp(0.25f, 0.75f, offererRelationship.like);
                    offererRelationship.InfluenceTempLike(SOC * Mathf.Lerp(1f, 0.75f, scale));
                    offererRelationship.InfluenceLike(SOC * Mathf.Lerp(0f, 0.25f, scale));
                    offererRelationship.InfluenceTempFear(SOC * (1 - scale));
                }
                else if (offererRelationship.like >= -0.25f)
                {
                    offererRelationship.InfluenceTempLike(SOC);
                    offererRelationship.InfluenceTempFear(SOC);
                }
                else if (offererRelationship.like >= -0.75f)
                {
                    float scale = Mathf.InverseLerp(-0.25f, -0.75f, offererRelationship.like);
                    offererRelationship.InfluenceTempLike(SOC * (1 - scale));
                    offererRelationship.InfluenceTempFear(0.375f * scale);
                }
                else
                {
                    float scale = Mathf.InverseLerp(-0.75f, -1f, offererRelationship.like);
                    offererRelationship.InfluenceTempLike(-SOC * scale);
                    offererRelationship.InfluenceTempFear(0.5f);
                }
            }
        }

        /// <summary>
        /// Handles a completed handover of an item. It matches the item to its offer memory, then
        /// grades the giver by whether the item reached its intended receiver, went back to this
        /// weaver, or was taken from it. Clearing forMe marks the memory as resolved.
        /// </summary>
        public virtual void RecognizeGiftAcceptance(Tracker.CreatureRepresentation gifter, Tracker.CreatureRepresentation offeree, bool offereeIsMe, bool sameWeaverTypeAsMe, PhysicalObject item)
        {
            if (!State.HasBeenOfferedGift(item.abstractPhysicalObject.ID)) // Recognising a gift we missed. Weird.
            {
                State.OfferedGifts.Add(new WeaverState.GiftMemory(item.abstractPhysicalObject.ID, gifter.representedCreature.ID, offereeIsMe));
            }
            else if (!State.GetGiftMemory(item.abstractPhysicalObject.ID).forMe.HasValue)
            {
                // A memory whose forMe is already cleared was resolved earlier, so a second
                // acceptance is ignored.
                return;
            }
            float valueOfItem = Mathf.Clamp01(ObjectRelationship(item?.abstractPhysicalObject).intensity / 2f);
            // Worthless items are forgotten rather than graded.
            if (valueOfItem <= 0f)
            {
                State.OfferedGifts.RemoveAt(State.GetGiftIndex(item.abstractPhysicalObject.ID));
            }
            else
            {
                // A handover not meant for this weaver only matters if the receiver is
                // weaver-lineage or pack.
                if (!State.GetGiftMemory(item.abstractPhysicalObject.ID).forMe.Value && offeree != null && offeree.representedCreature.creatureTemplate.TopAncestor().type != BWEnums.CreatureType.BubbleWeaver && offeree.dynamicRelationship.currentRelationship.type != CreatureTemplate.Relationship.Type.Pack)
                {
                    return;
                }
                SocialMemory.Relationship offererRelationship = this.SocialMemory.GetOrInitiateRelationship(gifter.representedCreature.ID);

                var SOC = gifter.representedCreature.personality.aggression;
                SOC += Mathf.Abs(0.5f - gifter.representedCreature.personality.dominance) * 2f; // This is actually interesting cos oracle's gifts actually have SOC related to dominance. It applies here.
                SOC += gifter.representedCreature.personality.nervous;
                SOC += 1f - gifter.representedCreature.personality.sympathy;
                SOC /= 4f;
                if (offererRelationship.like < Mathf.Lerp(-1f, -0.5f, SOC))
                {
                    return;
                }
                // The gain is twice the offering scale: value × 0.1 × a factor from 1 down to 0.5.
                SOC = valueOfItem * 0.1f * Mathf.Lerp(1f, 0.5f, SOC);
                if (offereeIsMe)
                {
                    // The accepted item becomes FocusGift, which boosts its relationship for a
                    // while; see ObjectRelationship and UpdateDynamicRelationship.
                    FocusGift = item.abstractPhysicalObject;
                    Custom.Log(new string[]
                    {
                        $"{creature.creatureTemplate.type} {creature.ID} has accepted a gift from {gifter.representedCreature.creatureTemplate.type} {gifter.representedCreature.ID}!" + $" | Type: {item.abstractPhysicalObject.type}; worth: {valueOfItem}"
                    });
                }

                // We've been offered this before.
                if (State.GetGiftMemory(item.abstractPhysicalObject.ID).forMe.Value == offereeIsMe)
                {
                    // The item reached its intended receiver. The gain is halved if that was not
                    // this weaver, half of pending temporary like is committed to like, and like
                    // bands then decide how like and temporary fear change.
                    if (!offereeIsMe)
                    {
                        SOC /= 2;
                    }
                    offererRelationship.InfluenceKnow(SOC * 0.25f);

                    offererRelationship.InfluenceLike(offererRelationship.tempLike / 2);
                    offererRelationship.tempLike /= 2;
                    if (offererRelationship.like >= 0.75f)
                    {
                        float scale = Mathf.InverseLerp(0.75f, 1f, offererRelationship.like);
                        offererRelationship.InfluenceTempLike(SOC * Mathf.Lerp(1, 0.75f, scale));
                        offererRelationship.InfluenceLike(SOC * Mathf.Lerp(0f, 0.25f, scale));
                        if (offererRelationship.tempFear > 0)
                        {
                            // For well-liked givers, a positive temporary fear is replaced
                            // outright by -0.2.
                            offererRelationship.tempFear = -0.2f;
                        }
                        else
                        {
                            offererRelationship.tempFear = Mathf.Lerp(offererRelationship.tempFear, -1f, 0.2f);
                        }
                        PlayerState playerState = gifter.representedCreature.state as PlayerState;
                        if (playerState != null)
                        {
                            // Well-liked players also gain community like at 15% of the gain.
                            this.creature.world.game.session.creatureCommunities.InfluenceLikeOfPlayer(this.creature.creatureTemplate.communityID, this.creature.world.RegionNumber, playerState.playerNumber, SOC * 0.15f, 0.25f, 0f);
                        }
                    }
                    else if (offererRelationship.like >= -0.75f)
                    {
                        offererRelationship.InfluenceTempLike(SOC);
                        if (offererRelationship.tempFear > 0)
                        {
                            offererRelationship.tempFear = Mathf.Lerp(offererRelationship.tempFear, -0.2f, 0.5f);
                        }
                        else
                        {
                            offererRelationship.tempFear = Mathf.Lerp(offererRelationship.tempFear, -1f, 0.1f);
                        }
                    }
                    else
                    {
                        offererRelationship.tempFear = Mathf.Lerp(offererRelationship.tempFear, 0f, 0.5f);
                    }
                }
                // We gave them that item (aka it was theirs to start off with) and they just got it back.
                else if (!State.GetGiftMemory(item.abstractPhysicalObject.ID).forMe.Value && offereeIsMe)
                {
                    // For a returned gift the gain is halved and all of it goes to knowledge. A
                    // third of pending temporary like is committed, and temporary fear ends 1.5 ×
                    // gain higher after the band changes.
                    SOC /= 2;
                    offererRelationship.InfluenceKnow(SOC);

                    offererRelationship.InfluenceLike(offererRelationship.tempLike * 0.33f);
                    offererRelationship.tempLike *= 0.67f;
                    if (offererRelationship.like >= 0.75f)
                    {
                        float scale = Mathf.InverseLerp(0.75f, 1f, offererRelationship.like);
                        offererRelationship.InfluenceTempLike(SOC * Mathf.Lerp(1, 0.75f, scale));
                        offererRelationship.InfluenceLike(SOC * Mathf.Lerp(0f, 0.25f, scale));
                        if (offererRelationship.tempFear > 0)
                        {
                            offererRelationship.tempFear = 0f;
                        }
                        else
                        {
                            offererRelationship.tempFear = Mathf.Lerp(offererRelationship.tempFear, -1f, 0.1f);
                        }
                        PlayerState playerState = gifter.representedCreature.state as PlayerState;
                        if (playerState != null)
                        {
                            this.creature.world.game.session.creatureCommunities.InfluenceLikeOfPlayer(this.creature.creatureTemplate.communityID, this.creature.world.RegionNumber, playerState.playerNumber, SOC * 0.15f, 0.25f, 0f);
                        }
                    }
                    else if (offererRelationship.like >= -0.75f)
                    {
                        offererRelationship.InfluenceTempLike(SOC);
                        if (offererRelationship.tempFear > 0)
                        {
                            offererRelationship.tempFear = Mathf.Lerp(offererRelationship.tempFear, 0f, 0.5f);
                        }
                        else
                        {
                            offererRelationship.tempFear = Mathf.Lerp(offererRelationship.tempFear, -1f, 0.15f);
                        }
                    }
                    else
                    {
                        offererRelationship.tempFear = Mathf.Lerp(offererRelationship.tempFear, 0f, offererRelationship.tempFear > 0 ? 0.375f : 0.75f);
                    }
                    offererRelationship.InfluenceTempFear(SOC * 1.5f);
                }
                // This is fucking frowned on dude.
                else if (State.GetGiftMemory(item.abstractPhysicalObject.ID).forMe.Value && !offereeIsMe)
                {
                    // Someone else took a gift meant for this weaver. It is reported as a theft by
                    // the taker against this weaver. The giver loses temporary like in proportion
                    // to how well liked they are, and temporary fear drops by a third plus the
                    // gain.
                    SocialEvent(SocialEventRecognizer.EventID.Theft, offeree.representedCreature?.realizedCreature, this.Weaver, item);
                    offererRelationship.InfluenceTempLike(-SOC * Mathf.InverseLerp(-0.75f, 1, offererRelationship.like));
                    offererRelationship.InfluenceTempFear(-offererRelationship.tempFear/3 - SOC);
                }
                // Clearing forMe marks the memory resolved for the check at the top.
                State.OfferedGifts[State.GetGiftIndex(item.abstractPhysicalObject.ID)].forMe = null;
            }
        }
        /// <summary>
        /// Kin means the same creature type, a Pack relationship, or the BubbleWeaver and
        /// SapphiricWeaver pair in either order.
        /// </summary>
        public virtual bool ConsidersAsKin(Creature ctr)
        {
            if (ctr.Template.type == this.creature.creatureTemplate.type || this.DynamicRelationship(ctr.abstractCreature).type == CreatureTemplate.Relationship.Type.Pack)
            {
                return true;
            }
            if (this.creature.creatureTemplate.type == BWEnums.CreatureType.BubbleWeaver && ctr.Template.type == BWEnums.CreatureType.SapphiricWeaver || this.creature.creatureTemplate.type == BWEnums.CreatureType.SapphiricWeaver && ctr.Template.type == BWEnums.CreatureType.BubbleWeaver)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Aggression toward a player is given only when routed to prey or aggression, or when
        /// statically Uncomfortable. It is the dynamic intensity, halved if currently Uncomfortable
        /// and halved again when no memory exists or temporary fear is below 0.45; intensity 1,
        /// Uncomfortable, with low fear gives 0.25.
        /// </summary>
        public override float CurrentPlayerAggression(AbstractCreature absPlr)
        {
            AIModule aimodule = this.TrackerUsedForEntity(absPlr);
            if (aimodule is PreyTracker || aimodule is AgressionTracker || this.StaticRelationship(absPlr).type == CreatureTemplate.Relationship.Type.Uncomfortable)
            {
                float aggression = base.DynamicRelationship(absPlr).intensity;
                if (base.DynamicRelationship(absPlr).type == CreatureTemplate.Relationship.Type.Uncomfortable)
                {
                    aggression /= 2;
                }
                SocialMemory.Relationship relationship = this.SocialMemory.GetRelationship(absPlr.ID);
                if (relationship == null || relationship.tempFear < 0.45f)
                {
                    aggression /= 2;
                }
                return aggression;
            }
            return 0f;
        }
    }
}
