/*
 * Stores an entity's position in world pixels; because Vector2 is a value type, Clone gives the
 * copy its own position that later moves of the original do not change.
 */
using Microsoft.Xna.Framework;
using MGGamecode.Core;

namespace MGGamecode.Components
{
    public class TransformComponent : Component<TransformComponent>
    {
        public Vector2 Position { get; set; }

        public TransformComponent()
        {
            this.Position = new Vector2();
        }

        public TransformComponent(float x, float y)
        {
            this.Position = new Vector2(x, y);
        }

        public TransformComponent(Vector2 position)
        {
            this.Position = position;
        }

        public override TransformComponent Clone()
        {
            return new TransformComponent(this.Position);
        }
    }
}
