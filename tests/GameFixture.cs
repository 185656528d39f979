/*
 * Keeps one running MainGame for every test class in the "game" collection and gives those classes
 * helpers that drive Main one frame at a time. The constructor builds the game and runs one frame
 * so that its GraphicsDevice and Content exist; NewMain then builds a fresh Main on top of them
 * for each test. Keys set with Press stay down until the next call, even across tests, so NewMain
 * releases them first. Parallel runs are off because every test shares this game and this keyboard
 * state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MGFramework;
using MGGamecode;
using MGGamecode.Components;
using MGGamecode.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Starts the program's own MainGame once (window, GraphicsDevice, content) for every test.
    public class GameFixture : IDisposable
    {
        public MainGame Game { get; private set; }

        public GameFixture()
        {
            // This runs before MainGame is built, so Content and the relative paths that WriteMap
            // writes to both point into the test output folder.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game = new MainGame();
            // Running one frame makes the game set up its graphics device and load its content
            // before any test reads them.
            Game.RunOneFrame();
        }

        public GraphicsDeviceManager Graphics
        {
            get { return (GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager)); }
        }

        public Main NewMain()
        {
            // Releases any keys left down by an earlier test; Init has to run before Load.
            Press();
            var main = new Main(Graphics, Game.Content);
            main.Init();
            main.Load();
            return main;
        }

        public void Dispose()
        {
            Game.Dispose();
        }

        // The keyboard state that Keyboard.GetState() reports, as SDL sets it when keys go down.
        public static void Press(params Keys[] keys)
        {
            // Calling it with no keys passes an empty list, which releases every key.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { keys.ToList() });
        }

        public static GameTime Frame(int ms)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms));
        }

        // Runs 16 ms frames for the given time, or until the game asks to exit; returns Update's last answer.
        public static bool Tick(Main main, int ms)
        {
            // The loop runs whole 16 ms frames from zero, so 48 ms gives 3 frames and 100 ms gives
            // 7 frames, which is 112 ms of game time.
            for (int t = 0; t < ms; t += 16)
            {
                if (!main.Update(Frame(16)))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool TickUntil(Main main, Func<bool> done, int maxMs)
        {
            // done is checked before each frame, so no frame runs if it already holds. Update's
            // exit answer is ignored here.
            for (int t = 0; t < maxMs && !done(); t += 16)
            {
                main.Update(Frame(16));
            }
            return done();
        }

        public static T Field<T>(object owner, string name)
        {
            // Reads a private instance field of the object's own runtime type, so tests can reach
            // state that Main and its systems keep to themselves.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static Player PlayerOf(Main main)
        {
            return main.Entities[0].GetFirstComponent<PlayerReferenceComponent>().Reference;
        }

        // Moves a spawner of the level to the given place and has it spawn there now.
        public static Entity Spawn(Main main, Vector2 at)
        {
            var spawner = main.Entities.First(e => e.GetFirstComponent<EnemySpawnerComponent>() != null);
            spawner.GetFirstComponent<TransformComponent>().Position = at;
            spawner.GetFirstComponent<EnemySpawnerComponent>().SpawnTimer = 0;
            spawner.GetFirstComponent<EnemySpawnerComponent>().Active = true;
            Tick(main, 16);
            // Assumes the new enemy is the last enemy in the list.
            return main.Entities.Last(e => e.GetFirstComponent<EnemyComponent>() != null);
        }

        public static void WriteMap(string name, int width, params int[][] layers)
        {
            // Layers go into the file in the order given. Height is the first layer's length
            // divided by width, so width 3 with six entries gives 2 rows.
            string data = string.Concat(layers.Select(layer => "<layer><data encoding=\"csv\">\n" + string.Join(",", layer) + "\n</data></layer>"));
            File.WriteAllText("Content/maps/" + name + ".tmx", string.Format(
                "<map width=\"{0}\" height=\"{1}\" tilewidth=\"16\" tileheight=\"16\">{2}</map>", width, layers[0].Length / width, data));
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
