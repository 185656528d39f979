/*
 * Describes an entity's collision rectangle. The nested CollisionInfo bundles an entity, its
 * transform and this component into one value. TileCollisionComponent's callback receives that
 * value to describe the other party.
 */
using MGGamecode.Core;
using Microsoft.Xna.Framework;

namespace MGGamecode.Components
{
    public class CollisionComponent : Component<CollisionComponent>
    {
        /// <summary>
        /// The readonly fields fix the three references captured at construction.
        /// </summary>
        public struct CollisionInfo
        {
            public readonly Entity Entity;
            public readonly TransformComponent Transform;
            public readonly CollisionComponent Component;

            public CollisionInfo(Entity entity, TransformComponent transform, CollisionComponent component)
            {
                Component = component;
                Transform = transform;
                Entity = entity;
            }
        }

        public Rectangle Area { get; set; }

        public CollisionComponent()
        {
        }

        public CollisionComponent(Rectangle area)
        {
            Area = area;
        }

        public override CollisionComponent Clone()
        {
            // Clone copies only Area.
            return new CollisionComponent(Area);
        }
    }
}
