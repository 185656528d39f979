/*
 * Describes an entity's rectangle for collisions against tiles. CollisionInfo carries the entity,
 * this component and the Side that was hit. The callback receives it together with a
 * CollisionComponent.CollisionInfo for the other party.
 */
using MGGamecode.Core;
using Microsoft.Xna.Framework;

namespace MGGamecode.Components
{
    public class TileCollisionComponent : Component<TileCollisionComponent>
    {
        public struct CollisionInfo
        {
            public readonly Entity Entity;
            public readonly TileCollisionComponent Component;
            public readonly Side Side;

            public CollisionInfo(Entity entity, TileCollisionComponent component, Side side)
            {
                Component = component;
                Entity = entity;
                Side = side;
            }
        }

        /// <summary>
        /// The second argument uses CollisionComponent's info type. So the other party is described
        /// by a CollisionComponent and its transform, not by another tile collision component.
        /// </summary>
        public delegate void CollideEvent(CollisionInfo self, CollisionComponent.CollisionInfo other);

        /// <summary>
        /// CollisionSystem.CanProcess accepts an entity that has only this component, even without
        /// a TransformComponent.
        /// </summary>
        public Rectangle Area { get; set; }
        public CollideEvent Callback { get; set; }

        public TileCollisionComponent()
        {
        }

        public TileCollisionComponent(Rectangle area)
        {
            Area = area;
        }

        public TileCollisionComponent(Rectangle area, CollideEvent callback)
        {
            Area = area;
            Callback = callback;
        }

        public override TileCollisionComponent Clone()
        {
            // The copy shares the same callback delegate.
            return new TileCollisionComponent(Area, Callback);
        }
    }
}
