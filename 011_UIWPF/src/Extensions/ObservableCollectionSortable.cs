/*
 * Observable collection that can reorder itself in place by a key selector. Sort builds a sorted
 * copy with LINQ, descending unless told otherwise. It then moves each item to its target index
 * with Move, so listeners receive Move notifications rather than a reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace UI_WPF.Extensions
{
    public class ObservableCollectionSortable<T> : ObservableCollection<T>
    {
        public ObservableCollectionSortable() : base()
        {
        }

        public ObservableCollectionSortable(List<T> list) : base(list)
        {
        }

        public ObservableCollectionSortable(IEnumerable<T> collection) : base(collection)
        {
        }

        public void Sort(Func<T, Object> sortingLogic, bool decending = true)
        {
            if (sortingLogic == null)
            {
                throw new ArgumentNullException("sortingLogic", "Sorting logic cannot be null.");
            }

            List<T> sortedList = new List<T>();

            if (decending)
            {
                sortedList = Items.OrderByDescending(sortingLogic).ToList();
            }
            else
            {
                sortedList = Items.OrderBy(sortingLogic).ToList();
            }
            // Positions before i are already final. Sorting [3,1,2] descending gives [3,2,1]; at
            // i=1 the loop finds 2 at index 2 and moves it to index 1.
            for (int i = 0; i < sortedList.Count; i++)
            {
                int oldIndex = IndexOf(sortedList[i]);
                if (oldIndex != i)
                {
                    Move(oldIndex, i);
                }
            }
        }
    }
}
