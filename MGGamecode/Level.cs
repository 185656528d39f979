/*
 * Loads a Tiled map and turns its tiles into entities. It then answers tile queries, draws the
 * visible platform tiles and tracks the level's nuclei for game over. Load first clears the
 * previous level through Unload, fills the platform grid from one layer and hands the object-layer
 * entities back to the caller instead of keeping them. The scroll position is clamped to the map
 * and Draw culls to the screen using it. GetTilesInArea serves collision lookups from the same
 * grid, and Update sums nucleus health and raises game over when no nucleus is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MGGamecode.Core;
using MGGamecode.Components;
using MGGamecode.GameSystems;
using Microsoft.Xna.Framework.Graphics;
using TiledSharp;

namespace MGGamecode
{
    public class Level
    {
        /// <summary>
        /// Holds only platform tiles; object entities made by Load are not added here.
        /// </summary>
        private List<Entity> entities = new List<Entity>();
        private Texture2D tiles;
        private Point tileSize;

        /// <summary>
        /// Indexed [column, row]; a cell is null where the platform layer has no tile.
        /// </summary>
        private Entity[,] mapTiles;
        private Point mapSize;
        private Vector2 scrollPosition = new Vector2(0, 0);

        private Point screenResolution;

        public int TotalHealth { get; private set; }
        public Vector2 ScrollPosition
        {
            get { return this.scrollPosition; }
            // Goes through SetScroll, so assigned values are truncated to whole pixels and clamped
            // to the map.
            set { this.SetScroll((int)value.X, (int)value.Y); }
        }
        public List<Entity> Tiles { get { return this.entities; } }
        public readonly List<NucleusComponent> NucleusComponents = new List<NucleusComponent>();
        private readonly EventHandler gameOverCallback;

        public Level(Texture2D tiles, Point screenResolution, EventHandler gameOverCallback)
        {
            this.tiles = tiles;
            this.screenResolution = screenResolution;
            this.gameOverCallback = gameOverCallback;
        }

        public IEnumerable<Entity> Load(string name)
        {
            this.Unload();

            var map = new TmxMap(String.Format("Content/maps/{0}.tmx", name));
            mapSize = new Point(map.Width, map.Height);
            mapTiles = new Entity[mapSize.X, mapSize.Y];
            tileSize = new Point(map.TileWidth, map.TileHeight);

            var objectEntities = new List<Entity>();
            // Layer order decides a tile's role. Layer 0 makes nothing, layer 1 makes platform
            // tiles stored in the grid, layer 2 makes object entities returned to the caller, and
            // any further layer is ignored.
            for (int i = 0; i < map.Layers.Count; ++i)
            {
                foreach (var tile in map.Layers[i].Tiles)
                {
                    if (tile.Gid > 0)
                    {
                        Entity e = null;
                        switch (i)
                        {
                            case 0:
                                break;
                            case 1:
                                e = CreatePlatformTile(tile);
                                this.mapTiles[tile.X, tile.Y] = e;
                                break;
                            case 2:
                                e = CreateObjectLayerTile(tile);
                                objectEntities.Add(e);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return objectEntities;
        }

        private Entity CreatePlatformTile(TmxLayerTile tile)
        {
            // Gids start at 1, so subtracting one gives a zero-based index into the tileset read
            // left to right, top to bottom. With a 256-pixel-wide texture and 16-pixel tiles there
            // are 16 tiles per row, so Gid 20 gives index 19, column 3, row 1 and the source
            // rectangle (48, 16, 16, 16).
            int tileIndex = tile.Gid - 1;
            int col = tileIndex % (tiles.Width / tileSize.X);
            int row = tileIndex / (tiles.Width / tileSize.X);
            int x = tile.X * tileSize.X;
            int y = tile.Y * tileSize.Y;

            Entity tileEntity = new Entity();
            tileEntity.AddComponent<TransformComponent>().Position = new Vector2(x, y);
            tileEntity.AddComponent<SpriteComponent>().Sprite = tiles;
            tileEntity.GetFirstComponent<SpriteComponent>().Area = new Rectangle(col * tileSize.X,
                    row * tileSize.Y, tileSize.X, tileSize.Y);
            entities.Add(tileEntity);

            // The collision rectangle covers the tile's world area, and collisions with it are
            // routed to OnCollideWithTile.
            TileCollisionComponent tileCollision = tileEntity.AddComponent<TileCollisionComponent>();
            tileCollision.Area = new Rectangle(x, y, tileSize.X, tileSize.Y);
            tileCollision.Callback = OnCollideWithTile;

            return tileEntity;
        }

        private Entity CreateObjectLayerTile(TmxLayerTile tile)
        {
            int x = tile.X * tileSize.X;
            int y = tile.Y * tileSize.Y;

            Entity objectEntity = new Entity();
            // Object Gids are matched by their raw value: 1 and 2 become nuclei, 3 becomes an
            // enemy spawner, and anything else is only a sprite. All of them draw the same 16 by
            // 16 source region.
            if (tile.Gid == 1 || tile.Gid == 2)
            {
                objectEntity.AddComponent<TransformComponent>().Position = new Vector2(x, y);
                objectEntity.AddComponent<SpriteComponent>().Sprite = tiles;
                objectEntity.GetFirstComponent<SpriteComponent>().Area = new Rectangle(240, 240, 16, 16);

                NucleusComponent nucleus = objectEntity.AddComponent<NucleusComponent>();
                nucleus.Position = objectEntity.GetFirstComponent<TransformComponent>().Position;
                objectEntity.AddComponent<EntityCollisionComponent>(new EntityCollisionComponent());
                
                // Before the first Update, TotalHealth is the sum of initial health; Update then
                // replaces it with the sum of current health.
                TotalHealth += nucleus.InitialHealth;
                NucleusComponents.Add(nucleus);
            }
            else if (tile.Gid == 3)
            {
                objectEntity.AddComponent<TransformComponent>().Position = new Vector2(x, y);
                objectEntity.AddComponent<EnemySpawnerComponent>().CoolDown = 2500;
                // The spawn timer starts equal to the cooldown rather than at zero.
                objectEntity.GetFirstComponent<EnemySpawnerComponent>().SpawnTimer = objectEntity.GetFirstComponent<EnemySpawnerComponent>().CoolDown;
                objectEntity.AddComponent<SpriteComponent>().Sprite = tiles;
                objectEntity.GetFirstComponent<SpriteComponent>().Area = new Rectangle(240, 240, 16, 16);
            }
            else
            {
                objectEntity.AddComponent<TransformComponent>().Position = new Vector2(x, y);
                objectEntity.AddComponent<SpriteComponent>().Sprite = tiles;
                objectEntity.GetFirstComponent<SpriteComponent>().Area = new Rectangle(240, 240, 16, 16);
            }

            return objectEntity;
        }

        public void Unload()
        {
            // Resets what Load builds, so a second Load starts from an empty level; entities
            // already returned by Load are not touched here.
            this.entities.Clear();
            this.mapTiles = null;
            this.mapSize = new Point();
            this.NucleusComponents.Clear();
            this.TotalHealth = 0;
        }

        public void Draw(SpriteBatch spriteBatch, int timePassed)
        {
            var xDraw = (int)this.scrollPosition.X;
            var yDraw = (int)this.scrollPosition.Y;

            // Counts how many tile columns the screen overlaps, rounding up and adding the partial
            // tile cut off at the left. With a 320-pixel screen, 16-pixel tiles and scroll 8, this
            // is (320 + 15 + 8) / 16 = 21 columns; at scroll 0 it is 20.
            var tilesNeededToDrawWidth = (this.screenResolution.X + this.tileSize.X - 1 + (xDraw % this.tileSize.X)) / this.tileSize.X;
            var tilesNeededToDrawHeight = (this.screenResolution.Y + this.tileSize.Y - 1 + (yDraw % this.tileSize.Y)) / this.tileSize.Y;

            var startCol = xDraw / this.tileSize.X;
            var startRow = yDraw / this.tileSize.Y;

            // The upper bound is clamped to the map size, so scrolling near the edge never indexes
            // past the grid.
            for(int y = startRow; y < Math.Min(this.mapSize.Y, tilesNeededToDrawHeight + startRow); ++y)
            {
                for(int x = startCol; x < Math.Min(this.mapSize.X, tilesNeededToDrawWidth + startCol); ++x)
                {
                    var tile = this.mapTiles[x, y];
                    if(tile != null)
                    {
                        var sprite = tile.GetFirstComponent<SpriteComponent>();
                        var position = tile.GetFirstComponent<TransformComponent>();
                        // Uses the plain Draw overload, so platform tiles get no flips, scale or
                        // parent offset.
                        spriteBatch.Draw(sprite.Sprite,
                            position.Position - this.scrollPosition,
                            sprite.Area,
                            Color.White);
                    }
                }
            }
        }

        public void Update(int timePassed)
        {
            TotalHealth = NucleusComponents.Sum(t => t.Health);

            // Game over fires on every call once no nucleus is left undestroyed, which also holds
            // when the level has no nuclei at all; without a callback it throws instead.
            if (NucleusComponents.Any(t => !t.IsDestroyed) == false)
            {
                if (gameOverCallback != null)
                {
                    gameOverCallback(this, EventArgs.Empty);
                }
                else
                {
                    throw new NotImplementedException("Game over!");
                }
            }
        }

        public IEnumerable<Entity> GetTilesInArea(Rectangle area)
        {
            // Converts the pixel rectangle into tile coordinates; the start uses integer division
            // and the size rounds up.
            int startCol = area.X / tileSize.X;
            int startRow = area.Y / tileSize.Y;
            int widthInTiles = (area.Width + tileSize.X - 1) / tileSize.X;
            int heightInTiles = (area.Height + tileSize.Y - 1) / tileSize.Y;

            Rectangle tileArea = new Rectangle(startCol, startRow, widthInTiles, heightInTiles);

            List<Entity> tilesInArea = new List<Entity>();
            // Both loops include their end value, so one extra row and column are checked to cover
            // a rectangle that does not start on a tile edge. For an area at x 10 with width 16
            // and 16-pixel tiles, startCol is 0 and the width is 1, so columns 0 and 1 are
            // checked, covering pixels 10 to 25.
            for (int row = 0; row <= tileArea.Height; ++row)
            {
                for (int col = 0; col <= tileArea.Width; ++col)
                {
                    int mapCol = col + tileArea.X;
                    int mapRow = row + tileArea.Y;
                    // Cells outside the map are skipped, so areas partly or fully off the map are
                    // allowed.
                    if (mapCol < 0 || mapRow < 0 || mapCol >= mapSize.X || mapRow >= mapSize.Y)
                    {
                        continue;
                    }

                    Entity tile = mapTiles[mapCol, mapRow];
                    if (tile != null)
                    {
                        tilesInArea.Add(tile);
                    }
                }
            }

            return tilesInArea;
        }
        public void SetScroll(int x, int y)
        {
            // Also, make sure that the new scroll position is within the bounds of the level,
            // and change it if it is not.
            scrollPosition.X = x < 0 ? 0 : Math.Min(x, tileSize.X * mapSize.X - screenResolution.X);
            // With a map 30 tiles high of 16 pixels and a 240-pixel screen, y is limited to 480 -
            // 240 = 240, and a negative y becomes 0.
            scrollPosition.Y = y < 0 ? 0 : Math.Min(y, tileSize.Y * mapSize.Y - screenResolution.Y);
        }

        private void OnCollideWithTile(TileCollisionComponent.CollisionInfo self, CollisionComponent.CollisionInfo other)
        {
            // Only entities carrying a player reference with a non-null target are notified. The
            // arguments are passed in swapped order, so the player receives its own collision info
            // first and the tile's second.
            PlayerReferenceComponent playerRef = other.Entity.GetFirstComponent<PlayerReferenceComponent>();
            if(playerRef != null && playerRef.Reference != null)
            {
                playerRef.Reference.OnCollideWithTile(other, self);
            }
        }
    }
}
