/*
 * Extension methods for lists, arrays, stacks, dictionaries and sequences that mostly treat a null
 * receiver or an out-of-range index as a no-op or a default result instead of throwing. Index
 * lookups go through GetElement, which Elem, LastElem, GetOrInsert and GetRandomElement build on.
 * Random picks and shuffles take a caller's Random or fall back to the shared one. Several methods
 * return a lazy LINQ query, so results reflect the source when they are enumerated, and shuffles
 * draw new keys on each enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Random = System.Random;

namespace GameCore
{
    public static class CollectionsExtension
    {
        // One generator for the calls that take none: fresh ones made in quick succession can share
        // a time-based seed and give the same picks.
        static readonly Random sharedRandom = new Random();

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> list)
        {
            // Copies the items into a new collection, so later changes to the source are not
            // reflected in it.
            return new ObservableCollection<T>(list);
        }
		
        public static void RemoveFirstElem<T>(this IList<T> list)
        {
            // On an empty list nothing happens, where RemoveAt would throw; RemoveLastElem follows
            // the same rule.
            if (list.Count > 0)
            {
                list.RemoveAt(0);
            }
        }

        public static void RemoveLastElem<T>(this IList<T> list)
        {
            if (list.Count > 0)
            {
                list.RemoveAt(list.Count - 1);
            }
        }

        public static void RemoveFirst<T>(this IList<T> list, Predicate<T> p)
        {
            // This resolves to the IList overload of FindIndex below. A result of -1 means no
            // match and leaves the list unchanged, and only the first match is removed.
            var i = list.FindIndex(p);
            if (i != -1)
            {
                list.RemoveAt(i);
            }
        }

        public static void Reset<T>(this ObservableCollection<T> list, IEnumerable<T> other)
        {
            if (list == null)
            {
                return;
            }

            // Clear raises one Reset notification and each later Add raises its own, so listeners
            // see the collection empty before it refills.
            list.Clear();
            list.AddRange(other);
        }

        public static void AddRange<T>(this ObservableCollection<T> list, IEnumerable<T> other)
        {
            foreach (var elem in other)
            {
                list.Add(elem);
            }
        }

        public static void TryRemoveRange<T>(this List<T> list, int startIndex, int count)
        {
            if (list == null)
            {
                return;
            }

            // Clamps count to the items left after startIndex. For example, Count 5, startIndex 3
            // and count 10 give count 2, which removes the last two items. An out-of-range start
            // or a non-positive count then skips the removal.
            count = Math.Min(list.Count - startIndex, count);
            if (startIndex >= 0 && startIndex < list.Count && count > 0)
                list.RemoveRange(startIndex, count);
        }

        public static void TryRemoveAt<T>(this IList<T> list, int index)
        {
            if (list == null)
            {
                return;
            }

            if (index >= 0 && index < list.Count)
                list.RemoveAt(index);
        }

        public static T GetOrInsert<T>(this IList<T> list, int index, Func<T> createElem)
        {
            if (list == null)
            {
                return default(T);
            }

            // Elem gives default for an index past the end, and that counts as missing, as does a
            // null stored at the index. For a non-nullable value type T the null test is never
            // true, so nothing is created.
            var elem = list.Elem(index);
            if (elem == null)
            {
                elem = createElem();
                list.Insert(index, elem);
            }

            return elem;
        }

        public static void AddIfNotContains<T>(this IList<T> list, T elem)
        {
            if (list == null)
            {
                return;
            }

            // Contains uses the list's own equality, so an item equal by that equality is not
            // added twice.
            if (!list.Contains(elem))
                list.Add(elem);
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> self)
        {
            if (self == null)
            {
                return Enumerable.Empty<T>();
            }

            return self;
        }

        public static IEnumerable<T> Concat<T>(this IEnumerable<T> self, T other)
        {
            // Appends the single element to the end of the sequence lazily.
            return self.Concat(new[] { other });
        }

        public static IEnumerable<T> TryConcat<T>(this IEnumerable<T> e, IEnumerable<T> other)
        {
            // A null other leaves the sequence as it was instead of throwing.
            if (other != null) e = e.Concat(other);
            return e;
        }

        public static void Populate<T>(this Stack<T> self, Stack<T> dest)
        {
            // Drains self completely, and each pop is pushed onto dest, so the order flips: with a
            // on top of b in self, dest ends with b on top of a.
            while (self.Count > 0)
            {
                dest.Push(self.Pop());
            }
        }

        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int N)
        {
            // Counts the source once, then enumerates it again to skip all but the last N. For
            // example, 5 items and N 2 skip 3, and an N above the count skips none.
            return source.Skip(Math.Max(0, source.Count() - N));
        }

        public static IEnumerable<string> OrderByFileName(this IEnumerable<string> list)
        {
            // The longest string's length sets the pad width used for every run below.
            int maxLen = 0;
            foreach (var l in list)
            {
                maxLen = Math.Max(maxLen, l.Length);
            }

            // Splits each string into runs of digits and non-digits and left-pads every run to
            // maxLen, digits with spaces and text with '\xffff'. A shorter number therefore gets
            // more leading spaces than a longer one: with maxLen 3, "2" becomes "  2" and "10"
            // becomes " 10". The original strings are returned in the order of these padded keys.
            return list.Select(s => new { OrgStr = s, SortStr = Regex.Replace(s, @"(\d+)|(\D+)", m => m.Value.PadLeft(maxLen, char.IsDigit(m.Value[0]) ? ' ' : '\xffff')) }).OrderBy(x => x.SortStr).Select(x => x.OrgStr);
        }

        public static bool Contains(this string[] list, string e)
        {
            if (list == null)
                return false;
            for (int i = 0; i < list.Length; i++)
            {
                // Compares with string ==, so matching is by value and case-sensitive, and a null
                // entry matches a null e.
                if (list[i] == e)
                    return true;
            }

            return false;
        }

        public static T Find<T>(this IList<T> list, Predicate<T> predicate)
        {
            for (var i = 0; i < list.Count; i++)
            {
                var e = list[i];
                if (predicate(e))
                    return e;
            }

            // A stored default value gives the same result as no match, so a null return can't
            // tell the two apart; FindOrAdd relies on that null.
            return default(T);
        }

        /// <summary>
        /// Receivers typed as IList get the overload below; this one walks any sequence once and
        /// counts positions as it goes.
        /// </summary>
        public static int FindIndex<T>(this IEnumerable<T> list, Predicate<T> predicate)
        {
            var i = 0;
            foreach (var v in list)
            {
                if (predicate(v))
                    return i;
                ++i;
            }

            return -1;
        }

        public static int FindIndex<T>(this IList<T> list, Predicate<T> predicate)
        {
            for (var i = 0; i < list.Count; ++i)
            {
                if (predicate(list[i]))
                    return i;
            }

            return -1;
        }

        public static IEnumerable<T> Randomize<T>(this IEnumerable<T> source)
        {
            return source.Randomize(sharedRandom);
        }

        public static IEnumerable<T> Randomize<T>(this IEnumerable<T> source, Random random)
        {
            // OrderBy draws one key per item when the result is enumerated, so each enumeration
            // gives a new order and the source itself is never reordered.
            return source.OrderBy((item) => random.Next());
        }

        public static IEnumerable<T> RandomizeByWeight<T>(this IEnumerable<T> source, Random random, Func<T, float> weightSelector)
        {
            // Each key is a uniform draw scaled by the item's weight, so heavier items tend to get
            // larger keys and come later in the ascending order. A zero weight gives key 0, which
            // puts that item ahead of every item with a positive key.
            return source.OrderBy(item => random.NextDouble() * weightSelector(item));
        }

        //如果array为null或者长度为0，则返回null
        //否则随机返回一个
        public static T GetRandomElement<T>(this T[] array)
        {
            return array.GetRandomElement(sharedRandom);
        }

        public static T GetRandomElement<T>(this T[] array, Random random)
        {
            if (array == null || array.Length == 0)
            {
                return default(T);
            }

            // Next(0, Length) falls in [0, Length), so the index is always in range here.
            return array.Elem(random.Next(0, array.Length));
        }

        public static T GetRandomElement<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
            {
                return default(T);
            }

            // Copies the sequence into an array so it can be indexed; an empty sequence gives
            // default through the array overload.
            return enumerable.ToArray().GetRandomElement();
        }

        public static T GetRandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weightSelector)
        {
            return source.GetRandomElementByWeight(weightSelector, sharedRandom);
        }

        public static T GetRandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weightSelector, Random random)
        {
            T selected = default(T);
            // newSource is a lazy query that Sum and the loop each enumerate, so weightSelector
            // runs twice per item and has to give the same weight both times.
            var newSource = source.Select(x => new { value = x, weight = weightSelector(x) });
            var totalWeight = newSource.Sum(x => x.weight);
            // randomValue lies in [0, totalWeight).
            var randomValue = random.NextDouble(0, totalWeight);
            float base_weight = 0;
            foreach (var x in newSource)
            {
                // Each item owns the open range between the running totals before and after it.
                // For example, weights 1 and 3 give a total of 4, and a randomValue of 2.5 misses
                // the first range (0,1) and selects the second (1,4). A zero weight owns no range,
                // and an empty source leaves default.
                if (base_weight < randomValue && base_weight + x.weight > randomValue)
                {
                    selected = x.value;
                }
                base_weight += x.weight;
            }

            return selected;
        }

        private static double NextDouble(this Random random, double minimum, double maximum)
        {
            //random.NextDouble在返回 [0,1)
            return random.NextDouble() * (maximum - minimum) + minimum;
        }

        public static IList<T> Swap<T>(this IList<T> list, int indexA, int indexB)
        {
            // Returns the same list so calls can be chained; equal indices leave it unchanged.
            var tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
            return list;
        }

        public static int TryCount<T>(this IList<T> list)
        {
            if (list == null)
            {
                return 0;
            }

            return list.Count;
        }

        public static TSource LastElem<TSource>(this IList<TSource> list)
        {
            return list.LastElem(0);
        }

        //由后往前，index从0开始
        public static TSource LastElem<TSource>(this IList<TSource> list, int index)
        {
            // Counts back from the end: with Count 4, index 0 reads position 3 and index 1 reads
            // position 2. A null list or an index past the front gives default through Elem.
            return list.Elem(TryCount(list) - 1 - index);
        }

        public static char GetElement(this string str, int index)
        {
            if (str == null)
            {
                // '\0' is returned both for a null string and for an out-of-range index.
                return '\0';
            }

            if (index >= 0 && index < str.Length)
            {
                return str[index];
            }

            return '\0';
        }

        public static TSource Elem<TSource>(this IList<TSource> list, int index = 0)
        {
            // With the default index 0 this reads the first element, or default for a null or
            // empty list.
            return list.GetElement(index);
        }

        public static TSource GetElement<TSource>(this IList<TSource> list, int index)
        {
            if (list == null)
            {
                return default(TSource);
            }

            if (index >= 0 && index < list.Count)
            {
                return list[index];
            }

            return default(TSource);
        }

        public static T FindOrAdd<T>(this IList<T> list, Predicate<T> predicate) where T : class, new()
        {
            var t = list.Find(predicate);
            if (t == null)
            {
                // Relies on Find returning null when nothing matches; the new element is appended
                // at the end.
                t = new T();
                list.Add(t);
            }

            return t;
        }

        public static T FindOrAdd<T>(this IList<T> list, Predicate<T> predicate, Func<T> createElement)
        {
            var t = list.Find(predicate);
            // For a non-nullable value type T, t is never null, so createElement is never called
            // and Find's default is returned when nothing matches.
            if (t == null)
            {
                t = createElement();
                list.Add(t);
            }

            return t;
        }

        public static void MoveElements<T>(this IList<T> self, IList<T> dest, Func<T, bool> predicate)
        {
            // ToArray takes a snapshot of the matches before the loop, so removing from self does
            // not disturb the enumeration. Remove drops the first equal item, and dest receives
            // the matches in their original order.
            foreach (var obj in self.Where(predicate).ToArray())
            {
                self.Remove(obj);
                dest.Add(obj);
            }
        }

        public static TResult SelectFirstOrDefault<TSource, TResult>(this IEnumerable<TSource> enumerable, Func<TSource, TResult> selector)
        {
            if (enumerable == null)
            {
                return default(TResult);
            }

            foreach (var source in enumerable)
            {
                var selection = selector(source);
                // For a non-nullable value-type TResult every selection counts as non-null, so the
                // first item's selection is returned.
                if (selection != null)
                {
                    return selection;
                }
            }

            return default(TResult);
        }

        public static IEnumerable<T> Foreach<T>(this IEnumerable array)
        {
            if (array == null)
            {
                // Null yields an empty sequence. Each element is cast to T only as it is
                // enumerated, so a mismatched element throws when it is reached.
                yield break;
            }

            foreach (T t in array)
            {
                yield return t;
            }
        }

        public static IEnumerable<T> Foreach<T>(this IEnumerable<T> array, Action<T, int> doSomething)
        {
            if (array == null)
            {
                // Unlike the untyped overload, a null source returns null rather than an empty
                // sequence. The action runs at once rather than lazily, with i as the zero-based
                // position, and the same sequence is returned for chaining.
                return null;
            }

            var i = 0;
            foreach (var value in array)
            {
                doSomething(value, i);
                ++i;
            }

            return array;
        }

        public static IEnumerable<T> Foreach<T>(this IEnumerable<T> array, Action<T> doSomething)
        {
            if (array == null)
            {
                return null;
            }

            foreach (var value in array)
            {
                doSomething(value);
            }

            return array;
        }

        public static IEnumerable<object> ToEnumerable(this Array array)
        {
            if (array == null)
            {
                yield break;
            }

            // Enumerating an Array boxes value-type elements and walks a multi-dimensional array
            // in row-major order.
            foreach (var o in array)
            {
                yield return o;
            }
        }

        public static void RemoveAll<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            if (collection == null)
            {
                return;
            }

            // Count is read again on each pass. Stepping i back after a removal makes the loop
            // check the same position again, which holds the next element when the collection
            // keeps its order. ElementAt walks from the start for collections without an indexer.
            for (int i = 0; i < collection.Count; i++)
            {
                var elem = collection.ElementAt(i);
                if (predicate(elem))
                {
                    collection.Remove(elem);
                    --i;
                }
            }
        }

        public static void AddOrSet<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key, TValue value)
        {
            // Both branches store value under key, replacing any existing value.
            if (!dic.ContainsKey(key))
            {
                dic.Add(key, value);
            }
            else
            {
                dic[key] = value;
            }
        }

        /// <summary>
        /// The value stored under key, or default when the dictionary or the key is null or the key
        /// is missing.
        /// </summary>
        public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key)
        {
            if (dic == null || key == null)
            {
                return default(TValue);
            }

            dic.TryGetValue(key, out var value);
            return value;
        }

        /// <summary>
        /// The value stored under key; when missing, create() is stored under key and returned.
        /// </summary>
        public static TValue GetOrSet<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, Func<TValue> create)
        {
            if (!dic.TryGetValue(key, out var value))
            {
                value = create();
                dic[key] = value;
            }

            return value;
        }

        /// <summary>
        /// 用guid打乱顺序
        /// </summary>
        public static List<T> DisruptTheOrder<T>(this List<T> list)
        {
            // Sorts by a fresh Guid for each item and returns a new list, leaving the original
            // untouched.
            return list.OrderBy(x => Guid.NewGuid()).ToList();
        }

        public static int[] FindAllIndices<T>(this List<T> list, Func<T, bool> predicate)
        {
            // Pairs each item with its position before filtering. For example, [3, 8, 5, 8] with x
            // == 8 gives [1, 3].
            return list.Select((v, i) => new { value = v, index = i }).Where(x => predicate(x.value)).Select(x => x.index).ToArray();
        }

        /// <summary>
        /// Rotates the whole array one place left, so [a, b, c, d] becomes [b, c, d, a].
        /// </summary>
        public static void ShiftLeft<T>(this T[] array)
        {
            array.ShiftLeft(0, array.Length);
        }

        public static void ShiftLeft<T>(this T[] array, int startIndex, int length)
        {
            // Rotates only the length items from startIndex by moving the range's first element to
            // its last slot.
            array.Shift(startIndex, startIndex + length - 1);
        }

        /// <summary>
        /// Rotates one place right, so [a, b, c, d] becomes [d, a, b, c].
        /// </summary>
        public static void ShiftRight<T>(this T[] array)
        {
            array.ShiftRight(0, array.Length);
        }

        public static void ShiftRight<T>(this T[] array, int startIndex, int length)
        {
            // Moves the range's last element to its first slot.
            array.Shift(startIndex + length - 1, startIndex);
        }

        private static void Shift<T>(this T[] array, int oldIndex, int newIndex)
        {
            if (oldIndex == newIndex)
            {
                return;
            }

            // Saves the moving element before Array.Copy overwrites it. Array.Copy then moves the
            // block between the two indices one slot toward oldIndex, and it handles the
            // overlapping source and destination as if the source had been copied first.
            var temp = array[oldIndex];
            if (newIndex < oldIndex)
            {
                System.Array.Copy(array, newIndex, array, newIndex + 1, oldIndex - newIndex);
            }
            else
            {
                System.Array.Copy(array, oldIndex + 1, array, oldIndex, newIndex - oldIndex);
            }

            array[newIndex] = temp;
        }
    }
}
