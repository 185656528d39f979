/*
 * Steers enemies. Every ThinkDelay it recomputes the Direction of a ChasingMovementComponent
 * toward its player, turned by a random angle. In the same step it points a
 * ParasiteMovementComponent toward its Target. Between think steps it only counts the cooldown
 * down.
 */
using MGGamecode.Components;
using MGGamecode.Core;
using Microsoft.Xna.Framework;
using System;

namespace MGGamecode.GameSystems
{
    public class EnemyAiSystem : GameSystem
    {
        public override bool CanProcess(Entity entity)
        {
            var foundEnemy = false;
            var foundPos = false;

            entity.Components.ForEach(component =>
                                          {
                                              if (component is EnemyComponent)
                                              {
                                                  foundEnemy = true;
                                              }
                                              if (component is TransformComponent)
                                              {
                                                  foundPos = true;
                                              }
                                          });

            return foundEnemy && foundPos;
        }

        public override void Update(Entity entity, int timePassed)
        {
            var enemyComponent = entity.GetFirstComponent<EnemyComponent>();
            // A think step resets the cooldown without subtracting that update's time. Example:
            // ThinkDelay 0.5 with timePassed 16 per update reaches -0.012 after 32 decrements, so
            // the recompute happens on the 33rd update.
            if (enemyComponent.ThinkCooldown <= 0)
            {
                SetDirection(entity, enemyComponent);
                enemyComponent.ThinkCooldown = enemyComponent.ThinkDelay;
            }
            else{
                // timePassed is divided by 1000 so it is counted on the same scale as ThinkDelay.
                enemyComponent.ThinkCooldown -= (timePassed / 1000f);
            }
        }

        private static void SetDirection(Entity entity, EnemyComponent enemyComponent)
        {
            // An entity may have both movement kinds; each one present is updated independently.
            var chasingMovement = entity.GetFirstComponent<ChasingMovementComponent>();
            if (chasingMovement != null)
            {
                chasingMovement.Direction = CalculateChasingMovement(enemyComponent, entity, chasingMovement.Player);
            }

            var parasiteMovement = entity.GetFirstComponent<ParasiteMovementComponent>();
            if (parasiteMovement != null)
            {
                parasiteMovement.Direction = CalculateParasiteMovement(enemyComponent, entity);
            }
        }

        private static Vector2 CalculateChasingMovement(EnemyComponent enemyComponent, Entity entity, Player player)
        {
            var playerPos = player.Position;

            var transform = entity.GetFirstComponent<TransformComponent>();


            var  pos = transform.Position;

            // Aims from the enemy position offset by (16,16) to the player position offset by
            // (24,24). The vector is normalized and scaled, so its length equals Speed.
            var directionToPlayer = Vector2.Normalize((playerPos + new Vector2( 24, 24)) - (pos + new Vector2(16,16))) * enemyComponent.Speed;

            // The vector is then turned by a random angle, always in the same rotational sense, so
            // the enemy veers instead of heading straight at the player.
            return Rotate(directionToPlayer, CalculateRandomDeviation());
        }

        /// <summary>
        /// One generator, shared by every enemy.
        /// </summary>
        private static System.Random randomizer = new System.Random();
        private static float CalculateRandomDeviation()
        {
            // Next(90) yields an integer from 0 to 89, converted from degrees to radians.
            return randomizer.Next(90) * (MathHelper.Pi / 180);
        }

        /// <summary>
        /// The standard 2D rotation keeps the vector's length; for example, (1,0) turned by pi/2
        /// gives about (0,1).
        /// </summary>
        private static Vector2 Rotate(Vector2 vector, float radians)
        {
            var x = (vector.X * (float)Math.Cos(radians)) - (vector.Y * (float)Math.Sin(radians));
            var y = (vector.X * (float)Math.Sin(radians)) + (vector.Y * (float)Math.Cos(radians));
            return new Vector2(x, y);
        }

        private static Vector2 CalculateParasiteMovement(EnemyComponent enemyComponent, Entity entity)
        {
            var transform = entity.GetFirstComponent<TransformComponent>();
            var parasite = entity.GetFirstComponent<ParasiteMovementComponent>();
            var toTarget = parasite.Target - transform.Position;
            // At the target exactly there is no direction to normalize, so a zero vector is
            // returned. Otherwise the result has length Speed.
            return toTarget == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(toTarget) * enemyComponent.Speed;
        }

        public override void Render(Entity entity, int timePassed, Vector2 offset)
        {
        }
    }
}
