/*
 * Marks an entity for entity-to-entity collision. CollisionSystem shifts Area by the entity's
 * transform position and tests it against every other recorded area. On overlap it calls Callback
 * with both sides packed as CollisionInfo.
 */
using MGGamecode.Core;
using Microsoft.Xna.Framework;

namespace MGGamecode.Components
{
	public class EntityCollisionComponent : Component<EntityCollisionComponent>
	{
		public struct CollisionInfo
		{
			public readonly Entity Entity;
			public readonly TransformComponent Transform;
			public readonly EntityCollisionComponent Component;

			public CollisionInfo(Entity entity, TransformComponent transform, EntityCollisionComponent component)
			{
				Component = component;
				Transform = transform;
				Entity = entity;
			}
		}

		/// <summary>
		/// self is the info of the component that owns the callback, and other is the one it
		/// overlapped.
		/// </summary>
		public delegate void CollideEvent(CollisionInfo self, CollisionInfo other);

		/// <summary>
		/// Offset and size relative to the entity's TransformComponent position.
		/// </summary>
		public Rectangle Area { get; set; }
		public CollideEvent Callback { get; set; }

		public EntityCollisionComponent()
		{
		}

		public EntityCollisionComponent(Rectangle area)
		{
			Area = area;
		}

        public EntityCollisionComponent(Rectangle area, CollideEvent callback)
		{
			Area = area;
            Callback = callback;
		}

		public override EntityCollisionComponent Clone()
		{
            // The copy shares the same callback delegate.
            return new EntityCollisionComponent(Area, Callback);
		}
	}
}
