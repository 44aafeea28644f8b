/*
 * XML model for maps in the TMX format, plus helpers for reading them. CreateFromTmx deserializes
 * the map and swaps each external tileset reference for the loaded tileset file, keeping the map's
 * firstGid, then turns each layer's comma-separated data into a uint array. Cell values are global
 * tile ids whose top three bits carry flip flags. DecodeGid strips those bits, the gid lookups map
 * the remainder to a tileset and a local id, and GidToDirection reads the flags as a facing. FlipY
 * mirrors layers and objects vertically in place.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;

namespace GameCore
{
    [XmlRoot("map")]
    public class Tilemap
    {
        [XmlAttribute("width")]
        public uint width;
        [XmlAttribute("height")]
        public uint height;
        [XmlAttribute("tilewidth")]
        public uint tileWidth;
        [XmlAttribute("tileheight")]
        public uint tileHeight;
        [XmlAttribute("nextobjectid")]
        public uint nextObjectId;

        [XmlElement("layer")]
        public TilemapLayer[] layers;
        [XmlElement("tileset")]
        public Tileset[] tilesets;
        [XmlElement("objectgroup")]
        public TilemapObjectGroup[] objectGroups;



        /// <summary>
        /// These are the top three bits of a raw gid; the remaining bits form the tile id.
        /// </summary>
        const uint FLIPPED_HORIZONTALLY_FLAG = 0x80000000;
        const uint FLIPPED_VERTICALLY_FLAG = 0x40000000;
        const uint FLIPPED_DIAGONALLY_FLAG = 0x20000000;
        public static Tilemap CreateFromTmx(string tmxPath, Func<string, string> loadFileText)
        {
            var tilemap = Deserialize<Tilemap>(loadFileText(tmxPath));

            var dir = Path.GetDirectoryName(tmxPath);
            // A tileset with a source attribute is only a reference: the referenced file is loaded
            // relative to the map's folder and replaces that array entry.
            for (int i = 0; tilemap.tilesets?.Length > i; i++)
            {
                var tileset = tilemap.tilesets[i];
                if (tileset.source != null)
                {
                    // firstGid is read from the map's reference and copied onto the loaded
                    // tileset, because the map, not the tileset file, decides where its ids start.
                    uint firstGid = tileset.firstGid;
                    var ts = tilemap.tilesets[i] = Deserialize<Tileset>(loadFileText(dir + "/" + tileset.source));
                    ts.firstGid = firstGid;
                }
            }
            // Layers have to be parsed here before dataArray can be used by FlipY or
            // GetCoordFromIndex.
            if (tilemap.layers != null)
            {
                foreach (var layer in tilemap.layers)
                {
                    layer.Init();
                }
            }

            return tilemap;
        }
        static T Deserialize<T>(string text)
        {
            var serializer = new XmlSerializer(typeof(T));
            // DTDs are skipped and no resolver is set, so no external entities are fetched while
            // reading.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(text), settings))
                return (T)serializer.Deserialize(reader);
        }

        /// <summary>
        /// The mirror is its own inverse: calling this twice restores the original rows and object
        /// positions.
        /// </summary>
        public void FlipY()
        {
            if (layers != null)
            {
                foreach (var l in layers)
                    l.dataArray = FlipY(l.dataArray, width);
            }
            if (objectGroups != null)
            {
                foreach (var o in objectGroups)
                    if (o.objects != null)
                    {
                        foreach (var obj in o.objects)
                            obj.y = height * tileHeight - obj.y - obj.height;
                    }
            }
        }
        /// <summary>
        /// This uses the map width rather than the layer's own width, and the row count is
        /// data.Length / mapWidth by integer division.
        /// </summary>
        uint[] FlipY(uint[] data, uint mapWidth)
        {
            if (data == null) return null;
            var list = new uint[data.Length];
            for (long i = 0; i < data.Length / mapWidth; i++)
            {
                for (int j = 0; j < mapWidth; j++)
                {
                    // Row i moves to row rows-1-i with the columns unchanged. For example, with
                    // width 3 and six cells, the rows [a b c][d e f] become [d e f][a b c].
                    list[j + (data.Length / mapWidth - i) * mapWidth - mapWidth] = data[j + i * mapWidth];

                }
            }
            return list;
        }

        public TilesetTile GetTilesetTileFromGid(uint gid)
        {
            uint idInTileset;
            return GetTilesetTileFromGid(gid, out idInTileset);
        }
        /// <summary>
        /// Returns null when the tileset has no tile entries or none matches the local id; the
        /// local id is still output in that case.
        /// </summary>
        public TilesetTile GetTilesetTileFromGid(uint gid, out uint resultIdInTileset)
        {
            var idInTileset = GetTilesetIdFromGid(gid, out var tileset);
            resultIdInTileset = idInTileset;
            return tileset.tiles?.Find(x => x.id == idInTileset);
        }

        public uint GetTilesetIdFromGid(uint gid)
        {
            Tileset tileset;
            return GetTilesetIdFromGid(gid, out tileset);
        }

        /// <summary>
        /// Flags are stripped first. The chosen tileset is the last one in array order whose range
        /// starts at or below the gid, so tilesets are expected in ascending firstGid order. A gid
        /// below every range (0, an empty cell) takes the first tileset, and its id wraps to
        /// uint.MaxValue, which reads as -1 as an int.
        /// </summary>
        public uint GetTilesetIdFromGid(uint gid, out Tileset tileset)
        {
            gid = DecodeGid(gid);

            tileset = tilesets.LastOrDefault(t => t != null && t.firstGid <= gid) ?? tilesets.FirstOrDefault(t => t != null);
            return gid - tileset.firstGid;
        }

        /// <summary>
        /// Pixel coordinates are divided by the tile size in integer arithmetic, so positions snap
        /// down to whole tiles; x 48 with a tile width of 32 gives 1.
        /// </summary>
        public Vector2 GetObjectPosition(TilemapObject obj)
        {
            return new Vector2(obj.x / tileWidth, obj.y / tileHeight);
        }
        public Vector3 GetObjectPositionXZ(TilemapObject obj)
        {
            return new Vector3(obj.x / tileWidth, 0, obj.y / tileHeight);
        }
        /// <summary>
        /// Moves the 2D direction onto the ground plane with y becoming z, so a diagonal flip alone
        /// faces +z.
        /// </summary>
        public static Vector3 GidToDirectionXZ(uint rawGid)
        {
            Vector3 v = GidToDirection(rawGid);
            v.z = v.y;
            v.y = 0;
            return v;
        }
        /// <summary>
        /// The base direction is right. A diagonal flip swaps the axes, then the horizontal and
        /// vertical flips each negate their own axis. A horizontal flip alone gives left.
        /// </summary>
        static Vector2 GidToDirection(uint rawGid)
        {
            bool horizontalFlip, verticalFlip, diagonalFlip;
            var gid = DecodeGid(rawGid, out horizontalFlip, out verticalFlip, out diagonalFlip);

            Vector2 v = Vector2.right;
            if (diagonalFlip)
            {
                v = new Vector2(v.y, v.x);
            }
            if (horizontalFlip) v.x = -v.x;
            if (verticalFlip) v.y = -v.y;
            return v;
        }

        public static uint DecodeGid(uint rawGid)
        {
            bool horizontalFlip, verticalFlip, diagonalFlip;
            return DecodeGid(rawGid, out horizontalFlip, out verticalFlip, out diagonalFlip);
        }
        /// <summary>
        /// For example, 0x80000005 gives gid 5 with only horizontalFlip set.
        /// </summary>
        public static uint DecodeGid(uint rawGid, out bool horizontalFlip, out bool verticalFlip, out bool diagonalFlip)
        {
            horizontalFlip = (rawGid & FLIPPED_HORIZONTALLY_FLAG) != 0;
            verticalFlip = (rawGid & FLIPPED_VERTICALLY_FLAG) != 0;
            diagonalFlip = (rawGid & FLIPPED_DIAGONALLY_FLAG) != 0;

            rawGid = rawGid & ~(FLIPPED_HORIZONTALLY_FLAG | FLIPPED_VERTICALLY_FLAG | FLIPPED_DIAGONALLY_FLAG);
            return rawGid;
        }
    }

    [XmlRoot("tileset")]
    public class Tileset
    {
        /// <summary>
        /// Set on the map's tileset reference; a loaded external file has the map's value copied
        /// into it.
        /// </summary>
        [XmlAttribute("firstgid")]
        public uint firstGid;
        [XmlAttribute("name")]
        public string name;
        [XmlAttribute("tilewidth")]
        public uint tileWidth;
        [XmlAttribute("tileheight")]
        public uint tileHeight;
        [XmlAttribute("tilecount")]
        public uint tileCount;
        [XmlAttribute("columns")]
        public uint columns;
        [XmlAttribute("source")]
        public string source;

        [XmlElement("tile")]
        public TilesetTile[] tiles;
    }
    public class TilesetTile
    {
        [XmlAttribute("id")]
        public uint id;
        [XmlAttribute("type")]
        public string type;
    }
    public class TilemapObjectGroup
    {
        [XmlAttribute("name")]
        public string name;
        [XmlElement("object")]
        public TilemapObject[] objects;
    }
    public class TilemapObject
    {
        [XmlAttribute("id")]
        public uint id;
        [XmlAttribute("x")]
        public uint x;
        [XmlAttribute("y")]
        public uint y;
        [XmlAttribute("width")]
        public uint width;
        [XmlAttribute("height")]
        public uint height;
        [XmlAttribute("type")]
        public string type;
        [XmlAttribute("name")]
        public string name;
    }

    public class TilemapLayer
    {
        [XmlAttribute("name")]
        public string name;
        [XmlAttribute("width")]
        public uint width;
        [XmlAttribute("height")]
        public uint height;

        [XmlElement("data")]
        public string data;

        /// <summary>
        /// Filled by Init from data, and null before that or when the layer has no data.
        /// </summary>
        public uint[] dataArray;

        internal void Init()
        {
            // Empty or unparsable entries become 0, which is the empty-cell gid, and uint.TryParse
            // accepts whitespace around values. The raw string is dropped once it has been parsed.
            dataArray = (data != null) ? data.Split(',').Select(x => TryParseUInt(x)).ToArray() : null;
            data = null;
        }
        static uint TryParseUInt(string str)
        {
            uint value = 0;
            uint.TryParse(str, out value);
            return value;
        }

        /// <summary>
        /// Uses the layer's own width; with width 10, index 23 gives (3, 2).
        /// </summary>
        public Vector2 GetCoordFromIndex(int dataIndex)
        {
            var rawGid = dataArray[dataIndex];
            bool horizontalFlip, verticalFlip, diagonalFlip;
            var gid = Tilemap.DecodeGid(rawGid, out horizontalFlip, out verticalFlip, out diagonalFlip);

            var x = dataIndex % width;
            var y = dataIndex / width;
            return new Vector2(x, y);
        }

    }
}
