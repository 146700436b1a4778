using RWCustom;
using UnityEngine;

namespace BubbleWeavers.Creatures;

public partial class Weaver : InsectoidCreature, Weapon.INotifyOfFlyingWeapons
{
    /// <summary>
    /// Runs from Act when no special move is active. A jump in flight or charging takes the place
    /// of walking; otherwise the player's input or the AI's path moves the weaver, and it sits
    /// when there is nowhere to go.
    /// </summary>
    public virtual void MovementUpdate()
    {
        // A spit sets speedBoost to -20; it returns to 0 by one a tick.
        if (speedBoost != 0)
            speedBoost -= System.Math.Sign(speedBoost);

        // A jump in flight steers itself in Jumpdate. A path move now could start a special move,
        // whose footing would end the jump at once.
        if (jump_ing)
            return;

        if (jump_charge > 0f)
        {
            // A failed windup drops the charge, with a short cooldown before the next try. The
            // charge is capped at exactly 1, where JumpWindup jumps.
            if (!JumpWindup())
            {
                jump_charge = 0f;
                jump_cooldown = Params.Jump_InterruptCooldown;
            }
            else if (jump_charge > 0f)
                jump_charge = Mathf.Min(1f, jump_charge + Params.Jump_ChargeRate);
            return;
        }

        if (inputWithDiagonals.HasValue)
        {
            var input = inputWithDiagonals.Value;
            // Jump aims along the stick, or straight ahead.
            if (input.jmp && lastInputWithDiagonals?.jmp != true && Footing && CanJump)
                InitiateJump(FrontChunk.pos + (input.AnyDirectionalInput ? input.analogueDir.normalized : BodyDir) * 100f);

            if (!input.AnyDirectionalInput)
            {
                sitting = true;
                return;
            }
            // Pushing into a pipe entrance (against the direction its hole opens) takes it.
            IntVector2 tile = room.GetTilePosition(FrontChunk.pos);
            MovementConnection.MovementType type = MovementConnection.MovementType.Standard;
            IntVector2 hole = room.GetTile(tile).Terrain == Room.Tile.TerrainType.ShortcutEntrance ? room.ShorcutEntranceHoleDirection(tile) : new IntVector2(0, 0);
            if ((hole.x != 0 || hole.y != 0) && input.x == -hole.x && input.y == -hole.y)
            {
                type = MovementConnection.MovementType.ShortCut;
                foreach (ShortcutData shortcut in room.shortcuts)
                {
                    if (shortcut.StartTile == tile && shortcut.shortCutType == ShortcutData.Type.NPCTransportation)
                        type = MovementConnection.MovementType.NPCTransportation;
                }
            }
            Run(new MovementConnection(type, room.GetWorldCoordinate(tile), room.GetWorldCoordinate(FrontChunk.pos + input.analogueDir * 20f), 1), false);
            return;
        }

        // The path is followed from the leading chunk, which Run moves, then from the bubble.
        MovementConnection connection = AI.Pathfinder.FollowPath(room.GetWorldCoordinate(FrontChunk.pos), true);
        if (connection == default)
            connection = AI.Pathfinder.FollowPath(room.GetWorldCoordinate(Bubble.pos), true);
        if (connection == default)
        {
            sitting = true;
            return;
        }
        // Runs straight at the prey only while hunting it in this room, seeing it and not
        // playing keep-away.
        bool willingToChasePrey = (AI.behavior == WeaverAI.Behavior.Hunt || AI.behavior == WeaverAI.Behavior.AtTheirFuckingLimit)
            && AI.CurrentPrey?.realizedObject?.room != null && AI.CurrentPrey.realizedObject.room == room && AI.PreyVisual(0) && !AI.WantsToPlayKeepaway(AI.CurrentPrey);
        Run(connection, willingToChasePrey);
    }

    /// <summary>
    /// Dodges a thrown weapon under the same conditions as a king vulture's tusk: a dodge is
    /// possible and the thrower is not within Dodge_MinDodgeDistance of the head.
    /// </summary>
    public virtual void FlyingWeapon(Weapon weapon)
    {
        BodyChunk thrower = weapon.thrownBy?.mainBodyChunk ?? weapon.firstChunk;
        if (CanDodge && CanTraverseOverTile() && !Custom.DistLess(Head.pos, thrower.pos, Params.Dodge_MinDodgeDistance))
            TryToDodgeWeapon(weapon.thrownBy, weapon.firstChunk.pos, weapon.firstChunk.vel);
    }
}
