/*
 * Advances an entity's AnimationComponent by elapsed time and copies the current frame rectangle
 * into its SpriteComponent's Area. CanProcess requires both components, so Update can fetch them
 * without null checks.
 */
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
			var animation = entity.GetFirstComponent<AnimationComponent>();

			if (!animation.Active)
			{
				return;
			}

			List<Microsoft.Xna.Framework.Rectangle> current;
			// An unknown animation name leaves the sprite unchanged.
			if (!animation.Animations.TryGetValue(animation.Current, out current))
			{
				return;
			}

			if (current.Count < 1)
			{
				return;
			}

			animation.Timer -= timePassed;
			// A single-frame list never advances, but the sprite still receives that frame below.
			if (animation.Timer <= 0 && current.Count > 1)
			{
				// The timer is refilled by Delay until it is positive, so at most one frame
				// advances per update however much time passed. Example: Delay 50, Timer 10,
				// timePassed 120 gives -110, then -60, -10 and 40, and Frame rises by one.
				while (animation.Timer <= 0)
				{
					animation.Timer += animation.Delay;
				}
				animation.Frame += 1;
				// A one-shot animation past its last frame rewinds to 0, deactivates and notifies
				// Callback. The early return leaves the sprite showing the last frame.
				if (animation.OneShot && animation.Frame >= current.Count)
				{
					animation.Frame = 0;
					animation.Active = false;
					if(animation.Callback!=null)
					{
						animation.Callback(entity,animation);
					}
					return;
				}
				// Looping animations wrap; for example, frame 8 of 8 becomes 0.
				animation.Frame %= current.Count;
			}

			var sprite = entity.GetFirstComponent<SpriteComponent>();
			sprite.Area = current[animation.Frame%current.Count];
		}

		public override void Render(Entity entity, int timePassed, Microsoft.Xna.Framework.Vector2 offset)
		{
		}
	}
}
