// Replacement for the outside Pathfinding library: one step of a search, linked to the step it came from.
namespace Pathfinding
{
	public class SearchNode
	{
		public Point3D position;
		/// <summary>The priority: the path cost so far plus the estimate to the goal.</summary>
		public int cost;
		public int pathCost;
		public SearchNode next;

		public SearchNode(Point3D position, int cost, int pathCost, SearchNode next)
		{
			this.position = position;
			this.cost = cost;
			this.pathCost = pathCost;
			this.next = next;
		}
	}
}
