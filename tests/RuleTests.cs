/*
 * Checks the rules under the game's jobs one piece at a time, mostly on bare entities and systems
 * with no Main. It covers splitting a vector into directions, platform movement in a walled box,
 * animation timing, spawn caps, nucleus bites, the gun's cone and choice of target, and how
 * entities keep components and children. The Box helper writes its own map and steps gravity, the
 * player and movement by hand, so each frame's input is exact. Only the gun test runs through
 * Main, because it needs input, the weapon and collision working together.
 */
using System.Collections.Generic;
using System.Linq;
using MGGamecode;
using MGGamecode.Components;
using MGGamecode.Core;
using MGGamecode.GameSystems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.GameFixture;

namespace Tests
{
    // The rules, branches and error paths that the jobs rest on.
    [Collection("game")]
    public class RuleTests
    {
        readonly GameFixture fixture;
        readonly Texture2D tiles;

        public RuleTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // One tile sheet is passed for every texture argument where the picture itself doesn't
            // matter.
            tiles = fixture.Game.Content.Load<Texture2D>("images/tiles");
        }

        /// <summary>
        /// When both parts of the vector are the same size, the result is a diagonal. A part of 1
        /// beside 0.4 gives the straight direction, and the zero vector gives None.
        /// </summary>
        [Fact]
        public void GetDirectionSplitsAVectorIntoEightDirectionsAndNone()
        {
            Assert.Equal(Direction.UpLeft, Player.GetDirection(new Vector2(-0.7f, -0.7f)));
            Assert.Equal(Direction.DownLeft, Player.GetDirection(new Vector2(-0.7f, 0.7f)));
            Assert.Equal(Direction.Left, Player.GetDirection(new Vector2(-1, 0.4f)));
            Assert.Equal(Direction.UpRight, Player.GetDirection(new Vector2(0.5f, -0.5f)));
            Assert.Equal(Direction.DownRight, Player.GetDirection(new Vector2(0.7f, 0.7f)));
            Assert.Equal(Direction.Right, Player.GetDirection(new Vector2(1, -0.4f)));
            Assert.Equal(Direction.Up, Player.GetDirection(new Vector2(0.4f, -1)));
            Assert.Equal(Direction.Down, Player.GetDirection(new Vector2(-0.4f, 1)));
            Assert.Equal(Direction.None, Player.GetDirection(Vector2.Zero));
        }

        // A 12 x 30 tile box: walls all round, and a low ceiling over the floor at the left.
        class Box
        {
            public readonly Player Player;
            readonly GravitySystem gravity = new GravitySystem();
            readonly MovementSystem movement;

            public Box(GameFixture fixture, Texture2D tiles, Vector2 start)
            {
                // The map is 12 tiles wide and 30 high, which at 16 px tiles is 192 x 480 px.
                var platforms = new int[12 * 30];
                for (int i = 0; i < platforms.Length; i++)
                {
                    int x = i % 12, y = i / 12;
                    platforms[i] = x == 0 || x == 11 || y == 0 || y == 29 || (y == 26 && x <= 4) ? 1 : 0;
                }
                // Walls go in the second of the three layers, the one Level builds platforms from.
                // The first and third layers are empty.
                WriteMap("box", 12, new int[12 * 30], platforms, new int[12 * 30]);
                var level = new Level(tiles, new Point(320, 240), null);
                level.Load("box");
                movement = new MovementSystem(level);
                Player = new Player(tiles, tiles, tiles, start, fixture.Game.Content.Load<SoundEffect>("sounds/jump"));
            }

            public float Y { get { return Player.Position.Y; } }

            // One frame in the order that Main runs the systems, with the given walk and jump input.
            public void Step(float walk, bool jump, int frames = 1)
            {
                for (int i = 0; i < frames; i++)
                {
                    // Input is written again every frame, so it stays held for all frames of one
                    // call.
                    Player.Entity.GetFirstComponent<MovementComponent>().Direction = new Vector2(walk, 0);
                    Player.Entity.GetFirstComponent<InputReceiverComponent>().JumpPressed = jump;
                    gravity.Update(Player.Entity, 16);
                    Player.Update(16);
                    movement.Update(Player.Entity, 16);
                }
            }
        }

        /// <summary>
        /// The player starts in mid-air at (100, 300). Pressing jump while falling must not lift
        /// it. After 120 frames it lands at 424 to 425, and a jump from there must rise above 420.
        /// </summary>
        [Fact]
        public void MovementLandsThePlayerOnTheFloorAndOnlyTheGroundGivesAJump()
        {
            var box = new Box(fixture, tiles, new Vector2(100, 300));
            box.Step(0, false, 5);
            float falling = box.Y;
            box.Step(0, true, 5);
            Assert.True(box.Y > falling);

            box.Step(0, false, 120);
            Assert.InRange(box.Y, 424, 425);
            box.Step(0, true, 5);
            Assert.True(box.Y < 420);
        }

        /// <summary>
        /// Starting at x 2 and pushing left, the player stays at x 1 to 2 against the wall, and a
        /// jump there must lift it more than 5 px. After 40 more frames, a second jump at the same
        /// wall must give no rise. Moved to x 143 beside the right wall and pushing right, the
        /// player stays at 143 to 145, and a jump there must work again.
        /// </summary>
        [Fact]
        public void MovementStopsAtWallsAndEachWallGivesOneJump()
        {
            var box = new Box(fixture, tiles, new Vector2(2, 40));
            box.Step(-2, false, 3);
            Assert.InRange(box.Player.Position.X, 1, 2);
            float y = box.Y;
            box.Step(-2, true, 5);
            Assert.True(box.Y < y - 5);

            box.Step(-2, false, 40);
            y = box.Y;
            box.Step(-2, true, 5);
            Assert.True(box.Y >= y);

            box.Player.Position = new Vector2(143, box.Y);
            box.Step(2, false, 3);
            Assert.InRange(box.Player.Position.X, 143, 145);
            y = box.Y;
            box.Step(2, true, 5);
            Assert.True(box.Y < y - 5);
        }

        /// <summary>
        /// The player starts on the floor under the low ceiling. Two frames of jump must lift it,
        /// and 20 frames later it must be back on the floor at 424 to 425.
        /// </summary>
        [Fact]
        public void MovementEndsAJumpAtTheCeiling()
        {
            var box = new Box(fixture, tiles, new Vector2(20, 424));
            box.Step(0, false, 10);
            float ground = box.Y;
            box.Step(0, true, 2);
            Assert.True(box.Y < ground);
            box.Step(0, false, 20);
            Assert.InRange(box.Y, 424, 425);
        }

        /// <summary>
        /// With a 100 ms delay, the time adds up as 60 ms (frame 0), 120 ms (frame 1), then two
        /// more steps of 100 ms (frame 2, then frame 0 again). A looping animation never calls
        /// back. As a one-shot, three steps must call back once and stop it. A further 500 ms must
        /// neither call back again nor move it off frame 0.
        /// </summary>
        [Fact]
        public void AnimationAdvancesFramesByTheDelayAndAOneShotCallsBackOnce()
        {
            var frames = new List<Rectangle> { new Rectangle(0, 0, 1, 1), new Rectangle(1, 0, 1, 1), new Rectangle(2, 0, 1, 1) };
            int done = 0;
            var entity = new Entity();
            var sprite = entity.AddComponent<SpriteComponent>();
            var animation = entity.AddComponent(new AnimationComponent(new Dictionary<string, List<Rectangle>> { { "a", frames } }, true, 100, "a", false, (e, a) => done++));
            var system = new AnimationSystem();

            system.Update(entity, 60);
            Assert.Equal(frames[0], sprite.Area);
            system.Update(entity, 60);
            Assert.Equal(frames[1], sprite.Area);
            system.Update(entity, 100);
            system.Update(entity, 100);
            Assert.Equal(frames[0], sprite.Area);
            Assert.Equal(0, done);

            animation.OneShot = true;
            system.Update(entity, 100);
            system.Update(entity, 100);
            system.Update(entity, 100);
            Assert.Equal(1, done);
            Assert.False(animation.Active);
            system.Update(entity, 500);
            Assert.Equal(1, done);
            Assert.Equal(0, animation.Frame);
        }

        /// <summary>
        /// Each update's 3000 ms is more than the 2500 ms cooldown, and 200 updates are enough to
        /// reach the caps of 3 chasers and 5 parasites.
        /// </summary>
        [Fact]
        public void SpawnersKeepToThreeChasersAndFiveParasitesAndNoParasiteWithoutANucleus()
        {
            var player = new Player(tiles, tiles, tiles, Vector2.Zero, null);
            var nuclei = new List<NucleusComponent> { new NucleusComponent() };
            var entities = new List<Entity>();
            var spawner = new Entity();
            spawner.AddComponent<TransformComponent>();
            spawner.AddComponent<EnemySpawnerComponent>().CoolDown = 2500;
            var system = new EnemySpawnSystem(entities, tiles, tiles, player, nuclei);
            System.Func<Entity, bool> chaser = e => e.GetFirstComponent<ChasingMovementComponent>() != null;

            for (int i = 0; i < 200; i++)
            {
                system.Update(spawner, 3000);
            }
            Assert.Equal(3, entities.Count(chaser));
            Assert.Equal(5, entities.Count(e => !chaser(e)));

            entities.First(chaser).Destroy();
            nuclei[0].Health = 0;
            for (int i = 0; i < 200; i++)
            {
                system.Update(spawner, 3000);
            }
            // The expected 4 counts the destroyed chaser, still in this list, plus one new chaser.
            // The parasite count stays at 5 because the only nucleus has no health left.
            Assert.Equal(4, entities.Count(chaser));
            Assert.Equal(5, entities.Count(e => !chaser(e)));
        }

        [Fact]
        public void ANucleusLatchesOnlyParasitesAndIsBittenOncePerCooldown()
        {
            var nucleusEntity = new Entity();
            var nucleus = nucleusEntity.AddComponent<NucleusComponent>();
            nucleusEntity.AddComponent<TransformComponent>();
            var collider = nucleusEntity.AddComponent<EntityCollisionComponent>();
            new NucleusSystem(new List<Entity>(), tiles).Update(nucleusEntity, 16);
            var self = new EntityCollisionComponent.CollisionInfo(nucleusEntity, null, collider);
            System.Func<IComponent, Entity> enemy = movement =>
            {
                var e = new Entity();
                e.AddComponent<EnemyComponent>();
                e.Components.Add(movement);
                return e;
            };
            var chaser = enemy(new ChasingMovementComponent());
            var parasite = enemy(new ParasiteMovementComponent());

            // Touching a chaser must not latch it. The first touch by a parasite adds a gobble
            // tied to this nucleus. A second touch at once takes no health. After the cooldown is
            // zeroed, two touches take exactly one point.
            collider.Callback(self, new EntityCollisionComponent.CollisionInfo(chaser, null, null));
            Assert.Null(chaser.GetFirstComponent<GobbleComponent>());
            var touch = new EntityCollisionComponent.CollisionInfo(parasite, null, null);
            collider.Callback(self, touch);
            var gobble = parasite.GetFirstComponent<GobbleComponent>();
            Assert.Same(nucleus, gobble.Nucleus);
            collider.Callback(self, touch);
            Assert.Equal(100, nucleus.Health);
            gobble.Cooldown = 0;
            collider.Callback(self, touch);
            collider.Callback(self, touch);
            Assert.Equal(99, nucleus.Health);
        }

        /// <summary>
        /// With only fire held for 7 frames, the enemy behind the player must not be pulled and
        /// must not move. Then, with the gun loaded, the far enemy is below and the near one is
        /// above, so a shot with negative Y shows the near one was chosen. It must die while the
        /// far one remains.
        /// </summary>
        [Fact]
        public void TheGunPullsNoEnemyOutsideItsConeAndShootsTheNearestInIt()
        {
            var main = fixture.NewMain();
            var player = PlayerOf(main);
            var weapon = player.Entity.GetFirstComponent<WeaponComponent>();
            Tick(main, 1500);
            var behind = Spawn(main, player.Position + new Vector2(-40, 10));
            behind.GetFirstComponent<EnemyComponent>().Speed = 0;
            Press(Keys.LeftControl);
            Tick(main, 100);
            Assert.False(weapon.IsSucking);
            Assert.Equal(Vector2.Zero, behind.GetFirstComponent<MovementComponent>().Direction);

            Press();
            weapon.IsLoaded = true;
            var far = Spawn(main, player.Position + new Vector2(200, 60));
            var near = Spawn(main, player.Position + new Vector2(100, -20));
            far.GetFirstComponent<EnemyComponent>().Speed = 0;
            near.GetFirstComponent<EnemyComponent>().Speed = 0;
            Press(Keys.LeftControl);
            Tick(main, 16);
            var bullet = main.Entities.Single(e => e.GetFirstComponent<BulletComponent>() != null);
            var shot = bullet.GetFirstComponent<MovementComponent>().Direction;
            Assert.True(shot.Y < 0);
            Assert.True(TickUntil(main, () => !main.Entities.Contains(near), 1000));
            Assert.Contains(far, main.Entities);
        }

        /// <summary>
        /// GravityComponent counts as a MovementComponent, in the order components were added. Once
        /// the plain one is removed, the gravity component is the first MovementComponent found.
        /// Adding an instance under its base type returns it with its runtime type and values
        /// unchanged.
        /// </summary>
        [Fact]
        public void EntitiesFindComponentsByTypeAndMoveChildrenBetweenParents()
        {
            var entity = new Entity();
            var movement = entity.AddComponent<MovementComponent>();
            var gravity = entity.AddComponent<GravityComponent>();
            Assert.Equal(new MovementComponent[] { movement, gravity }, entity.GetComponents<MovementComponent>());
            Assert.Same(gravity, entity.GetFirstComponent<GravityComponent>());
            entity.RemoveComponent(movement);
            Assert.Same(gravity, entity.GetFirstComponent<MovementComponent>());

            var player = new Player(tiles, tiles, tiles, Vector2.Zero, null);
            gravity.Gravity = 0.5f;
            Assert.Equal(0.5f, Assert.IsType<GravityComponent>(entity.AddComponent<MovementComponent>(gravity)).Gravity);
            Assert.Same(player, Assert.IsType<ChasingMovementComponent>(entity.AddComponent<MovementComponent>(new ChasingMovementComponent { Player = player })).Player);
            Assert.Equal(Vector2.One, Assert.IsType<ParasiteMovementComponent>(entity.AddComponent<MovementComponent>(new ParasiteMovementComponent { Target = Vector2.One })).Target);

            var first = new Entity();
            var second = new Entity();
            var child = new Entity();
            // A priority child is flagged. Adding it to a second parent takes it away from the
            // first. Removing it clears both its parent and its flag.
            first.AddPriorityChild(child);
            Assert.True(child.PriorityProcessing);
            second.AddChild(child);
            Assert.False(first.HasChildren);
            Assert.Same(second, child.Parent);
            second.RemoveChild(child);
            Assert.False(second.HasChildren);
            Assert.False(child.HasParent);
            Assert.False(child.PriorityProcessing);
        }
    }
}
