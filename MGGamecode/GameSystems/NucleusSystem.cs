/*
 * Handles nuclei, meaning entities with both a NucleusComponent and a collision component. Each
 * update reapplies a 16 by 16 collision box and hooks OnEntityCollision as the callback. When the
 * NucleusComponent is marked destroyed, the entity is destroyed and replaced by an explosion
 * entity that plays a one-shot animation and then destroys itself. The collision callback lets
 * parasites latch on and chip away at nucleus health, while GobblerSystem counts the gobble
 * cooldown down and releases parasites once their nucleus is gone.
 */
using System.Collections.Generic;
using MGGamecode.Components;
using MGGamecode.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MGGamecode.GameSystems
{
    public class NucleusSystem : GameSystem
    {
        private readonly List<Entity> entityList;
        private readonly Texture2D spriteSheet;

        /// <summary>
        /// Shared template for the explosion: seven 64 by 64 frames along the top row from x = 64
        /// to x = 448, each shown for a delay of 50, played once.
        /// </summary>
        public static readonly AnimationComponent Animation = new AnimationComponent
        {
            Animations = new Dictionary<string, List<Rectangle>>
                {
                    {
                        "boom",
                        new List<Rectangle>
                        {
                            new Rectangle(64, 0, 64, 64),
                            new Rectangle(128, 0, 64, 64),
                            new Rectangle(192, 0, 64, 64),
                            new Rectangle(256, 0, 64, 64),
                            new Rectangle(320, 0, 64, 64),
                            new Rectangle(384, 0, 64, 64),
                            new Rectangle(448, 0, 64, 64)
                        }
                    }
                },
            Current = "boom",
            Delay = 50,
            OneShot = true
        };

        public NucleusSystem(List<Entity> entityList, Texture2D spriteSheet)
        {
            this.entityList = entityList;
            this.spriteSheet = spriteSheet;
        }

        public override bool CanProcess(Entity entity)
        {
            bool foundNucleus = false;
            bool foundCollision = false;
            entity.Components.ForEach(component =>
            {
                if (component is NucleusComponent)
                {
                    foundNucleus = true;
                }
                if (component is EntityCollisionComponent)
                {
                    foundCollision = true;
                }
            });
            return foundNucleus && foundCollision;
        }

        public override void Update(Entity entity, int timePassed)
        {
            // A destroyed entity no longer gets the collision setup and cannot spawn a second
            // explosion.
            if (entity.IsDestroyed)
            {
                return;
            }
            NucleusComponent nucleus = entity.GetFirstComponent<NucleusComponent>();
            EntityCollisionComponent coll = entity.GetFirstComponent<EntityCollisionComponent>();
            // Reassigned on every update, so any other value set on this component's area or
            // callback is overwritten.
            coll.Area = new Rectangle(0, 0, 16, 16);
            coll.Callback = OnEntityCollision;

            if (nucleus.IsDestroyed)
            {
                //Create explosion entity
                Entity explosion = new Entity();
                TransformComponent explosionTransform = explosion.AddComponent<TransformComponent>();
                TransformComponent nucleusTransform = entity.GetFirstComponent<TransformComponent>();
                if (nucleusTransform != null)
                {
                    // Shifted up and left by 16: a nucleus at (100, 100) explodes at (84, 84).
                    // Without a nucleus transform the explosion keeps the new transform's default
                    // position.
                    explosionTransform.Position = nucleusTransform.Position + new Vector2(-16, -16);
                }
                SpriteComponent explosionSprite = explosion.AddComponent<SpriteComponent>();
                explosionSprite.Sprite = spriteSheet;
                explosionSprite.Area = new Rectangle(128, 32, 32, 32);
                AnimationComponent explosionAnimation = explosion.AddComponent<AnimationComponent>(Animation);
                // The explosion removes itself through its own animation callback.
                explosionAnimation.Callback = (self, animation) => self.Destroy();

                entity.Destroy();
                entityList.Add(explosion);
            }
        }

        public override void Render(Entity entity, int timePassed, Vector2 offset)
        {
            //no-op
        }

        public void OnEntityCollision(EntityCollisionComponent.CollisionInfo self, EntityCollisionComponent.CollisionInfo other)
        {
            GobbleComponent gobble = other.Entity.GetFirstComponent<GobbleComponent>();
            EnemyComponent enemy = other.Entity.GetFirstComponent<EnemyComponent>();
            ParasiteMovementComponent movement = other.Entity.GetFirstComponent<ParasiteMovementComponent>();
            // First contact: only an enemy with parasite movement and no gobble yet latches on,
            // recording this nucleus and its owner and speeding its animation from a delay of 50
            // to 20.
            if (enemy != null && movement != null && gobble == null)
            {
                gobble = other.Entity.AddComponent<GobbleComponent>();
                gobble.Nucleus = self.Entity.GetFirstComponent<NucleusComponent>();
                gobble.OwningEnemy = other.Entity;
                AnimationComponent animation = other.Entity.GetFirstComponent<AnimationComponent>();
                if (animation != null && animation.Delay == 50)
                {
                    animation.Delay = 20;
                }
            }
            else if (enemy != null && gobble != null && gobble.Cooldown <= 0 && gobble.Nucleus.Health > 0)
            {
                // Later contacts by any enemy already holding a gobble take one health point per
                // cooldown from the nucleus recorded in the gobble, which may differ from the one
                // being touched. The cooldown then refills from Delay, which GobblerSystem counts
                // down in seconds.
                gobble.Nucleus.Health -= 1;
                gobble.Cooldown = gobble.Delay;
            }
        }
    }
}
