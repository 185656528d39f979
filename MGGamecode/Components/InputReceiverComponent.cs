/*
 * Holds an entity's latest input state: jump and fire flags and a direction vector.
 */
using MGGamecode.Core;
using Microsoft.Xna.Framework;

namespace MGGamecode.Components
{
    public class InputReceiverComponent : Component<InputReceiverComponent>
    {
        public bool JumpPressed { get; set; }

        public bool FirePressed { get; set; }

        public Vector2 Direction { get; set; }

        public InputReceiverComponent()
        {
            Direction = Vector2.Zero;
        }

        public override InputReceiverComponent Clone()
        {
            // Clone yields fresh state: no pressed flags and a zero direction.
            return new InputReceiverComponent();
        }
    }
}
