// Replacement for the outside Pathfinding library: a binary heap of search nodes, lowest cost first.
using System.Collections.Generic;

namespace Pathfinding
{
	public class MinHeap
	{
		readonly List<SearchNode> items = new List<SearchNode>();

		public bool HasNext() => items.Count > 0;

		public void Add(SearchNode node)
		{
			items.Add(node);
			int i = items.Count - 1;
			while (i > 0) {
				int parent = (i - 1) / 2;
				if (items[parent].cost <= items[i].cost) break;
				(items[parent], items[i]) = (items[i], items[parent]);
				i = parent;
			}
		}

		public SearchNode ExtractFirst()
		{
			var first = items[0];
			int last = items.Count - 1;
			items[0] = items[last];
			items.RemoveAt(last);
			int i = 0;
			while (true) {
				int left = i * 2 + 1, right = left + 1, smallest = i;
				if (left < items.Count && items[left].cost < items[smallest].cost) smallest = left;
				if (right < items.Count && items[right].cost < items[smallest].cost) smallest = right;
				if (smallest == i) break;
				(items[smallest], items[i]) = (items[i], items[smallest]);
				i = smallest;
			}
			return first;
		}
	}
}
