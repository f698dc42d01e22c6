/*
 * Extension helpers used across the app: safe dictionary merging, typed reads from JSON tokens
 * that fall back to defaults, in-place sorting of lists, task continuations that log faults, and a
 * binary search over observable collections. The JSON readers all check the token with
 * IsNullOrEmpty before converting. The sorts reorder the caller's list itself rather than
 * returning a copy, so bound views see moves.
 */
using Serilog;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Util = Talratix.Util;

namespace Talratix {

    static class Extensions {

        public static void AddRange<TKey, TValue>(
            this IDictionary<TKey, TValue> dict,
            IDictionary<TKey, TValue> items)
        {
            // All keys are checked before any are added, so a clash throws and leaves dict
            // unchanged rather than half-merged.
            if (items == null) {
                throw new ArgumentNullException(nameof(items));
            }

            if (items.Count > 0) {
                if (items.Keys.Any(k => dict.ContainsKey(k))) {
                    throw new ArgumentException("An item with the same key has already been added.");
                } else {
                    foreach (var item in items) {
                        // Adds the whole KeyValuePair through the ICollection interface.
                        dict.Add(item);
                    }
                }
            }
        }

        public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            if (dict.ContainsKey(key))
                dict[key] = value;
            else
                dict.Add(key, value);
        }

        /// <summary>
        /// Unlike StringOrEmpty, the fallback is caller-chosen and is null when omitted.
        /// </summary>
        public static string StringOrDefault(this JToken obj, string key, string defaultValue = null)
        {
            if (obj[key].IsNullOrEmpty()) {
                return defaultValue;
            } else {
                return obj[key].ToString();
            }
        }

        public static string StringOrEmpty(this JToken obj, string key)
        {
            if (obj[key].IsNullOrEmpty()) {
                return "";
            } else {
                return obj[key].ToString();
            }
        }

        public static long LongOrDefault(this JToken obj, string key, long defaultValue)
        {
            if (obj[key].IsNullOrEmpty()) {
                return defaultValue;
            } else {
                // The explicit JToken conversion throws if the value cannot become a long, such as
                // a non-numeric string.
                return (long)obj[key];
            }
        }

        public static long LongOrZero(this JToken obj, string key)
        {
            if (obj[key].IsNullOrEmpty()) {
                return 0;
            } else {
                return (long)obj[key];
            }
        }

        public static int IntOrDefault(this JToken obj, string key, int defaultValue)
        {
            if (obj[key].IsNullOrEmpty()) {
                return defaultValue;
            } else {
                return (int)obj[key];
            }
        }

        public static int IntOrZero(this JToken obj, string key)
        {
            if (obj[key].IsNullOrEmpty()) {
                return 0;
            } else {
                return (int)obj[key];
            }
        }

        public static double DoubleOrDefault(this JToken obj, string key, double defaultValue)
        {
            if (obj[key].IsNullOrEmpty()) {
                return defaultValue;
            } else {
                return (double)obj[key];
            }
        }

        public static bool BoolOrDefault(this JToken obj, string key, bool defaultValue = false)
        {
            if (obj[key].IsNullOrEmpty()) {
                return defaultValue;
            } else {
                return (bool)obj[key];
            }
        }

        public static void InsertIfNotEmpty(this JObject json, string key, string value)
        {
            // Null, empty and whitespace-only values are skipped, so an existing key keeps its old
            // value.
            if (!String.IsNullOrWhiteSpace(value)) {
                json[key] = new JValue(value);
            }
        }

        public static V GetValueOrDefault<T, V>(this Dictionary<T, V> obj, T key, V defaultValue)
        {
            if (obj.ContainsKey(key)) {
                return obj[key];
            } else {
                return defaultValue;
            }
        }

        public static void AddOptionalString(this JObject obj, string key, string value)
        {
            if (value != null && value.Trim() != "") {
                obj[key] = new JValue(value);
            }
        }

        /// <summary>
        /// OrderBy is stable, so elements with equal keys keep their relative order. Each pass
        /// moves the element due at slot i into place; e.g. [c,a,b] becomes [a,c,b] at i=0, then
        /// [a,b,c] at i=1, and nothing moves at i=2.
        /// </summary>
        public static void Sort<TSource, TKey>(this IList<TSource> source, Func<TSource, TKey> keySelector, Comparer<TKey> comparer)
        {
            var sorted = source.OrderBy(keySelector, comparer).ToList();
            for (var i = 0; i < sorted.Count; i++) {
                var obj = sorted[i];
                // Remove and IndexOf locate elements by equality, taking the first match.
                if (source.IndexOf(obj) != i) {
                    source.Remove(obj);
                    source.Insert(i, obj);
                }
            }
        }

        public static void Sort<T>(this IList<T> list, Func<T, T, int> sortFunc)
        {
            var sorted = list.ToList();
            // List.Sort is not stable, so items the function calls equal may swap order.
            sorted.Sort((x, y) => sortFunc(x, y));
            for (var i = 0; i < sorted.Count; i++) {
                var obj = sorted[i];
                if (list.IndexOf(obj) != i) {
                    list.Remove(obj);
                    list.Insert(i, obj);
                }
            }
        }

        public static void FireAndForget(this Task task)
        {
            // Only faulted tasks reach the continuation; successful or cancelled tasks are
            // ignored.
            task.ContinueWith(t => {
                Log.Error("" + t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public static void FireAndRun(this Task task, Action callback)
        {
            // A cancelled task matches neither branch, so the callback does not run.
            task.ContinueWith(t => {
                if (t.IsFaulted) {
                    Log.Error("" + t.Exception);
                } else if (t.Status == TaskStatus.RanToCompletion) {
                    // The callback is not invoked on the continuation's thread but handed to the
                    // platform app's Dispatch.
                    AppContext.PlatformApp.Dispatch(() => {
                        callback?.Invoke();
                    });
                }
            });
        }

        /// <summary>
        /// Ordinal prefix test: true when the first data.Count entries match; an empty data always
        /// matches.
        /// </summary>
        public static bool StartsWith(this IList<string> ary, IList<string> data)
        {
            if (ary.Count < data.Count) {
                return false;
            }
            for (var i = 0; i < data.Count; i++) {
                if (ary[i] != data[i]) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the index of a match, or the bitwise complement of the insertion point,
        /// following the List.BinarySearch convention; the list must already be ordered by the same
        /// comparer.
        /// </summary>
        public static int BinarySearch<T>(this ObservableCollection<T> list, T item, IComparer<T> comparer)
        {
            if (list.Count == 0) {
                // -1 equals ~0, meaning insert at index 0.
                return -1;
            }

            // Binary search
            int min = 0;
            int max = list.Count - 1;
            while (min < max) {
                int mid = min + ((max - min) / 2);
                int comparison = comparer.Compare(item, list[mid]);
                if (comparison == 0)
                    return mid;
                else if (comparison < 0)
                    max = mid;
                else
                    min = mid + 1;
            }

            // At this point min == max, and if item is in list, then
            // list[min] == item
            int c = comparer.Compare(item, list[min]);
            if (c == 0) {
                return min;
            } else if (c < 0) {
                // e.g. list [10,20,30] and item 25: the loop ends with min=2, 25<30, so ~2 (-3)
                // says insert at 2.
                return ~min;
            } else {
                // The item exceeds every element, e.g. 40 gives ~3, insertion at the end.
                return ~(min + 1);
            }
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerable)
        {
            return new ObservableCollection<T>(enumerable);
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this List<T> list)
        {
            // The constructor copies the elements, so later changes to list do not reach the
            // collection.
            return new ObservableCollection<T>(list);
        }
    }
}
