/*
 * Holds an entity's aim as three plain vectors: the aiming Direction, a separate VisualDirection
 * and a GunOffset. It has no logic of its own.
 */
using MGGamecode.Core;
using Microsoft.Xna.Framework;

namespace MGGamecode.Components
{
    public class AimComponent : Component<AimComponent> 
    {
        public Vector2 Direction { get; set; }
        public Vector2 VisualDirection { get; set; }
        public Vector2 GunOffset {get; set; }

        public AimComponent()
        {
            // The default aim points along positive X. VisualDirection and GunOffset stay zero.
            Direction = new Vector2(1, 0);
        }

        public AimComponent(Vector2 direction)
        {
            Direction = direction;
        }

        public override AimComponent Clone()
        {
            // Clone copies all three vectors.
            return new AimComponent(Direction) { VisualDirection = VisualDirection, GunOffset = GunOffset };
        }
    }
}
