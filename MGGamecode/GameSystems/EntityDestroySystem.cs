/*
 * Runs on every entity each update and adds to the destroy list supplied at construction any
 * entity already flagged destroyed or whose LifeTimeComponent has counted down past zero.
 */
using System.Collections.Generic;
using MGGamecode.Components;
using MGGamecode.Core;
using Microsoft.Xna.Framework;

namespace MGGamecode.GameSystems
{
    //The game-system that takes care of checking destroyed entities and to remove destroyed entities if their lifetime expires.
    public class EntityDestroySystem : GameSystem
    {
        private readonly List<Entity> destroyList;

        public EntityDestroySystem(List<Entity> destroyList)
        {
            this.destroyList = destroyList;
        }

        public override bool CanProcess(Entity entity)
        {
            return true;
        }

        public override void Update(Entity entity, int timePassed)
        {
            if (entity.IsDestroyed)
            {
                destroyList.Add(entity);
                // Returning early keeps a destroyed entity from being added a second time by the
                // lifetime check in the same update.
                return;
            }
            LifeTimeComponent lifeTime = entity.GetFirstComponent<LifeTimeComponent>();
            if (lifeTime != null)
            {
                lifeTime.Lifetime -= timePassed;
                // Strictly below zero: a lifetime of 100 survives updates totalling exactly 100 ms
                // and is queued on the next one.
                if (lifeTime.Lifetime < 0)
                {
                    destroyList.Add(entity);
                }
            }
        }

        public override void Render(Entity entity, int timePassed, Vector2 offset)
        {
            //no-op
        }
    }
}
