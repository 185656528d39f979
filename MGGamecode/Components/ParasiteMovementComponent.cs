/*
 * Movement data for parasite enemies: the inherited direction plus a target position, which the
 * spawn and gobble code set to a live nucleus; Clone copies both.
 */
using Microsoft.Xna.Framework;

namespace MGGamecode.Components
{
    public class ParasiteMovementComponent : MovementComponent
    {
        public Vector2 Target { get; set; }

        public override MovementComponent Clone()
        {
            return new ParasiteMovementComponent { Direction = Direction, Target = Target };
        }
    }
}
