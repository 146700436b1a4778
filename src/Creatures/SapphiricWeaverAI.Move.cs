/*
 * Flight logic for the sapphiric weaver: it runs the base fear response, then a weaver able to
 * dodge may leap toward its pathfinder destination if that tile is far away and visible and the
 * threat is not too close.
 */
namespace BubbleWeavers.Creatures;

public partial class SapphiricWeaverAI : WeaverAI
{
    public SapphiricWeaverAI(AbstractCreature absSW, World world) : base(absSW, world)
    {
    }

    public override void FearBehavior()
    {
        if (CurrentThreat is null)
            return;

        base.FearBehavior();

        if (!Weaver.CanDodge)
            return;

        WorldCoordinate retreat_pos = pathFinder.GetDestination;
        // The required threat distance grows with fear: intensity 1 gives Lerp(4, 10, 0.5) = 7
        // tiles, and intensity 2 or more reaches 10.
        if (retreat_pos.TileDefined && StressedOutWith(CurrentThreat) && WillingToJump(room.MiddleOfTile(retreat_pos))
            && creature.pos.Tile.FloatDist(retreat_pos.Tile) >= 9f && creature.pos.Tile.FloatDist(CurrentThreat.pos.Tile) >= UnityEngine.Mathf.Lerp(4f, 10f, ObjectRelationship(CurrentThreat).intensity / 2f)
            && room.VisualContact(Weaver.Head.pos, room.MiddleOfTile(retreat_pos)))
        {
            Weaver.InitiateJump(room.MiddleOfTile(retreat_pos));
            Weaver.jump_dodging = true;
        }
    }
}
