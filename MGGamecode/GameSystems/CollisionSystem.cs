/*
 * Detects overlaps between entity collision rectangles in three steps per frame. Prepare clears
 * the recorded list, and Update records one CollisionInfo per EntityCollisionComponent of each
 * entity. DetectCollisions then tests every recorded pair and fires both callbacks. When
 * EnableDebug is set, Render draws each collider as a filled rectangle.
 */
using System.Collections.Generic;
using MGGamecode.Components;
using MGGamecode.Core;
using Microsoft.Xna.Framework.Graphics;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace MGGamecode.GameSystems
{
    public class CollisionSystem : GameSystem
    {
        private SpriteBatch spriteBatch;
        Texture2D entityColliderDummy;

        public bool EnableDebug
        {
            get;
            set;
        }
        
        /// <summary>
        /// Shared across Update calls. Without Prepare between frames, entries from earlier frames
        /// remain and are tested again.
        /// </summary>
        private List<EntityCollisionComponent.CollisionInfo> colliders = new List<EntityCollisionComponent.CollisionInfo>();

        public CollisionSystem(SpriteBatch spriteBatch)
        {
            this.spriteBatch = spriteBatch;

            entityColliderDummy = new Texture2D(spriteBatch.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            // A single texel, stretched over each collider rectangle in Render.
            entityColliderDummy.SetData(new uint[] { 0x3FFF00FF });
        }

        public override bool CanProcess(Entity entity)
        {
            var foundPosition = false;
            var foundCollision = false;
            var foundTileCollision = false;

            entity.Components.ForEach(component =>
            {
                if (component is TransformComponent)
                {
                    foundPosition = true;
                }
                if (component is EntityCollisionComponent)
                {
                    foundCollision = true;
                }
                if (component is TileCollisionComponent)
                {
                    foundTileCollision = true;
                }
            });

            // Entities with only a TileCollisionComponent also pass. Update then records nothing
            // for them unless they also have an EntityCollisionComponent.
            return foundTileCollision || (foundPosition && foundCollision);
        }
 
        public void Prepare()
        {
            colliders.Clear();
        }

        public override void Update(Entity entity, int timePassed)
        {
            foreach (var c in entity.GetComponents<EntityCollisionComponent>())
            {
                colliders.Add(new EntityCollisionComponent.CollisionInfo(entity, entity.GetFirstComponent<TransformComponent>(), c));
            }
        }

        public void DetectCollisions()
        {
            // With fewer than two entries no pair exists. An empty list exits here, and a single
            // entry falls through the loops without a test.
            if (colliders.Count < 1)
            {
                return;
            }

            // Each unordered pair is tested once, because j starts at i + 1. Two collider
            // components on the same entity are also tested against each other.
            for (var i = 0; i < colliders.Count; i++)
            {
                var ci = colliders[i];
                // The world rectangle is the local Area shifted by the transform position, with
                // the sum truncated to int. For example, Area.X 4 with Position.X 10.7 gives a
                // left edge of 14.
                var left1 = (int)(ci.Component.Area.X + ci.Transform.Position.X);
                var top1 = (int)(ci.Component.Area.Y + ci.Transform.Position.Y);
                var rec1 = new Microsoft.Xna.Framework.Rectangle(left1, top1, ci.Component.Area.Width, ci.Component.Area.Height);

                for (var j = i + 1; j < colliders.Count; j++)
                {
                    var cj = colliders[j];
                    var left2 = (int)(cj.Component.Area.X + cj.Transform.Position.X);
                    var top2 = (int)(cj.Component.Area.Y + cj.Transform.Position.Y);
                    var rec2 = new Microsoft.Xna.Framework.Rectangle(left2, top2, cj.Component.Area.Width, cj.Component.Area.Height);

                    // Rectangle.Intersects needs a positive overlap, so rectangles that only share
                    // an edge do not count.
                    if (rec1.Intersects(rec2))
                    {
                        // Both sides are notified, each receiving its own info first. A null
                        // callback just skips that side.
                        if (ci.Component.Callback != null)
                        {
                            ci.Component.Callback(ci, cj);
                        }
                        if (cj.Component.Callback != null)
                        {
                            cj.Component.Callback(cj, ci);
                        }
                    }
                }
            }
        }

        public override void Render(Entity entity, int timePassed, Vector2 offset)
        {
            if (!EnableDebug)
            {
                return;
            }

            var collisions = entity.GetComponents<EntityCollisionComponent>();
            var transformComponent = entity.GetFirstComponent<TransformComponent>();

            // Entities without a transform draw nothing.
            if (transformComponent != null)
            {
                var pos = transformComponent.Position;


                foreach (var ci in collisions)
                {
                    var adjustedSource = ci.Area;
                    // Subtracting offset moves the rectangle into drawing coordinates. For
                    // example, Position.X 100, Area.X 4 and offset.X 40 give x 64.
                    var xPos = (int)(pos.X + adjustedSource.X - offset.X);
                    var yPos = (int)(pos.Y + adjustedSource.Y - offset.Y);
                    var rec = new Microsoft.Xna.Framework.Rectangle(xPos, yPos, adjustedSource.Width, adjustedSource.Height);
                    // As with any SpriteBatch.Draw, this must run between the batch's Begin and
                    // End.
                    spriteBatch.Draw(entityColliderDummy, rec, entityColliderDummy.Bounds, Microsoft.Xna.Framework.Color.White);
                }

            }
        }
    }
}
