/*
 * Lets an implementer choose which AI module tracks an item relationship, and report its
 * relationship toward an object.
 */
namespace BubbleWeavers.Trackers
{
    public interface ITrackItemRelationships
    {
        AIModule ModuleToTrackItemRelationship(CreatureTemplate.Relationship relationship);
        CreatureTemplate.Relationship ObjectRelationship(AbstractPhysicalObject absObj, Tracker.CreatureRepresentation ctrRep = null, ItemTracker.ItemRepresentation itemRep = null);
    }
}
