/*
 * Keeps a 3D grid of static obstacle types and per-tile dynamic obstacle counts, and searches it
 * for paths made of single axis steps. Get and Set bound-check every index, so outside points read
 * as Error and never count as walkable. FindPath runs a heap-ordered search from target back to
 * origin and walks the node chain it returns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
	public class Pathfinder
	{
		public enum TileType : byte
		{
			Walkable,
			StaticObstacle,
			Error,
		}
		public struct Tile
		{
			public TileType type;
			public byte dynObstacleCount;

			/// <summary>
			/// The byte count can't go below zero, so &lt;= 0 means exactly zero.
			/// </summary>
			public bool isWalkable => type == TileType.Walkable && dynObstacleCount <= 0;

			public static implicit operator TileType(Tile tile)
			{
				return tile.type;
			}
			public static implicit operator Tile(TileType type) => new Tile { type = type };
		}

		public Tile[,,] obstacles;
		public Pathfinder(Vector3Int size) => obstacles = new Tile[size.x, size.y, size.z];
		public void SetStaticObstacle(Pathfinding.Point3D pos)
		{
			Set(pos, TileType.StaticObstacle);
		}
		public bool IsStaticObstacle(Pathfinding.Point3D pos)
		{
			return Get(pos) == TileType.StaticObstacle;
		}

		public void PlusDynObstacleCount(Pathfinding.Point3D pos, byte v)
		{
			var value = Get(pos);
			// Byte arithmetic wraps: 255 + 1 gives 0, and in MinusDynObstacleCount 0 - 1 gives
			// 255.
			value.dynObstacleCount += v;
			Set(pos, value);
		}
		public void MinusDynObstacleCount(Pathfinding.Point3D pos, byte v)
		{
			var value = Get(pos);
			value.dynObstacleCount -= v;
			Set(pos, value);
		}

		/// <summary>
		/// 将值赋值到指定的点，注意边界
		/// </summary>
		public void Set(Pathfinding.Point3D pos, Tile tile)
		{
			if (pos.X < 0 || pos.Y < 0 || pos.Z < 0)
				return;
			if (pos.X >= obstacles.GetLength(0) || pos.Y >= obstacles.GetLength(1) || pos.Z >= obstacles.GetLength(2))
				return;
			obstacles[pos.X, pos.Y, pos.Z] = tile;
		}
		/// <summary>
		/// 获取指定点的值，若没有则返回 Error
		/// </summary>
		public Tile Get(Pathfinding.Point3D pos)
		{
			if (pos.X < 0 || pos.Y < 0 || pos.Z < 0)
				return TileType.Error;
			if (pos.X >= obstacles.GetLength(0) || pos.Y >= obstacles.GetLength(1) || pos.Z >= obstacles.GetLength(2))
				return TileType.Error;

			return obstacles[pos.X, pos.Y, pos.Z];
		}

		public bool IsWalkable(Pathfinding.Point3D pos)
		{
			return Get(pos).isWalkable;
		}

		private HashSet<Pathfinding.Point3D> walkable = new HashSet<Pathfinding.Point3D>();
		private class Surr
		{
			public Pathfinding.Point3D Point;
			public int Cost;

			public Surr(int x, int y, int z)
			{
				Point = new Pathfinding.Point3D(x, y, z);
				Cost = x * x + y * y + z * z;
			}
		}

		private static Surr[] surrounding =
		{
			new Surr(0, 1, 0),
			new Surr(0, 0, 1),
			new Surr(-1, 0, 0),
			new Surr(1, 0, 0),
			new Surr(0, 0, -1),
			new Surr(0, -1, 0),
		};

		public List<Vector3> FindPath(Vector3 start, Vector3 end)
		{
			return FindPathEnum(start, end).Select(x=>(Vector3)x.position).ToList();
		}
		IEnumerable<Pathfinding.SearchNode> FindPathEnum(Pathfinding.Point3D start, Pathfinding.Point3D end)
		{
			// Arguments are swapped, so the returned node sits at start and walking next from it
			// runs toward end.
			var node = FindPathGetRootReversed(end, start);
			while (node != null)
			{
				yield return node;

				node = node.next;
			}
		}
		private Pathfinding.SearchNode FindPathGetRootReversed(Pathfinding.Point3D start, Pathfinding.Point3D end)
		{
			if (IsStaticObstacle(start))
				return null;
			var root = new Pathfinding.SearchNode(start, 0, 0, null);
			var heap = new Pathfinding.MinHeap();
			heap.Add(root);
			var set = new HashSet<Pathfinding.Point3D>();
			set.Add(start);
			while (heap.HasNext())
			{
				var node = heap.ExtractFirst();
				// Any node within one unit of the goal ends the search; the goal node is appended
				// with both costs one higher.
				if (node.position.GetDistanceSquared(end) <= 1)
				{
					return new Pathfinding.SearchNode(end, node.pathCost + 1, node.cost + 1, node);
				}
				foreach (var neighbour in surrounding)
				{
					var point = new Pathfinding.Point3D(node.position, neighbour.Point);
					// Both endpoints count as walkable here, so an occupied origin or target does
					// not block the search.
					var canWalk = point == start || point == end ? true : IsWalkable(point);
					if (!canWalk || set.Contains(point) || node.position.GetDistanceSquared(point) > 1)
						continue;
					// Points are marked when queued, not when expanded, so each is queued at most
					// once.
					set.Add(point);
					var pathCost = node.pathCost + neighbour.Cost;
					// Squared distance to the goal is added: a neighbour 3 steps in and 3 units
					// away along one axis gets 3 + 9 = 12.
					var cost = pathCost + point.GetDistanceSquared(end);
					heap.Add(new Pathfinding.SearchNode(point, cost, pathCost, node));
				}
			}
			// Heap exhausted without reaching the goal: null, so FindPath returns an empty list.
			return null;
		}
	}
}
