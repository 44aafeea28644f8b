using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GameCore {
	public static class CollectionExtension {
		/// <summary>
		/// Skips items until the first match and yields that matching item, then of the remaining
		/// ones only those that match, plus the final item unconditionally.
		/// </summary>
		public static IEnumerable<T> SkipWhileIncludeLast<T>(this IEnumerable<T> list, Predicate<T> predicate) {
			using (var enumerator = list.GetEnumerator()) {
				var last = default(T);
				while (enumerator.MoveNext()) {
					last = enumerator.Current;//forward last item
					if (predicate(enumerator.Current))//if condition satisfied, break
						break;
				}

				while (enumerator.MoveNext()) {
					if (predicate(last))
						yield return last;
					last = enumerator.Current;
				}
				// Always yields the last item seen, even for an empty source, where it is
				// default(T).
				yield return last;
			}
		}

		/// <summary>
		/// Like TakeWhile inverted: yields items until one matches, and includes that matching
		/// item.
		/// </summary>
		public static IEnumerable<T> TakeWhileIncludeStopper<T>(this IEnumerable<T> list, Predicate<T> predicate) {
			using (var enumerator = list.GetEnumerator()) {
				while (enumerator.MoveNext()) {
					var item = enumerator.Current;
					yield return item;
					if (predicate(item))
						break;
				}
			}
		}

		public static IEnumerable<LinkedListNode<T>> TakeUntilEnd<T>(this LinkedListNode<T> node) {
			for (var n = node; n != null; n = n.Next) {
				yield return n;
			}
		}

		//remove each element of second once from first,
		//so duplicates in first are only removed as often as they appear in second
		public static IEnumerable<TSource> ExceptAll<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second) {
			return first.ExceptAll(second, default(IEqualityComparer<TSource>));
		}
		public static IEnumerable<TSource> ExceptAll<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, IEqualityComparer<TSource> comparer) {
			// A null comparer falls back to the default equality comparer.
			var counts = new Dictionary<TSource, int>(comparer);//count how many of each element should be removed
			foreach (TSource item in second) {
				counts.TryGetValue(item, out int count);
				counts[item] = count + 1;
			}

			//for first: remove elements that should be removed
			foreach (TSource item in first) {
				// Example: first {a,a,b}, second {a} yields {a,b}.
				if (!counts.TryGetValue(item, out int num) || num == 0) yield return item;
				else counts[item] = num - 1;
			}
		}

		/// <summary>
		/// Enumerates the whole sequence to count it, so lazy sources are run once here.
		/// </summary>
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> list) => list == null || list.Count() == 0;
		//sometimes it's very hard to infer generic type
		public static bool IsNullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;

		/// <summary>
		/// Grows the array by reference so index becomes valid; negative index or null array
		/// returns default without resizing.
		/// </summary>
		public static T GetElemOrExpandLength<T>(ref T[] array, int index) {
			if (array == null || index <= -1) return default(T);
			//resize array
			if (array.Length < index + 1) Array.Resize(ref array, index + 1);
			return array.Elem(index);
		}
	}
}
