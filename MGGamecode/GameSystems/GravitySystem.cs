/*
 * Accelerates the GravityComponent direction of every entity that has one; rendering does nothing.
 */
using MGGamecode.Components;
using MGGamecode.Core;
using Microsoft.Xna.Framework;

namespace MGGamecode.GameSystems
{
    //This is the game-system that takes care of updating any entity to fall down thanks to gravity.
    public class GravitySystem : GameSystem
    {
        /// <summary>
        /// Vertical speed ceiling: growth stops once Direction.Y reaches this value, 7.5 unless
        /// changed.
        /// </summary>
        public float MagicTopVelocity { get; set; }

        public GravitySystem()
        {
            MagicTopVelocity = 7.5f;
        }

        public override bool CanProcess(Entity entity)
        {
            return entity.GetFirstComponent<GravityComponent>() != null;
        }

        public override void Update(Entity entity, int timePassed)
        {
            IncreaseVelocity(entity, timePassed);
        }

        private void IncreaseVelocity(Entity entity, int timePassed)
        {
            GravityComponent gravity = entity.GetFirstComponent<GravityComponent>();
            if (gravity.Direction.Y < MagicTopVelocity)
            {
                // Scales the whole vector by 1 plus the elapsed seconds: a Y of 2 after 100 ms
                // becomes 2.2, and X grows by the same factor. The check runs before the step, so
                // a Y of 7.4 can end at 8.14.
                gravity.Direction += (gravity.Direction * (timePassed / 1000f));
            }
        }

        public override void Render(Entity entity, int timePassed, Vector2 offset)
        {
            //no-op
        }
    }
}
