/*
 * Drives each main job of the game through a whole Main built by the shared fixture: startup,
 * loading a level, walking, jumping, aiming, pulling enemies in and shooting them, spawning,
 * parasites eating nuclei, game over, the camera, exit and entity cleanup. Tests give input with
 * Press and move time forward with Tick or TickUntil in 16 ms frames. They read private state
 * through Field. Several tests first tick about 1.5 s so the player has landed before any key goes
 * down.
 */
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
    // One test a job of the game, each through Main as the program joins it.
    [Collection("game")]
    public class JobTests
    {
        readonly GameFixture fixture;

        public JobTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        Color PixelAt(Vector2 point)
        {
            var pixel = new Color[1];
            // Multiplies the map point by Main.SCALE to get back-buffer pixels, then reads one
            // pixel of the frame last drawn.
            fixture.Game.GraphicsDevice.GetBackBufferData(new Rectangle((int)point.X * Main.SCALE, (int)point.Y * Main.SCALE, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        /// <summary>
        /// Expects a 960 x 720 back buffer, the player starting at (64, 32) and three nuclei worth
        /// 100 each, so TotalHealth is 300. The health display is checked by finding any WhiteSmoke
        /// pixel in the top 30 rows.
        /// </summary>
        [Fact]
        public void StartOpensTheWindowLoadsTheLevelAndShowsTheHealth()
        {
            var parameters = fixture.Game.GraphicsDevice.PresentationParameters;
            Assert.Equal(new Point(960, 720), new Point(parameters.BackBufferWidth, parameters.BackBufferHeight));
            var main = fixture.NewMain();
            Assert.Equal(new Vector2(64, 32), PlayerOf(main).Position);
            Assert.True(Tick(main, 16));
            int nuclei = main.Entities.Count(e => e.GetFirstComponent<NucleusComponent>() != null);
            Assert.Equal(3, nuclei);
            Assert.Equal(nuclei * 100, Field<Level>(main, "level").TotalHealth);

            main.Draw(Frame(16));
            var corner = new Color[960 * 30];
            fixture.Game.GraphicsDevice.GetBackBufferData(new Rectangle(0, 0, 960, 30), corner, 0, corner.Length);
            Assert.Contains(Color.WhiteSmoke, corner);
        }

        /// <summary>
        /// The three 3-wide layers of six entries make a 3 x 2 map. The test expects nothing from
        /// the first layer. The second layer's single entry, at index 1, is column 1 of row 0, so
        /// the tile sits at (16, 0) and collides there. The third layer's entries, at indices 3 to
        /// 5, fill row 1 and give three objects; the nucleus sits at (0, 16). The second Load
        /// checks that health and the nucleus list are reset rather than added to.
        /// </summary>
        [Fact]
        public void LevelLoadBuildsPlatformsFromLayerOneAndObjectsFromLayerTwo()
        {
            WriteMap("jobs", 3,
                new[] { 5, 5, 5, 5, 5, 5 },
                new[] { 0, 18, 0, 0, 0, 0 },
                new[] { 0, 0, 0, 2, 3, 7 });
            var level = new Level(fixture.Game.Content.Load<Texture2D>("images/tiles"), new Point(320, 240), null);
            var objects = level.Load("jobs").ToList();

            var platform = Assert.Single(level.Tiles);
            Assert.Equal(new Vector2(16, 0), platform.GetFirstComponent<TransformComponent>().Position);
            Assert.Equal(new Rectangle(16, 16, 16, 16), platform.GetFirstComponent<SpriteComponent>().Area);
            Assert.Equal(new Rectangle(16, 0, 16, 16), platform.GetFirstComponent<TileCollisionComponent>().Area);

            Assert.Equal(3, objects.Count);
            Assert.Equal(100, objects[0].GetFirstComponent<NucleusComponent>().Health);
            Assert.Equal(100, level.TotalHealth);
            Assert.Equal(new Vector2(0, 16), level.NucleusComponents.Single().Position);
            Assert.Equal(2500, objects[1].GetFirstComponent<EnemySpawnerComponent>().CoolDown);
            Assert.Single(objects[2].Components.OfType<SpriteComponent>());
            Assert.Equal(2, objects[2].Components.Count);

            level.Load("jobs");
            Assert.Equal(100, level.TotalHealth);
            Assert.Single(level.NucleusComponents);
        }

        /// <summary>
        /// After the player lands, holding Left should move it further in the second frame than in
        /// the first, so walking speed eases up. After 2 s it should rest at x 1 to 2 against the
        /// left wall.
        /// </summary>
        [Fact]
        public void ArrowsWalkThePlayerWithEasedSpeedUntilAWallStopsIt()
        {
            var main = fixture.NewMain();
            var player = PlayerOf(main);
            Tick(main, 1500);
            float x = player.Position.X;
            Press(Keys.Left);
            Tick(main, 16);
            float first = x - player.Position.X;
            Tick(main, 16);
            float second = x - player.Position.X - first;
            Assert.True(first > 0 && second > first);

            Tick(main, 2000);
            Assert.InRange(player.Position.X, 1, 2);
        }

        /// <summary>
        /// Space is held for 160 ms, which is 10 frames, then released. The player must then be
        /// more than 10 px above the ground and must be back at 88 to 89 two seconds later.
        /// </summary>
        [Fact]
        public void ThePlayerFallsOntoAPlatformAndSpaceJumps()
        {
            var main = fixture.NewMain();
            var player = PlayerOf(main);
            Tick(main, 1500);
            Assert.InRange(player.Position.Y, 88, 89);
            float ground = player.Position.Y;

            Press(Keys.Space);
            Tick(main, 160);
            Press();
            Assert.True(player.Position.Y < ground - 10);
            Tick(main, 2000);
            Assert.InRange(player.Position.Y, 88, 89);
        }

        /// <summary>
        /// Up and Right give the normalized diagonal. Press(Keys.Left) on its own also releases Up
        /// and Right. Three frames later, the gun, body and backpack reuse the right-facing
        /// animation mirrored.
        /// </summary>
        [Fact]
        public void ArrowsTurnTheAimAndTheGunFollows()
        {
            var main = fixture.NewMain();
            var player = PlayerOf(main);
            var aim = player.Entity.GetFirstComponent<AimComponent>();
            var gun = player.Weapon.GetFirstComponent<SpriteComponent>();

            Press(Keys.Up, Keys.Right);
            Tick(main, 16);
            Assert.Equal(Vector2.Normalize(new Vector2(1, -1)), aim.Direction);
            Assert.Equal("idleupright", player.Weapon.GetFirstComponent<AnimationComponent>().Current);
            Assert.Equal(new Vector2(34, 20), aim.GunOffset);
            Assert.False(gun.MirrorX);

            Press(Keys.Left);
            Tick(main, 48);
            Assert.Equal("idleright", player.Weapon.GetFirstComponent<AnimationComponent>().Current);
            Assert.Equal(new Vector2(12, 31), aim.GunOffset);
            Assert.True(gun.MirrorX);
            Assert.True(player.Entity.GetFirstComponent<SpriteComponent>().MirrorX);
            Assert.True(player.Backpack.GetFirstComponent<SpriteComponent>().MirrorX);
        }

        /// <summary>
        /// The enemy is placed 70 px right of and 15 px below the player and given zero speed, so
        /// only the gun moves it. Right is held together with fire, yet the player's x must not
        /// change. Once the gun is loaded, the looped vacuum sound must stop while the backpack
        /// still shows "suck". After 200 ms more, the enemy is gone and the backpack shows "full".
        /// </summary>
        [Fact]
        public void HoldingFirePullsAnEnemyIntoTheGunAndLoadsIt()
        {
            var main = fixture.NewMain();
            var player = PlayerOf(main);
            var weapon = player.Entity.GetFirstComponent<WeaponComponent>();
            var backpack = player.Backpack.GetFirstComponent<AnimationComponent>();
            var vacuum = Field<SoundEffectInstance>(Field<WeaponController>(main, "weaponController"), "vacuumSfx");
            Tick(main, 1500);
            var enemy = Spawn(main, player.Position + new Vector2(70, 15));
            enemy.GetFirstComponent<EnemyComponent>().Speed = 0;
            float x = player.Position.X;

            Press(Keys.LeftControl, Keys.Right);
            Tick(main, 48);
            Assert.True(weapon.IsSucking);
            Assert.True(vacuum.IsLooped);
            Assert.Equal(SoundState.Playing, vacuum.State);
            Assert.True(TickUntil(main, () => weapon.IsLoaded, 2000));
            Assert.Equal(x, player.Position.X);
            Assert.Equal("suck", backpack.Current);
            Assert.NotEqual(SoundState.Playing, vacuum.State);
            Tick(main, 200);
            Assert.DoesNotContain(enemy, main.Entities);
            Assert.Equal("full", backpack.Current);
        }

        /// <summary>
        /// The gun is loaded by setting the flag directly. One frame of fire must make a bullet
        /// that lives 1500 ms and heads up-right toward the enemy. The bullet must vanish with the
        /// enemy and leave an entity playing "boom", and that entity must also be removed within a
        /// second.
        /// </summary>
        [Fact]
        public void FiringALoadedGunShootsTheNearestEnemyAndLeavesAnExplosion()
        {
            var main = fixture.NewMain();
            var player = PlayerOf(main);
            Tick(main, 1500);
            player.Entity.GetFirstComponent<WeaponComponent>().IsLoaded = true;
            var enemy = Spawn(main, player.Position + new Vector2(90, -30));
            enemy.GetFirstComponent<EnemyComponent>().Speed = 0;

            Press(Keys.LeftControl);
            Tick(main, 16);
            var bullet = main.Entities.Single(e => e.GetFirstComponent<BulletComponent>() != null);
            Assert.Equal(1500, bullet.GetFirstComponent<LifeTimeComponent>().Lifetime);
            var shot = bullet.GetFirstComponent<MovementComponent>().Direction;
            Assert.True(shot.X > 0 && shot.Y < 0);
            Assert.Equal("shoot", player.Backpack.GetFirstComponent<AnimationComponent>().Current);

            Assert.True(TickUntil(main, () => !main.Entities.Contains(enemy), 1000));
            Assert.DoesNotContain(bullet, main.Entities);
            var explosion = main.Entities.Single(e => e.GetFirstComponent<AnimationComponent>()?.Current == "boom");
            Assert.True(TickUntil(main, () => !main.Entities.Contains(explosion), 1000));
        }

        /// <summary>
        /// For the first 2.4 s no enemy may exist. The copy is built from the template's own
        /// component objects and added to Main, and 200 ms later three enemies must exist. Each
        /// enemy must have one of the two movement kinds.
        /// </summary>
        [Fact]
        public void EachSpawnerSpawnsAnEnemyOnItsCooldown()
        {
            var main = fixture.NewMain();
            Tick(main, 2400);
            Assert.DoesNotContain(main.Entities, e => e.GetFirstComponent<EnemyComponent>() != null);
            var template = main.Entities.First(e => e.GetFirstComponent<EnemySpawnerComponent>() != null);
            var copy = new Entity();
            copy.AddComponent(template.GetFirstComponent<TransformComponent>());
            copy.AddComponent(template.GetFirstComponent<EnemySpawnerComponent>());
            main.Entities.Add(copy);
            Tick(main, 200);
            var enemies = main.Entities.Where(e => e.GetFirstComponent<EnemyComponent>() != null).ToList();
            Assert.Equal(3, enemies.Count);
            Assert.All(enemies, e => Assert.True(e.GetFirstComponent<ChasingMovementComponent>() != null || e.GetFirstComponent<ParasiteMovementComponent>() != null));
        }

        [Fact]
        public void EnemiesHeadForTheirTargetsLeaningAndWobbling()
        {
            var main = fixture.NewMain();
            var player = PlayerOf(main);
            Tick(main, 2600);
            var enemies = main.Entities.Where(e => e.GetFirstComponent<EnemyComponent>() != null).ToList();
            // A parasite is measured to its Target, and a chaser to the player position offset by
            // (8, 8).
            System.Func<Entity, float> distance = e =>
            {
                var parasite = e.GetFirstComponent<ParasiteMovementComponent>();
                var target = parasite != null ? parasite.Target : player.Position + new Vector2(8, 8);
                return Vector2.Distance(target, e.GetFirstComponent<TransformComponent>().Position);
            };
            var before = enemies.Select(distance).ToList();
            var frames = enemies.Select(e => e.GetFirstComponent<AnimationComponent>().Frame).ToList();
            Tick(main, 1000);
            for (int i = 0; i < enemies.Count; i++)
            {
                Assert.True(distance(enemies[i]) < before[i]);
                var movement = enemies[i].GetComponents<MovementComponent>().Last();
                // Each enemy's first child must sit at four times the direction of its last
                // MovementComponent, which gives the lean.
                Assert.Equal(movement.Direction * 4, enemies[i].Children.First().GetFirstComponent<TransformComponent>().Position);
            }
            // The wobble is checked as a change in at least one enemy's animation frame over the
            // second.
            Assert.NotEqual(frames, enemies.Select(e => e.GetFirstComponent<AnimationComponent>().Frame).ToList());
        }

        /// <summary>
        /// Spawns are retried, with each non-parasite destroyed, until a parasite appears. It is
        /// set 8 px up and left of a nucleus and aimed at it.
        /// </summary>
        [Fact]
        public void AParasiteGobblesANucleusUntilItExplodesThenMovesOn()
        {
            var main = fixture.NewMain();
            var level = Field<Level>(main, "level");
            Entity parasite = null;
            while (parasite == null)
            {
                parasite = Spawn(main, new Vector2(100, 100));
                if (parasite.GetFirstComponent<ParasiteMovementComponent>() == null)
                {
                    parasite.Destroy();
                    parasite = null;
                }
            }
            var nucleus = main.Entities.First(e => e.GetFirstComponent<NucleusComponent>() != null);
            var health = nucleus.GetFirstComponent<NucleusComponent>();
            parasite.GetFirstComponent<TransformComponent>().Position = health.Position - new Vector2(8, 8);
            parasite.GetFirstComponent<ParasiteMovementComponent>().Target = health.Position;

            // Two frames must be enough for the parasite to latch onto the nucleus. After 1.1 s
            // more, one bite has been taken, so 100 becomes 99 and 300 becomes 299.
            Tick(main, 32);
            Assert.Equal(health, parasite.GetFirstComponent<GobbleComponent>().Nucleus);
            Assert.Equal(20, parasite.GetFirstComponent<AnimationComponent>().Delay);
            Tick(main, 1100);
            Assert.Equal(99, health.Health);
            Assert.Equal(299, level.TotalHealth);

            health.Health = 1;
            // With one health point left, the nucleus must be removed and the total must drop to
            // 200 from the two nuclei left. One frame later the parasite must drop its gobble and
            // target a nucleus that still stands.
            Assert.True(TickUntil(main, () => !main.Entities.Contains(nucleus), 2000));
            Assert.Equal(200, level.TotalHealth);
            Tick(main, 16);
            Assert.Null(parasite.GetFirstComponent<GobbleComponent>());
            Assert.Contains(parasite.GetFirstComponent<ParasiteMovementComponent>().Target, level.NucleusComponents.Where(n => !n.IsDestroyed).Select(n => n.Position));
        }

        /// <summary>
        /// With every nucleus at zero health, Update must report an exit within 3 frames.
        /// </summary>
        [Fact]
        public void TheGameEndsWhenNoNucleusIsLeft()
        {
            var main = fixture.NewMain();
            Assert.True(Tick(main, 100));
            foreach (var nucleus in main.Entities.Select(e => e.GetFirstComponent<NucleusComponent>()).Where(n => n != null))
            {
                nucleus.Health = 0;
            }
            Assert.False(Tick(main, 48));
        }

        /// <summary>
        /// At the start the scroll is zero. At (300, 150) the scroll is the player's center minus
        /// (160, 120), half of the 320 x 240 view. At (560, 400) it stops at (640 - 320, 480 -
        /// 240), so the view doesn't pass the far edges.
        /// </summary>
        [Fact]
        public void TheCameraFollowsThePlayerInsideTheMap()
        {
            var main = fixture.NewMain();
            var player = PlayerOf(main);
            var level = Field<Level>(main, "level");
            main.Draw(Frame(16));
            Assert.Equal(Vector2.Zero, level.ScrollPosition);

            player.Position = new Vector2(300, 150);
            main.Draw(Frame(16));
            Assert.Equal(player.GetCenterPosition() - new Vector2(160, 120), level.ScrollPosition);

            player.Position = new Vector2(560, 400);
            main.Draw(Frame(16));
            Assert.Equal(new Vector2(640 - 320, 480 - 240), level.ScrollPosition);
        }

        [Fact]
        public void EscapeClosesTheGame()
        {
            var main = fixture.NewMain();
            Assert.True(Tick(main, 16));
            Press(Keys.Escape);
            Assert.False(Tick(main, 16));
        }

        /// <summary>
        /// An entity that is already destroyed must go after one frame. The one with a 100 ms
        /// lifetime must survive the first 16 ms and be gone after six more frames, at 112 ms in
        /// all.
        /// </summary>
        [Fact]
        public void DestroyedAndExpiredEntitiesGoAtTheEndOfTheFrameAndChildrenDrawOnTheirParent()
        {
            var main = fixture.NewMain();
            var destroyed = new Entity();
            destroyed.Destroy();
            var expiring = new Entity();
            expiring.AddComponent<LifeTimeComponent>().Lifetime = 100;
            main.Entities.Add(destroyed);
            main.Entities.Add(expiring);
            Tick(main, 16);
            Assert.DoesNotContain(destroyed, main.Entities);
            Assert.Contains(expiring, main.Entities);
            Tick(main, 96);
            Assert.DoesNotContain(expiring, main.Entities);

            var player = PlayerOf(main);
            player.Position = new Vector2(100, 100);
            main.Draw(Frame(16));
            // The expected colour is drawn by the player's child entity at its place relative to
            // the player.
            Assert.Equal(new Color(0xc0, 0x40, 0x40), PixelAt(new Vector2(124, 124)));
        }
    }
}
