/*
 * A list that keeps, beside its full contents, an ObservableCollection called Filtered holding
 * only the items that pass Filter, in the same relative order. Every mutating IList member changes
 * the backing list first and then patches Filtered. Setting a different Filter rebuilds Filtered
 * through ApplyFilter. Reads, counts and enumeration go to the full list, not to the filtered
 * view.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Talratix {
	class FilteredList<T> : IList<T> {
		public delegate bool FilterFn(T item);

		private FilterFn filter;
		public FilterFn Filter {
			get {
				return filter;
			}
			set {
				if(filter != value) {
					filter = value;
					ApplyFilter();
				}
			}
		}

		public ObservableCollection<T> Filtered { get; private set; } = new ObservableCollection<T>();

		private List<T> list = new List<T>();

		public int Count {
			get {
				return list.Count;
			}
		}

		public bool IsReadOnly {
			get {
				return false;
			}
		}

		public T this[int index] {
			get {
				return list[index];
			}
			set {
				var oldItem = list[index];
				list[index] = value;
				FilteredReplace(index, value, oldItem);
			}
		}

		public int IndexOf(T item) {
			return list.IndexOf(item);
		}

		public void Insert(int index, T item) {
			list.Insert(index, item);
			FilteredInsert(index, item);
		}

		public void RemoveAt(int index) {
			var item = list[index];
			list.RemoveAt(index);
			Filtered.Remove(item);
		}

		public void Add(T item) {
			list.Add(item);
			if (ShouldInclude(item)) {
				Filtered.Add(item);
			}
		}

		public void Clear() {
			list.Clear();
			Filtered.Clear();
		}

		public bool Contains(T item) {
			return list.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex) {
			list.CopyTo(array, arrayIndex);
		}

		public bool Remove(T item) {
			bool retval = list.Remove(item);
			Filtered.Remove(item);
			return retval;
		}

		public IEnumerator<T> GetEnumerator() {
			return list.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return list.GetEnumerator();
		}

		/// <summary>
		/// A null filter lets every item through.
		/// </summary>
		bool ShouldInclude(T item) {
			return Filter == null || Filter(item);
		}

		/// <summary>
		/// First drops entries that no longer pass. It then walks the full list in order and
		/// inserts each passing item that is not already at the current filtered position,
		/// comparing by reference, so Filtered keeps list order without being cleared.
		/// </summary>
		public void ApplyFilter() {
			if (list.Count == 0) {
				return;
			}
			//remove filtered out items
			for (int i = Filtered.Count - 1; 0 <= i; --i) {
				if (!ShouldInclude(Filtered[i])) {
					Filtered.RemoveAt(i);
				}
			}
			//insert
			if (Filtered.Count == 0) {
				foreach (var item in list) {
					if (ShouldInclude(item)) {
						Filtered.Add(item);
					}
				}
			} else {
				int listIdx = 0;
				int fltrIdx = 0;
				foreach (var item in list) {
					if (ShouldInclude(item)) {
						if(fltrIdx == Filtered.Count) {
							Filtered.Add(item);
						} else if((object)Filtered[fltrIdx] != (object)list[listIdx]){
							Filtered.Insert(fltrIdx, list[listIdx]);
						}
						++fltrIdx;
					}
					++listIdx;
				}
			}
		}

		/// <summary>
		/// A passing new item takes the old item's place in Filtered, or is inserted at its list
		/// position if the old item was filtered out; a failing one just removes the old item.
		/// </summary>
		void FilteredReplace(int index, T item, T oldItem) {
			if (ShouldInclude(item)) {
				var filteredIdx = Filtered.IndexOf(oldItem);
				if (filteredIdx != -1) {
					Filtered[filteredIdx] = item;
				} else {
					FilteredInsert(index, item);
				}
			} else {
				Filtered.Remove(oldItem);
			}
		}

		/// <summary>
		/// Called after the item is already in the list. It counts the list items before index that
		/// appear in Filtered to find the insert position. Example: list a,b,x,c with x at 2 and
		/// Filtered a,c: a matches and b does not, so x goes in at 1, giving a,x,c.
		/// </summary>
		void FilteredInsert(int index, T toInsert) {
			if (!ShouldInclude(toInsert)) {
				return;
			}
			if(Filtered.Count == 0) {
				Filtered.Add(toInsert);
				return;
			}

			int listIdx = 0;
			int fltrIdx = 0;
			foreach (var item in list) {
				if(fltrIdx == Filtered.Count) {
					Filtered.Add(toInsert);
					return;
				}
				if (listIdx == index) {
					Filtered.Insert(fltrIdx, toInsert);
					return;
				}
				if((object)Filtered[fltrIdx] == (object)list[listIdx]) {
					++fltrIdx;
				}
				++listIdx;
			}
		}
	}
}
