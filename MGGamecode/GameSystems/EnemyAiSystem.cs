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
            if (enemyComponent.ThinkCooldown <= 0)
            {
                SetDirection(entity, enemyComponent);
                enemyComponent.ThinkCooldown = enemyComponent.ThinkDelay;
            }
            else{
                enemyComponent.ThinkCooldown -= (timePassed / 1000f);
            }
        }

        private static void SetDirection(Entity entity, EnemyComponent enemyComponent)
        {
            var chasingMovement = entity.GetFirstComponent<ChasingMovementComponent>();
            if (chasingMovement != null)
            {
                chasingMovement.Direction = CalculateChasingMovement(enemyComponent, entity, chasingMovement.Player);
            }

            var paraitMovement = entity.GetFirstComponent<ParasiteMovementComponent>();
            if (paraitMovement != null)
            {
                paraitMovement.Direction = CalculateParasiteMovement(enemyComponent, entity);
            }
        }

        private static Vector2 CalculateChasingMovement(EnemyComponent enemyComponent, Entity entity, Player player)
        {
            var playerPos = player.Position;

            var transform = entity.GetFirstComponent<TransformComponent>();


            var  pos = transform.Position;

            var directionToPlayer = Vector2.Normalize((playerPos + new Vector2( 24, 24)) - (pos + new Vector2(16,16))) * enemyComponent.Speed;

            var randomVector = Rotate(directionToPlayer, CalculateRandomDeviation());

            return randomVector;
        }

        private static System.Random randomizer = new System.Random();
        private static float CalculateRandomDeviation()
        {
            var r = randomizer.Next(90) * 0.017453292f;
            return r;
        }

        private static Vector2 Rotate(Vector2 vector, float radians)
        {
            var res = (vector.X * (float)Math.Cos(radians)) - (vector.Y * (float)Math.Sin(radians));
            var res2 = (vector.X * (float)Math.Sin(radians)) + (vector.Y * (float)Math.Cos(radians));
            return new Vector2(res, res2);
        }

        private static Vector2 CalculateParasiteMovement(EnemyComponent enemyComponent, Entity entity)
        {
            var transform = entity.GetFirstComponent<TransformComponent>();
            var parasit = entity.GetFirstComponent<ParasiteMovementComponent>();
            var toTarget = parasit.Target - transform.Position;
            var directionToPlayer = toTarget == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(toTarget) * enemyComponent.Speed;
            return directionToPlayer;
        }

        public override void Render(Entity entity, int timePassed, Vector2 offset)
        {
        }
    }
}
