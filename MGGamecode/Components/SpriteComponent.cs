/*
 * Holds what is needed to draw one region of a texture: the source rectangle, horizontal and
 * vertical flips and a uniform scale, which the sprite renderer reads each time it draws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MGGamecode.Core;

namespace MGGamecode.Components
{
    public class SpriteComponent : Component<SpriteComponent>
    {
        public Texture2D Sprite { get; set; }
        public Rectangle Area { get; set; }
        public bool MirrorX { get; set; }
        public bool MirrorY { get; set; }
        public float Scale { get; set; }

        public SpriteComponent()
        {
            // Scale defaults to 1, so a sprite added with no arguments draws at the texture's own
            // size.
            this.Scale = 1.0f;
        }

        public SpriteComponent(Texture2D sprite, Rectangle area, bool mirrorX, bool mirrorY, float scale)
        {
            this.Sprite = sprite;
            this.Area = area;
            this.MirrorX = mirrorX;
            this.Scale = scale;
            this.MirrorY = mirrorY;
        }

        public override SpriteComponent Clone()
        {
            return new SpriteComponent(this.Sprite, this.Area, this.MirrorX, this.MirrorY, this.Scale);
        }
    }
}
