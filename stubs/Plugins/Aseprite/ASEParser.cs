// Replacement for the outside Aseprite reader: reads an Aseprite (.ase/.aseprite) file in RGBA colour depth into
// frames, layers, cels, tags and slices, following the published file format.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace Aseprite
{
	public class ASEFile
	{
		public int width, height;
		public List<Frame> frames = new List<Frame>();
		public List<Layer> layers = new List<Layer>();
		public List<FrameTag> frameTags = new List<FrameTag>();
	}

	public class Frame
	{
		/// <summary>Duration in milliseconds.</summary>
		public int duration;
		/// <summary>Keyed by layer index.</summary>
		public Dictionary<int, Cel> cels = new Dictionary<int, Cel>();
		public List<Slice> slices = new List<Slice>();
	}

	public class Cel
	{
		public int layerIndex, x, y, width, height;
		/// <summary>Row-major, top row first.</summary>
		public Color[] colorBuffer;
		public string userData;
	}

	public class Layer
	{
		public string layerName;
		public int index;
		public bool visible;
		public int childLevel;
	}

	public class FrameTag
	{
		public string name;
		public int from, to;
	}

	public class Slice
	{
		public class Rect { public int x, y, w, h; }
		public class Vector2 { public int x, y; }
		public class Key
		{
			public int frame;
			public Rect bounds, center;
			public Vector2 pivot;
		}
		public string name;
		public List<Key> keys = new List<Key>();
	}

	public static class ASEParser
	{
		/// <summary>Null for bytes that are not an RGBA Aseprite file.</summary>
		public static ASEFile Parse(byte[] bytes)
		{
			try {
				return Read(new BinaryReader(new MemoryStream(bytes)));
			} catch (Exception) {
				return null;
			}
		}

		static ASEFile Read(BinaryReader r)
		{
			r.ReadUInt32();
			if (r.ReadUInt16() != 0xA5E0) return null;
			int frameCount = r.ReadUInt16();
			var file = new ASEFile { width = r.ReadUInt16(), height = r.ReadUInt16() };
			if (r.ReadUInt16() != 32) return null;
			r.BaseStream.Position = 128;
			for (int f = 0; f < frameCount; f++) {
				long frameStart = r.BaseStream.Position;
				uint frameSize = r.ReadUInt32();
				if (r.ReadUInt16() != 0xF1FA) return null;
				int oldChunks = r.ReadUInt16();
				var frame = new Frame { duration = r.ReadUInt16() };
				r.ReadBytes(2);
				uint newChunks = r.ReadUInt32();
				long chunks = newChunks != 0 ? newChunks : oldChunks;
				Action<string> setUserData = null;
				for (int c = 0; c < chunks; c++) {
					long chunkStart = r.BaseStream.Position;
					uint chunkSize = r.ReadUInt32();
					int type = r.ReadUInt16();
					switch (type) {
					case 0x2004:
						file.layers.Add(ReadLayer(r, file.layers.Count));
						setUserData = null;
						break;
					case 0x2005: {
						var cel = ReadCel(r, chunkStart + chunkSize, file);
						if (cel != null) frame.cels[cel.layerIndex] = cel;
						setUserData = s => { if (cel != null) cel.userData = s; };
						break;
					}
					case 0x2018:
						ReadTags(r, file);
						setUserData = null;
						break;
					case 0x2020: {
						uint flags = r.ReadUInt32();
						if ((flags & 1) != 0) setUserData?.Invoke(ReadString(r));
						break;
					}
					case 0x2022:
						frame.slices.Add(ReadSlice(r));
						setUserData = null;
						break;
					}
					r.BaseStream.Position = chunkStart + chunkSize;
				}
				file.frames.Add(frame);
				r.BaseStream.Position = frameStart + frameSize;
			}
			return file;
		}

		static Layer ReadLayer(BinaryReader r, int index)
		{
			int flags = r.ReadUInt16();
			r.ReadUInt16();
			int childLevel = r.ReadUInt16();
			r.ReadBytes(2 + 2 + 2 + 1 + 3);
			return new Layer { index = index, visible = (flags & 1) != 0, childLevel = childLevel, layerName = ReadString(r) };
		}

		static Cel ReadCel(BinaryReader r, long end, ASEFile file)
		{
			var cel = new Cel { layerIndex = r.ReadUInt16(), x = r.ReadInt16(), y = r.ReadInt16() };
			r.ReadByte();
			int type = r.ReadUInt16();
			r.ReadBytes(2 + 5);
			switch (type) {
			case 0:
			case 2: {
				cel.width = r.ReadUInt16();
				cel.height = r.ReadUInt16();
				byte[] data = r.ReadBytes((int)(end - r.BaseStream.Position));
				if (type == 2) {
					using (var z = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
					using (var o = new MemoryStream()) {
						z.CopyTo(o);
						data = o.ToArray();
					}
				}
				cel.colorBuffer = new Color[cel.width * cel.height];
				for (int i = 0; i < cel.colorBuffer.Length; i++)
					cel.colorBuffer[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
				return cel;
			}
			case 1: {
				// A linked cel repeats the one of an earlier frame.
				var linked = file.frames[r.ReadUInt16()].cels[cel.layerIndex];
				return new Cel { layerIndex = cel.layerIndex, x = cel.x, y = cel.y, width = linked.width, height = linked.height, colorBuffer = (Color[])linked.colorBuffer.Clone() };
			}
			}
			return null;
		}

		static void ReadTags(BinaryReader r, ASEFile file)
		{
			int count = r.ReadUInt16();
			r.ReadBytes(8);
			for (int i = 0; i < count; i++) {
				var tag = new FrameTag { from = r.ReadUInt16(), to = r.ReadUInt16() };
				r.ReadBytes(1 + 2 + 6 + 3 + 1);
				tag.name = ReadString(r);
				file.frameTags.Add(tag);
			}
		}

		static Slice ReadSlice(BinaryReader r)
		{
			uint keyCount = r.ReadUInt32();
			uint flags = r.ReadUInt32();
			r.ReadUInt32();
			var slice = new Slice { name = ReadString(r) };
			for (int i = 0; i < keyCount; i++) {
				var key = new Slice.Key { frame = (int)r.ReadUInt32() };
				key.bounds = new Slice.Rect { x = r.ReadInt32(), y = r.ReadInt32(), w = (int)r.ReadUInt32(), h = (int)r.ReadUInt32() };
				if ((flags & 1) != 0)
					key.center = new Slice.Rect { x = r.ReadInt32(), y = r.ReadInt32(), w = (int)r.ReadUInt32(), h = (int)r.ReadUInt32() };
				if ((flags & 2) != 0)
					key.pivot = new Slice.Vector2 { x = r.ReadInt32(), y = r.ReadInt32() };
				slice.keys.Add(key);
			}
			return slice;
		}

		static string ReadString(BinaryReader r) => Encoding.UTF8.GetString(r.ReadBytes(r.ReadUInt16()));
	}
}
