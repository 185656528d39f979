/*
 * Draws each entity that has both a transform and a sprite through a shared SpriteBatch, which is
 * passed in and not begun or ended here. Positions can be made relative to the parent entity. They
 * are snapped to whole pixels and then shifted by the camera offset the caller supplies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MGGamecode.Components;
using MGGamecode.Core;

namespace MGGamecode.GameSystems
{
    class SpriteRenderSystem : GameSystem
    {
        private SpriteBatch spriteBatch;

        public SpriteRenderSystem(SpriteBatch spriteBatch)
        {
            this.spriteBatch = spriteBatch;
        }

        public override bool CanProcess(Entity entity)
        {
            // Check if we have all the components we depend on
            bool foundPosition = false, foundSprite = false;
            // Scans the whole list rather than stopping early; only the presence of each type
            // matters, not how many there are.
            entity.Components.ForEach(component =>
            {
                if (component is TransformComponent)
                { foundPosition = true; }
                if (component is SpriteComponent)
                { foundSprite = true; }
            });
            return foundPosition && foundSprite;
        }

        public override void Update(Entity entity, int timePassed)
        {

        }

        public override void Render(Entity entity, int timePassed, Vector2 offset)
        {
            var transform = entity.GetFirstComponent<TransformComponent>();
            var sprite = entity.GetFirstComponent<SpriteComponent>();

            Vector2 position = transform.Position;
            // Only entities marked with ParentRelativeComponent add the parent's position; a
            // parent without a transform leaves the position unchanged.
            if(entity.HasParent && entity.GetFirstComponent<ParentRelativeComponent>() != null)
            {
                var parent = entity.Parent;
                var parentTrans = parent.GetFirstComponent<TransformComponent>();

                if(parentTrans != null)
                {
                    position += parentTrans.Position;
                }
            }
            // Casting truncates toward zero, so a sprite at 10.7 is drawn at 10 before the offset
            // is subtracted.
            var x = (int)position.X;
            var y = (int)position.Y;
            Vector2 finalPosition = new Vector2(x, y) - offset;


            SpriteEffects spriteEffects = sprite.MirrorX ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            // With both flags set, the effects combine into a flip on both axes.
            spriteEffects |= sprite.MirrorY ? SpriteEffects.FlipVertically : SpriteEffects.None;

            spriteBatch.Draw(
                sprite.Sprite,
                finalPosition,
                sprite.Area,
                Color.White, // color
                0f, // rotation
                Vector2.Zero, // origin
                sprite.Scale, // scale
                spriteEffects,
                0.0f // layer depth
            );
        }
    }
}
