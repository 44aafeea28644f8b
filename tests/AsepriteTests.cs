/*
 * Builds small Aseprite files byte by byte in the test data folder and checks that the game loads
 * them as sprite prefabs. Tags become named animations with summed frame durations, and frames
 * play and loop in time. A package character file yields its first frame as an icon and leaves no
 * object behind, and a cel that overhangs the canvas is cut at its edge. WriteAse and the third
 * test write the same structure: a 128-byte header, then for each frame a 16-byte frame header
 * followed by chunks, which Chunk frames with their size and type and Str fills with
 * length-prefixed UTF-8 names.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;

namespace GameCore.Tests
{
    public class AsepriteTests : GameTest
    {
        // A 2x2 RGBA file, one layer, three frames of one colour each (100, 200, 50 ms; the second cel
        // zlib-compressed) and the tags "Idle" (0-1) and "Attack" (2).
        string WriteAse()
        {
            var file = new MemoryStream();
            var w = new BinaryWriter(file);
            // Header: the file size is left 0, then the magic, 3 frames, a 2x2 canvas and 32 bits
            // per pixel; these fields take 14 bytes, so the padding below fills the header to 128.
            w.Write(0u); w.Write((ushort)0xA5E0); w.Write((ushort)3); w.Write((ushort)2); w.Write((ushort)2); w.Write((ushort)32);
            w.Write(new byte[128 - 14]);
            var colors = new[] { new byte[] { 255, 0, 0, 255 }, new byte[] { 0, 255, 0, 255 }, new byte[] { 0, 0, 255, 255 } };
            var durations = new ushort[] { 100, 200, 50 };
            for (int f = 0; f < 3; f++) {
                var chunks = new MemoryStream();
                var c = new BinaryWriter(chunks);
                // Every frame has its cel; only frame 0 adds the layer and tag chunks, so its
                // count becomes 3 and the others stay 1.
                int count = 1;
                if (f == 0) {
                    Chunk(c, 0x2004, b => { b.Write((ushort)1); b.Write(new byte[14]); Str(b, "Body"); });
                    Chunk(c, 0x2018, b => {
                        b.Write((ushort)2); b.Write(new byte[8]);
                        foreach (var (from, to, name) in new[] { (0, 1, "Idle"), (2, 2, "Attack") }) {
                            b.Write((ushort)from); b.Write((ushort)to); b.Write(new byte[13]); Str(b, name);
                        }
                    });
                    count += 2;
                }
                var pixels = new MemoryStream();
                // Four pixels of the frame's RGBA colour: 4 x 4 = 16 raw bytes.
                for (int i = 0; i < 4; i++) pixels.Write(colors[f]);
                var data = pixels.ToArray();
                if (f == 1) {
                    var z = new MemoryStream();
                    // leaveOpen true keeps z usable after the zlib stream is disposed, and
                    // disposing it before ToArray flushes the compressed tail into z.
                    using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(data);
                    data = z.ToArray();
                }
                // Cel: layer 0, x and y both 0 written as one 4-byte int, full opacity, type 2 for
                // the compressed frame 1 and 0 for raw, 7 reserved bytes, then width and height 2
                // before the pixel data.
                Chunk(c, 0x2005, b => { b.Write((ushort)0); b.Write(0); b.Write((byte)255); b.Write((ushort)(f == 1 ? 2 : 0)); b.Write(new byte[7]); b.Write((ushort)2); b.Write((ushort)2); b.Write(data); });
                // The frame header is 16 bytes (size, magic, chunk count, duration, 2 reserved,
                // chunk count again), so the frame size is 16 plus the chunk bytes.
                w.Write((uint)(16 + chunks.Length)); w.Write((ushort)0xF1FA); w.Write((ushort)count); w.Write(durations[f]); w.Write((ushort)0); w.Write((uint)count);
                w.Write(chunks.ToArray());
            }
            var path = Path.Combine(dataPath, "Hero.ase");
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        static void Chunk(BinaryWriter w, int type, System.Action<BinaryWriter> body)
        {
            var data = new MemoryStream();
            body(new BinaryWriter(data));
            // The chunk size counts its own 4-byte size and 2-byte type, hence 6 plus the body
            // length.
            w.Write((uint)(6 + data.Length)); w.Write((ushort)type); w.Write(data.ToArray());
        }

        static void Str(BinaryWriter w, string s) { var b = Encoding.UTF8.GetBytes(s); w.Write((ushort)b.Length); w.Write(b); }

        /// <summary>
        /// Reads the texture's flattened pixel array at the index of the sprite's rect x; for a
        /// sprite on the texture's bottom row that is its bottom-left pixel, and each frame here is
        /// one colour.
        /// </summary>
        static Color Shown(SpriteRenderer sr) => ((Texture2D)sr.sprite.texture).GetPixels()[(int)sr.sprite.rect.x];

        [Fact]
        public void AseFileLoadsAsSpriteAnimationWithItsTagsAsAnimations()
        {
            var prefab = Asset.CreateForLocalFile(WriteAse()).LoadOrCreateRuntimePrefab();
            // The prefab takes its name from the file, Hero.ase.
            Assert.Equal("Hero", prefab.name);
            var animator = prefab.GetComponent<SpriteAnimator>();
            Assert.Equal(new[] { "Idle", "Attack" }, animator.animations.ConvertAll(a => a.name));
            Assert.True(animator.FindAnimation("Idle").loop);
            Assert.False(animator.FindAnimation("Attack").loop);
            // Idle spans frames 0 and 1: 100 + 200 ms = 0.3 s.
            Assert.Equal(0.3f, animator.FindAnimation("Idle").duration, 3);

            var sr = prefab.GetComponent<SpriteRenderer>();
            animator.Play("Idle");
            Run("frames 3"); // 0.05 s
            Assert.Equal(Color.red, Shown(sr));
            Run("frames 6"); // 0.15 s
            Assert.Equal(new Color(0, 1, 0), Shown(sr));
            // 0.35 s minus the 0.3 s loop length leaves 0.05 s, inside the 100 ms red frame.
            Run("frames 12"); // 0.35 s: looped back into the first frame
            Assert.Equal(Color.red, Shown(sr));
            animator.Play("Attack");
            Run("frames 30"); // past its end: held on its last frame
            Assert.Equal(new Color(0, 0, 1), Shown(sr));
        }

        [Fact]
        public void PackageAseIconIsItsFirstFrameAndLeavesNoObject()
        {
            var folder = Path.Combine(Res.packageGroupFolder, "Mod", "CharacterModel");
            // Recorded before CreateDirectory may create the streaming-assets folder, so the
            // cleanup removes only what the test added.
            bool hadStreamingAssets = Directory.Exists(Application.streamingAssetsPath);
            Directory.CreateDirectory(folder);
            File.Copy(WriteAse(), Path.Combine(folder, "1.ase"));
            try {
                Start("", "frames 60", "click NewGame", "frames 60");
                var icon = Find("CharacterGroup/Character(Clone)#0/Icon").GetComponent<UnityEngine.UI.Image>().sprite;
                Assert.Equal(Color.red, ((Texture2D)icon.texture).GetPixels()[(int)icon.rect.x]);
                Run("frames 1");
                // One frame later no object named after the package file is left in the scene.
                Assert.Null(Find("1"));
            } finally {
                // Deletes only the Mod folder when streaming assets existed beforehand, otherwise
                // the whole streaming-assets folder.
                Directory.Delete(hadStreamingAssets ? Path.Combine(Res.packageGroupFolder, "Mod") : Application.streamingAssetsPath, true);
            }
        }

        [Fact]
        public void CelStickingOutOfTheCanvasIsCutAtTheCanvasEdge()
        {
            // A 2x2 single-frame file with one slice; its 2x2 cel (rows red green, blue white) starts one pixel left
            // of the canvas.
            var file = new MemoryStream();
            var w = new BinaryWriter(file);
            w.Write(0u); w.Write((ushort)0xA5E0); w.Write((ushort)1); w.Write((ushort)2); w.Write((ushort)2); w.Write((ushort)32);
            w.Write(new byte[128 - 14]);
            var chunks = new MemoryStream();
            var c = new BinaryWriter(chunks);
            Chunk(c, 0x2005, b => {
                // Same cel layout as WriteAse, but x is written as the signed short -1 and y as 0,
                // which places the cel one column left of the canvas.
                b.Write((ushort)0); b.Write((short)-1); b.Write((short)0); b.Write((byte)255); b.Write((ushort)0); b.Write(new byte[7]); b.Write((ushort)2); b.Write((ushort)2);
                b.Write(new byte[] { 255, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255, 255, 255, 255 });
            });
            // Slice named Icon with one key: frame 0, origin 0,0 and size 2x2, covering the whole
            // canvas.
            Chunk(c, 0x2022, b => { b.Write(1u); b.Write(0u); b.Write(0u); Str(b, "Icon"); b.Write(0u); b.Write(0); b.Write(0); b.Write(2u); b.Write(2u); });
            // Two chunks, the cel and the slice, in a single 100 ms frame.
            w.Write((uint)(16 + chunks.Length)); w.Write((ushort)0xF1FA); w.Write((ushort)2); w.Write((ushort)100); w.Write((ushort)0); w.Write(2u);
            w.Write(chunks.ToArray());
            var path = Path.Combine(dataPath, "Icon.ase");
            File.WriteAllBytes(path, file.ToArray());

            // Canvas column 0 takes cel column 1 (green over white) and canvas column 1 stays
            // clear; read bottom row first, that gives white, clear, green, clear.
            var sprite = Asset.CreateForLocalFile(path).LoadOrCreateRuntimePrefab().GetComponent<SpriteAnimator>().GetFirstAnimationFrameSprite();
            // Texture rows count from the bottom: the cel's right column fills the canvas's left column.
            Assert.Equal(new[] { Color.white, Color.clear, new Color(0, 1, 0), Color.clear }, ((Texture2D)sprite.texture).GetPixels());
        }
    }
}
