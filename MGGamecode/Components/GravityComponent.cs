/*
 * A MovementComponent whose Direction starts as a pure +Y vector of length Gravity. Reset restores
 * that vector after Direction has been changed.
 */
using Microsoft.Xna.Framework;

namespace MGGamecode.Components
{
    public class GravityComponent : MovementComponent
    {
        public float Gravity { get; set; }

        public GravityComponent()
            : base(new Vector2(0, 0.981f))
        {
            Gravity = 0.981f;
        }

        public void Reset()
        {
            Direction = new Vector2(0, Gravity);
        }

        public override MovementComponent Clone()
        {
            // The return type is MovementComponent because Clone is typed by the base class's
            // Component<MovementComponent>.
            return new GravityComponent { Direction = Direction, Gravity = Gravity };
        }
    }
}
