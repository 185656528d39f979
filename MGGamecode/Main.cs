/*
 * Runs a small entity–system game: it creates the systems, loads assets, level and player, then
 * each frame passes every entity and its children through the systems in a fixed order. In each
 * Update, movement is applied after all other per-entity work and player.Update, collisions are
 * detected after that, and entities queued for destruction are removed last. Draw renders the
 * level, the entities and a health line into a 320x240 off-screen target, then stretches it onto
 * the back buffer. Call the constructor, then Init, then Load, then Update and Draw each frame,
 * and Unload at the end.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MGGamecode.Core;
using MGGamecode.GameSystems;

namespace MGGamecode {
    public class Main {

        /// <summary>
        /// Factor from the native resolution to the window size: 320x240 becomes 960x720.
        /// </summary>
        public const int SCALE = 3;
        /// <summary>
        /// Native pixel size of the render target; all game drawing and scroll math uses this
        /// coordinate space.
        /// </summary>
        public readonly Point ScreenResolution = new Point(320, 240);

        GraphicsDeviceManager graphics;

        ContentManager content;

        Level level;

        RenderTarget2D renderTarget;

        EntityDestroySystem entityDestroyer;
        SpriteRenderSystem spriteRenderer;
        CollisionSystem collisionSystem;
        PlayerInputSystem playerInput;
        MovementSystem movementSystem;
        GravitySystem gravitySystem;
        AnimationSystem animationSystem;
        EnemySpawnSystem enemySpawner;
        WeaponController weaponController;
        EnemyAiSystem enemyAiSystem;
        NucleusSystem nucleusSystem;
        GobblerSystem gobblerSystem;
        EnemyAnimationSystem enemyAnimationSystem;

        public SpriteFont Font { get; private set; }
        public Texture2D Tiles { get; private set; }
        public Texture2D PlayerTexture { get; private set; }

        public List<Entity> Entities { get; private set; }
        public SpriteBatch SpriteBatch { get; private set; }

        public Texture2D Player01 { get; private set; }
        public Texture2D PlayerGun01 { get; private set; }
        public Texture2D PlayerPack01 { get; private set; }
        public Texture2D SmallEnemy { get; private set; }
        public Texture2D Bullets { get; private set; }
        public Texture2D Explosions { get; private set; }
        public SoundEffect AbsorbSfx { get; private set; }
        public SoundEffect ExplosionSfx { get; private set; }
        public SoundEffect JumpSfx { get; private set; }
        public SoundEffect ShootSfx { get; private set; }
        public SoundEffect VacuumSfx { get; private set; }

        // deferred removal of entities
        List<Entity> DestroyList;

        Player player;

        /// <summary>
        /// Set only by OnGameOver, which the level calls back; Update checks it at the end of the
        /// frame and then reports exit.
        /// </summary>
        bool gameOver;

        /// <summary>
        /// Only sets the content root and the requested back buffer size; no GPU resources are made
        /// here, so those wait for Load.
        /// </summary>
        public Main(GraphicsDeviceManager graphics, ContentManager content) {
            this.graphics = graphics;
            this.content = content;
            content.RootDirectory = "Content";

            graphics.PreferredBackBufferWidth = ScreenResolution.X * SCALE;
            graphics.PreferredBackBufferHeight = ScreenResolution.Y * SCALE;
        }

        /// <summary>
        /// Must run before Load, because Load hands these exact list instances to the destroy,
        /// spawn, weapon and nucleus systems; replacing them later would split the shared state.
        /// </summary>
        public void Init() {
            Entities = new List<Entity>();
            DestroyList = new List<Entity>();
        }

        public void Load() {

            entityDestroyer = new EntityDestroySystem(DestroyList);
            // Same size as ScreenResolution, so the game draws at native resolution and Draw
            // scales the result up.
            renderTarget = new RenderTarget2D(graphics.GraphicsDevice, ScreenResolution.X, ScreenResolution.Y, false, SurfaceFormat.Color, DepthFormat.Depth24);
            SpriteBatch = new SpriteBatch(graphics.GraphicsDevice);
            spriteRenderer = new SpriteRenderSystem(SpriteBatch);
            collisionSystem = new CollisionSystem(SpriteBatch);
            playerInput = new PlayerInputSystem();
            gravitySystem = new GravitySystem();
            animationSystem = new AnimationSystem();
            enemyAiSystem = new EnemyAiSystem();

            // load all the content here

            Font = content.Load<SpriteFont>("fonts/default");
            Tiles = content.Load<Texture2D>("images/tiles");
            PlayerTexture = content.Load<Texture2D>("images/player_test");
            Player01 = content.Load<Texture2D>("images/player_02");
            PlayerGun01 = content.Load<Texture2D>("images/playergun_02");
            PlayerPack01 = content.Load<Texture2D>("images/playerpack_02");
            SmallEnemy = content.Load<Texture2D>("images/small_microbe");
            Bullets = content.Load<Texture2D>("images/bullet_01");
            Explosions = content.Load<Texture2D>("images/explosion");
            AbsorbSfx = content.Load<SoundEffect>("sounds/absorb");
            ExplosionSfx = content.Load<SoundEffect>("sounds/enemyexplode");
            JumpSfx = content.Load<SoundEffect>("sounds/jump");
            ShootSfx = content.Load<SoundEffect>("sounds/shoot");
            VacuumSfx = content.Load<SoundEffect>("sounds/vacuum");

            // load a player
            player = new Player(Player01, PlayerGun01, PlayerPack01, new Vector2(64, 32), JumpSfx);

            // load a level
            level = new Level(Tiles, ScreenResolution, OnGameOver);

            // Needs the level, so it can only be built after the level exists.
            movementSystem = new MovementSystem(level);

            // Built after both player and level, since it takes the player and the level's nucleus
            // components along with the shared Entities list.
            enemySpawner = new EnemySpawnSystem(Entities, SmallEnemy, SmallEnemy, player, level.NucleusComponents);
            gobblerSystem = new GobblerSystem(level.NucleusComponents);

            weaponController = new WeaponController(Entities, Bullets, Explosions, AbsorbSfx, ExplosionSfx, ShootSfx, VacuumSfx);

            nucleusSystem = new NucleusSystem(Entities, Explosions);

            enemyAnimationSystem = new EnemyAnimationSystem();

            // The player is added first, so it sits at index 0 of Entities, ahead of the level's
            // entities.
            var levelEntities = level.Load("playfield");

            Entities.Add(player.Entity);
            Entities.AddRange(levelEntities);

        }

        public void Unload() {
            level.Unload();
        }

        public bool Update(GameTime gameTime) {

            // Whole-millisecond part of the elapsed time, 0 to 999; at 60 frames per second it is
            // 16 or 17.
            int dt = gameTime.ElapsedGameTime.Milliseconds;

            level.Update(dt);            

            // Prepare runs before any entity reaches collisionSystem.Update, and DetectCollisions
            // runs only after movement, so the checks see this frame's new positions.
            collisionSystem.Prepare();

            // Emptied each frame; the destroy system fills it during the entity pass and the
            // cleanup below drains it.
            DestroyList.Clear();

            // Movement is deferred: entities are only collected in the pass and moved afterwards,
            // so changes made by input, gravity, AI and player.Update this frame take effect in
            // the same frame.
            List<Entity> movableEntities = new List<Entity>();
            // A copy, so children can be added without changing Entities while it is iterated.
            // With Entities [P, L] and P's children [G with priority, K], the order becomes [G, P,
            // L, K]. Only direct children are gathered.
            LinkedList<Entity> reorderedEntities = new LinkedList<Entity>(Entities);

            foreach (Entity entity in Entities) {
                if (entity.HasChildren) {
                    foreach (Entity child in entity.Children) {
                        if (child.PriorityProcessing) {
                            reorderedEntities.AddFirst(child);
                        } else {
                            reorderedEntities.AddLast(child);
                        }
                    }
                }
            }

            // Each entity is offered to every system in this order, and each system's CanProcess
            // picks the entities it handles.
            foreach (Entity entity in reorderedEntities) {

                if (spriteRenderer.CanProcess(entity)) {
                    spriteRenderer.Update(entity, dt);
                }

                if (playerInput.CanProcess(entity)) {
                    playerInput.Update(entity, dt);
                }

                if (collisionSystem.CanProcess(entity)) {
                    collisionSystem.Update(entity, dt);
                }

                if (movementSystem.CanProcess(entity)) {
                    movableEntities.Add(entity);
                }

                if (gravitySystem.CanProcess(entity)) {
                    gravitySystem.Update(entity, dt);
                }

                if (animationSystem.CanProcess(entity)) {
                    animationSystem.Update(entity, dt);
                }

                if (enemySpawner.CanProcess(entity)) {
                    enemySpawner.Update(entity, dt);
                }

                if (entityDestroyer.CanProcess(entity)) {
                    entityDestroyer.Update(entity, dt);
                }

                if (weaponController.CanProcess(entity)) {
                    weaponController.Update(entity, dt);
                }

                if (enemyAiSystem.CanProcess(entity)) {
                    enemyAiSystem.Update(entity, dt);
                }

                if (nucleusSystem.CanProcess(entity)) {
                    nucleusSystem.Update(entity, dt);
                }

                if (gobblerSystem.CanProcess(entity)) {
                    gobblerSystem.Update(entity, dt);
                }

                if (enemyAnimationSystem.CanProcess(entity)) {
                    enemyAnimationSystem.Update(entity, dt);
                }
            }
            
            // Runs after the system pass and before movement.
            player.Update(dt);

            foreach (Entity entity in movableEntities) {
                movementSystem.Update(entity, dt);
            }

            collisionSystem.DetectCollisions();

            // clean up the destroyed entities
            foreach (Entity entity in DestroyList) {

                // Removal waits until after the passes, because removing from Entities inside its
                // foreach would throw InvalidOperationException. A child is detached from its
                // parent; Remove on an entity not in Entities just returns false.
                entity.Destroy();

                if (entity.HasParent) {
                    entity.Parent.RemoveChild(entity);
                }

                Entities.Remove(entity);
            }

            // Allows the game to exit
            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            KeyboardState keyboardState = Keyboard.GetState();

            // Returning false is the signal to stop the game loop; true keeps it running.
            if (gameOver || gamePadState.Buttons.Back == ButtonState.Pressed || keyboardState.IsKeyDown(Keys.Escape)) {
                return false;
            }

            return true;

        }

        public void Draw(GameTime gameTime) {
            
            int dt = gameTime.ElapsedGameTime.Milliseconds;

            graphics.GraphicsDevice.SetRenderTarget(renderTarget);
            // Clears the colour to black and the depth buffer to 0 on the off-screen target.
            graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 0, 0);

            // Deferred mode draws in call order, so the level comes first, then entities in the
            // order built below, and the health text last on top. PointClamp keeps the pixels
            // sharp when scaled.
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);

            // Recomputed every frame, so the view follows the player.
            level.ScrollPosition = CalculateScrollPosition();

            level.Draw(SpriteBatch, dt);
            
            // The draw order differs from Update: each parent's priority children go right before
            // it and its other children right after. With [P, L] and P's children [G with
            // priority, K], the order is [G, P, K, L].
            var reorderedEntities = new List<Entity>();
            var tempEntities = new LinkedList<Entity>();

            // tempEntities holds one parent's group at a time, so AddFirst only moves a child
            // ahead of its own parent, not ahead of everything.
            foreach (Entity entity in Entities) {
                tempEntities.AddLast(entity);
                if (entity.HasChildren) {
                    foreach (Entity child in entity.Children) {
                        if (child.PriorityProcessing) {
                            tempEntities.AddFirst(child);
                        } else {
                            tempEntities.AddLast(child);
                        }
                    }
                }
                reorderedEntities.AddRange(tempEntities);
                tempEntities.Clear();
            }

            // Every system gets a Render call, including movement, which in Update only collects
            // entities.
            foreach (Entity entity in reorderedEntities) {

                if (spriteRenderer.CanProcess(entity)) {
                    spriteRenderer.Render(entity, dt, level.ScrollPosition);
                }

                if (playerInput.CanProcess(entity)) {
                    playerInput.Render(entity, dt, level.ScrollPosition);
                }

                if (collisionSystem.CanProcess(entity)) {
                    collisionSystem.Render(entity, dt, level.ScrollPosition);
                }

                if (movementSystem.CanProcess(entity)) {
                    movementSystem.Render(entity, dt, level.ScrollPosition);
                }

                if (gravitySystem.CanProcess(entity)) {
                    gravitySystem.Render(entity, dt, level.ScrollPosition);
                }

                if (animationSystem.CanProcess(entity)) {
                    animationSystem.Render(entity, dt, level.ScrollPosition);
                }

                if (enemySpawner.CanProcess(entity)) {
                    enemySpawner.Render(entity, dt, level.ScrollPosition);
                }

                if (entityDestroyer.CanProcess(entity)) {
                    entityDestroyer.Render(entity, dt, level.ScrollPosition);
                }

                if (weaponController.CanProcess(entity)) {
                    weaponController.Render(entity, dt, level.ScrollPosition);
                }

                if (enemyAiSystem.CanProcess(entity)) {
                    enemyAiSystem.Render(entity, dt, level.ScrollPosition);
                }

                if (nucleusSystem.CanProcess(entity)) {
                    nucleusSystem.Render(entity, dt, level.ScrollPosition);
                }

                if (gobblerSystem.CanProcess(entity)) {
                    gobblerSystem.Render(entity, dt, level.ScrollPosition);
                }

                if (enemyAnimationSystem.CanProcess(entity)) {
                    enemyAnimationSystem.Render(entity, dt, level.ScrollPosition);
                }

            }

            // Drawn in native coordinates at (1,1), so it scales with the rest of the frame.
            string totalHealth = string.Format("Health: {0}", level.TotalHealth);
            SpriteBatch.DrawString(Font, totalHealth, Vector2.One, Color.WhiteSmoke);

            SpriteBatch.End();

            // Switches back to the back buffer so the finished frame can be shown.
            graphics.GraphicsDevice.SetRenderTarget(null);

            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
            // Stretches 320x240 to 960x720. Opaque blending fits here because the image covers the
            // whole screen.
            SpriteBatch.Draw(renderTarget, new Rectangle(0, 0, ScreenResolution.X * SCALE, ScreenResolution.Y * SCALE), Color.White);
            SpriteBatch.End();

        }

        // Event handlers

        private void OnGameOver(object sender, EventArgs eventArgs) {
            // Passed to the Level constructor as a callback; it only raises the flag, and the exit
            // happens when Update next returns.
            gameOver = true;
        }

        // Private methods

        private Vector2 CalculateScrollPosition() {

            // The scroll position is the world point that maps to the top-left of the screen.
            Vector2 playerCenterPos = player.GetCenterPosition();

            // Subtracts half the screen so the player appears centered. A player center of (400,
            // 300) gives (240, 180). The value is not clamped here.
            return playerCenterPos - new Vector2(ScreenResolution.X, ScreenResolution.Y) / 2;

        }

    }
}
