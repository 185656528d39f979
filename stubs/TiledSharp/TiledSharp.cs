// Stand-in for the TiledSharp map library, which NuGet does not serve: it reads the parts of a
// Tiled .tmx map that Level uses (map and tile size, and each layer's CSV tile data, in file order).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TiledSharp
{
    public class TmxMap
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int TileWidth { get; private set; }
        public int TileHeight { get; private set; }
        public List<TmxLayer> Layers { get; private set; }

        public TmxMap(string path)
        {
            XElement map = XDocument.Load(path).Root;
            Width = (int)map.Attribute("width");
            Height = (int)map.Attribute("height");
            TileWidth = (int)map.Attribute("tilewidth");
            TileHeight = (int)map.Attribute("tileheight");
            Layers = map.Elements("layer").Select(layer => new TmxLayer(layer, Width)).ToList();
        }
    }

    public class TmxLayer
    {
        public List<TmxLayerTile> Tiles { get; private set; }

        public TmxLayer(XElement layer, int width)
        {
            string[] gids = layer.Element("data").Value.Split(',');
            Tiles = gids.Select((gid, i) => new TmxLayerTile(int.Parse(gid), i % width, i / width)).ToList();
        }
    }

    public class TmxLayerTile
    {
        public int Gid { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }

        public TmxLayerTile(int gid, int x, int y)
        {
            Gid = gid;
            X = x;
            Y = y;
        }
    }
}
