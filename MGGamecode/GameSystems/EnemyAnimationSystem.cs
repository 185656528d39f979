/*
 * Offsets the visual of enemy entities. For an enemy with animation, sprite and movement
 * components, it takes the current movement direction and places the entity's first child at that
 * direction times 4. It also provides SmallEnemyAnimation, a ready-made eight-frame definition.
 */
using MGGamecode.Components;
using MGGamecode.Core;
using System.Collections.Generic;
using System.Linq;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace MGGamecode.GameSystems
{
    public class EnemyAnimationSystem : GameSystem
    {
        /// <summary>
        /// One static instance: an entity holding it directly shares Frame and Timer with every
        /// other holder, while Clone gives an independent copy. Initializers run in order, so
        /// Current is set while Delay is still 0. Timer therefore starts at 0, and the first update
        /// with positive elapsed time moves straight to frame 1.
        /// </summary>
        public static readonly AnimationComponent SmallEnemyAnimation = new AnimationComponent()
        {
            Animations =
                new Dictionary<string, List<Microsoft.Xna.Framework.Rectangle>>()
                                          {
                                              {
                                                  "wobble", new List<Microsoft.Xna.Framework.Rectangle>()
                                                                {
                                                                    new Microsoft.Xna.Framework.Rectangle(0, 0, 32,32),
                                                                    new Microsoft.Xna.Framework.Rectangle(32, 0, 32,32),
                                                                    new Microsoft.Xna.Framework.Rectangle(64, 0, 32,32),
                                                                    new Microsoft.Xna.Framework.Rectangle(96, 0, 32,32),
                                                                    new Microsoft.Xna.Framework.Rectangle(128, 0, 32,32),
                                                                    new Microsoft.Xna.Framework.Rectangle(160, 0, 32,32),
                                                                    new Microsoft.Xna.Framework.Rectangle(192, 0, 32,32),
                                                                    new Microsoft.Xna.Framework.Rectangle(224, 0, 32,32)
                                                                }
                                                  }
                                          }, Current = "wobble", Delay = 50
        };

        public override bool CanProcess(Entity entity)
        {
            var foundAnimation = false;
            var foundSprite = false;
            var foundEnemy = false;
            var foundMovement = false;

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
                                              if (component is EnemyComponent)
                                              {
                                                  foundEnemy = true;
                                              }
                                              // Subclasses such as ChasingMovementComponent and
                                              // GravityComponent also match through is.
                                              if (component is MovementComponent)
                                              {
                                                  foundMovement = true;
                                              }
                                          });


            return foundAnimation && foundSprite && foundEnemy && foundMovement;
        }

        public override void Update(Entity entity, int timePassed)
        {
            // This is the base direction. A chasing or parasite component found below replaces it,
            // and the parasite one wins when both exist.
            var enemyMovement = entity.GetFirstComponent<MovementComponent>();

            // Enemies without children get no visual offset.
            if (entity.HasChildren)
            {
                // Only the first child is treated as the visual.
                var visual = entity.Children.First();
                var direction = enemyMovement.Direction;

                // EnemyAiSystem refreshes this Direction only once per ThinkDelay, so the offset
                // changes in steps.
                var chasingMovement = entity.GetFirstComponent<ChasingMovementComponent>();
                if (chasingMovement != null)
                {
                    direction = chasingMovement.Direction;
                }

                var parasiteMovement = entity.GetFirstComponent<ParasiteMovementComponent>();
                if (parasiteMovement != null)
                {
                    direction = parasiteMovement.Direction;
                }

                var visualTransform = visual.GetFirstComponent<TransformComponent>();
                if (visualTransform != null)
                {
                    // Overwrites the child's Position outright. For example, a chasing direction
                    // of length 0.75, the default Speed, puts the child 3 units out along the
                    // direction of travel.
                    visualTransform.Position = direction * 4;
                }
            }
        }

        public override void Render(Entity entity, int timePassed, Vector2 offset)
        {
        }
    }
}
