using System.Collections.Generic;
using MGGamecode.Components;
using MGGamecode.Core;

namespace MGGamecode.GameSystems
{
	public class AnimationSystem : GameSystem
	{
		public override bool CanProcess(Entity entity)
		{
			var foundAnimation = false;
			var foundSprite = false;

			entity.Components.ForEach(component =>
			{
				if (component is AnimationComponent)
				{
					foundAnimation = true;
				}
				if (component is SpriteComponent)
				{
					foundSprite = true;
				}
			});

			return foundAnimation && foundSprite;
		}

		public override void Update(Entity entity, int timePassed)
		{
			var c = entity.GetFirstComponent<AnimationComponent>();

			if (!c.Active)
			{
				return;
			}

			List<Microsoft.Xna.Framework.Rectangle> current;
			if (!c.Animations.TryGetValue(c.Current, out current))
			{
				return;
			}

			if (current.Count < 1)
			{
				return;
			}

			c.Timer -= timePassed;
			if (c.Timer <= 0 && current.Count > 1)
			{
				while (c.Timer <= 0)
				{
					c.Timer += c.Delay;
				}
				c.Frame += 1;
				if (c.OneShot && c.Frame >= current.Count)
				{
					c.Frame = 0;
					c.Active = false;
					if(c.Callback!=null)
					{
						c.Callback(entity,c);
					}
					return;
				}
				c.Frame %= current.Count;
			}

			var s = entity.GetFirstComponent<SpriteComponent>();
			s.Area = current[c.Frame%current.Count];
		}

		public override void Render(Entity entity, int timePassed, Microsoft.Xna.Framework.Vector2 offset)
		{
		}
	}
}
