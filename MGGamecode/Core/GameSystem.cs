/*
 * Contract for systems: CanProcess selects entities, then Update and Render are called per entity
 * with the elapsed time.
 */
using Microsoft.Xna.Framework;

namespace MGGamecode.Core
{
	public abstract class GameSystem
	{
		public abstract bool CanProcess(Entity entity);
		public abstract void Update(Entity entity, int timePassed);
		public abstract void Render(Entity entity, int timePassed, Microsoft.Xna.Framework.Vector2 offset);
	}
}
