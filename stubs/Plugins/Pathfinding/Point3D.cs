// Replacement for the outside Pathfinding library: a grid cell with integer coordinates.
using System;
using UnityEngine;

namespace Pathfinding
{
	public struct Point3D : IEquatable<Point3D>
	{
		public int X, Y, Z;

		public Point3D(int x, int y, int z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>The cell at an offset from another.</summary>
		public Point3D(Point3D point, Point3D offset) : this(point.X + offset.X, point.Y + offset.Y, point.Z + offset.Z)
		{
		}

		public int GetDistanceSquared(Point3D point)
		{
			int dx = X - point.X, dy = Y - point.Y, dz = Z - point.Z;
			return dx * dx + dy * dy + dz * dz;
		}

		public bool Equals(Point3D other) => X == other.X && Y == other.Y && Z == other.Z;
		public override bool Equals(object obj) => obj is Point3D p && Equals(p);
		public override int GetHashCode() => HashCode.Combine(X, Y, Z);
		public static bool operator ==(Point3D a, Point3D b) => a.Equals(b);
		public static bool operator !=(Point3D a, Point3D b) => !a.Equals(b);
		public override string ToString() => $"({X}, {Y}, {Z})";

		/// <summary>A world point falls in the nearest cell.</summary>
		public static implicit operator Point3D(Vector3 v) => new Point3D(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));
		public static implicit operator Vector3(Point3D p) => new Vector3(p.X, p.Y, p.Z);
	}
}
