/*
 * Spawns chasing and parasite enemies from every entity that has both a transform and an
 * EnemySpawnerComponent. Each spawner alternates between two states. When inactive, Update rolls a
 * timer from its cooldown plus or minus ten percent and activates it. While active, the timer
 * counts down; once it drops below zero, one of the two enemy kinds is picked at random and
 * spawned if its cap allows, and the spawner goes inactive so it rerolls. New enemies are built by
 * SpawnEntity, given sprites, animation and a collision box, appended to the shared entity list
 * and given a child overlay entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MGGamecode.Components;
using MGGamecode.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MGGamecode.GameSystems
{
    public class EnemySpawnSystem : GameSystem
    {
        private readonly Random randomizer = new Random();
        private readonly List<Entity> entityList;
        private readonly Texture2D chasingEnemySprites;
        private readonly Texture2D parasiteEnemySprites;
        private readonly Player player;
        /// <summary>
        /// Enemies this system has spawned, shared across every spawner it processes, so each
        /// spawner's cap is compared against the combined live count of that kind from all
        /// spawners.
        /// </summary>
        private readonly List<Entity> spawnedChasers;
        private readonly List<Entity> spawnedParasites;
        private readonly List<NucleusComponent> nucleusComponents;

        public EnemySpawnSystem(List<Entity> entityList, Texture2D chasingEnemySprites, Texture2D parasiteEnemySprites, Player player, List<NucleusComponent> nucleusComponents)
        {
            this.entityList = entityList;
            this.chasingEnemySprites = chasingEnemySprites;
            this.parasiteEnemySprites = parasiteEnemySprites;
            this.player = player;
            this.nucleusComponents = nucleusComponents;
            this.spawnedChasers = new List<Entity>();
            this.spawnedParasites = new List<Entity>();
        }

        public override bool CanProcess(Entity entity)
        {
            bool foundPosition = false;
            bool foundSpawner = false;
            entity.Components.ForEach(component =>
            {
                if (component is TransformComponent)
                {
                    foundPosition = true;
                }
                if (component is EnemySpawnerComponent)
                {
                    foundSpawner = true;
                }
            });
            return foundPosition && foundSpawner;
        }

        public override void Update(Entity entity, int timePassed)
        {
            TransformComponent transform = entity.GetFirstComponent<TransformComponent>();
            EnemySpawnerComponent spawner = entity.GetFirstComponent<EnemySpawnerComponent>();
            // Pruned on every update so enemies flagged destroyed stop counting toward the caps.
            RemoveDestroyedEnemies();

            // An inactive spawner only reschedules here; no countdown or spawn happens in the same
            // update.
            if (!spawner.Active)
            {
                //just spawned something maybe
                int cooldown = spawner.CoolDown;
                // Integer arithmetic: a cooldown of 1000 gives a variation of 100, and Next(200) -
                // 100 yields a timer from 900 to 1099. Cooldowns under 10 give a variation of 0,
                // and Next(0) returns 0, so the timer equals the cooldown.
                int variation = (cooldown*10/100);
                spawner.SpawnTimer = cooldown + (randomizer.Next(2 * variation) - variation);
                spawner.Active = true;
                return;
            }

            spawner.SpawnTimer -= timePassed;

            if (spawner.SpawnTimer < 0)
            {
                // A coin flip picks the kind; if that kind is at its cap nothing spawns this
                // round, and the other kind is not tried instead.
                switch (randomizer.Next(2))
                {
                    case 0:
                        if (spawnedChasers.Count < spawner.MaxChasingEnemies)
                        {
                            SpawnChasingEnemy(spawner, transform);
                        }
                        // Set even when nothing spawned, so a capped or skipped attempt still
                        // waits for a fresh randomized timer.
                        spawner.Active = false;
                        break;
                    case 1:
                        if (spawnedParasites.Count < spawner.MaxParasiteEnemies)
                        {
                            SpawnParasiteEnemy(spawner, transform);
                        }
                        spawner.Active = false;
                        break;
                }
            }
        }

        private void RemoveDestroyedEnemies()
        {
            spawnedChasers.RemoveAll(t => t.IsDestroyed);
            spawnedParasites.RemoveAll(t => t.IsDestroyed);
        }

        private void SpawnChasingEnemy(EnemySpawnerComponent spawner, TransformComponent transform)
        {
            spawner.SpawnTimer =  spawner.CoolDown;
            // SpawnEntity supplies the shared base components; only the kind-specific fields are
            // filled in below.
            Entity enemy = SpawnEntity<ChasingMovementComponent>(transform);
            ChasingMovementComponent movement = enemy.GetFirstComponent<ChasingMovementComponent>();
            movement.Player = player;
            SpriteComponent sprite = enemy.GetFirstComponent<SpriteComponent>();
            sprite.Sprite = chasingEnemySprites;
            // Frame in the fourth 32-pixel column of the first row of the chaser sheet.
            sprite.Area = new Rectangle(3*32, 0, 32, 32);
            enemy.AddComponent<AnimationComponent>(EnemyAnimationSystem.SmallEnemyAnimation);
            EntityCollisionComponent coll = enemy.AddComponent<EntityCollisionComponent>();
            // Collision box of 20 by 19 pixels at offset (6, 7).
            coll.Area = new Rectangle(6,7,20,19);

            entityList.Add(enemy);
            spawnedChasers.Add(enemy);

            // A second sprite layered on the enemy: it sits at (0, 0), carries
            // ParentRelativeComponent and is attached through AddChild rather than added to the
            // entity list.
            Entity child = new Entity();
            TransformComponent childTransform = child.AddComponent<TransformComponent>();
            childTransform.Position = new Vector2(0f, 0f);
            SpriteComponent childSprite = child.AddComponent<SpriteComponent>();
            childSprite.Sprite = chasingEnemySprites;
            childSprite.Area = new Rectangle(0, 32, 32, 32);
            child.AddComponent<ParentRelativeComponent>();
            enemy.AddChild(child);
        }

        private void SpawnParasiteEnemy(EnemySpawnerComponent spawner, TransformComponent transform)
        {
            // Parasites need a live nucleus to target; with none left this returns before touching
            // the timer or creating anything, and Update still deactivates the spawner.
            List<NucleusComponent> nucleusList = nucleusComponents.Where(n => !n.IsDestroyed).ToList();
            if (nucleusList.Count < 1)
            {
                return;
            }

            spawner.SpawnTimer = spawner.CoolDown;
            Entity enemy = SpawnEntity<ParasiteMovementComponent>(transform);
            ParasiteMovementComponent movement = enemy.GetFirstComponent<ParasiteMovementComponent>();
            movement.Target = GetRandomNucleusPosition(nucleusList);
            EnemyComponent enemyComponent = enemy.GetFirstComponent<EnemyComponent>();
            // Parasites get an explicit speed of 0.5; the chaser path does not set this field.
            enemyComponent.Speed = 0.5f;
            SpriteComponent sprite = enemy.GetFirstComponent<SpriteComponent>();
            sprite.Sprite = parasiteEnemySprites;
            sprite.Area = new Rectangle(32, 0, 32, 32);
            enemy.AddComponent<AnimationComponent>(EnemyAnimationSystem.SmallEnemyAnimation);
            EntityCollisionComponent coll = enemy.AddComponent<EntityCollisionComponent>();
            coll.Area = new Rectangle(6, 7, 20, 19);

            entityList.Add(enemy);
            spawnedParasites.Add(enemy);

            Entity child = new Entity();
            TransformComponent childTransform = child.AddComponent<TransformComponent>();
            childTransform.Position = new Vector2(0f, 0f);
            SpriteComponent childSprite = child.AddComponent<SpriteComponent>();
            childSprite.Sprite = chasingEnemySprites;
            childSprite.Area = new Rectangle(32, 32, 32, 32);
            child.AddComponent<ParentRelativeComponent>();
            enemy.AddChild(child);
        }

        private Vector2 GetRandomNucleusPosition(List<NucleusComponent> components)
        {
            // Next(Count) is already below Count, so the index is in range; callers ensure the
            // list is nonempty, since an empty one would throw.
            return components[randomizer.Next(components.Count)%components.Count].Position;
        }

        private Entity SpawnEntity<T>(TransformComponent transform) where T: IComponent, new()
        {
            Entity enemy = new Entity();
            // The spawner's own TransformComponent object is passed in, not a new one positioned
            // from it.
            enemy.AddComponent(transform);
            enemy.AddComponent<SpriteComponent>();
            // Both a plain MovementComponent and the kind-specific T are added; callers fetch the
            // specific one by its type with GetFirstComponent.
            enemy.AddComponent<MovementComponent>();
            enemy.AddComponent<EnemyComponent>();
            enemy.AddComponent<T>();

            return enemy;
        }

        public override void Render(Entity entity, int timePassed, Vector2 offset)
        {
            //do nothing
        }
    }
}
