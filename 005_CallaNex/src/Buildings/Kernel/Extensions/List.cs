/*
 * Adds an extension that walks a sequence and yields each element paired with its neighbours in
 * the nested ElementWithContext holder. Previous is default(T) for the first element and Next is
 * default(T) for the last, so a missing neighbour looks the same as a stored default value.
 */
using System.Collections.Generic;
using System.Linq;


namespace CallaNex.Buildings.Kernel.Extensions
{
    public static class List
    {
        public static IEnumerable<ElementWithContext<T>> WithContext<T>(this IEnumerable<T> source)
        {
            T previous = default(T);
            T current = default(T);
            T next = default(T);

            // Count() and ToList() run again on every pass, so the source is enumerated many times
            // and must yield the same items each time.
            for (int i = 0; i < source.Count(); i++)
            {
                current = source.ToList()[i];
                if (i > 0)
                {
                    previous = source.ToList()[i - 1];
                }
                if (i < source.Count() - 1)
                {
                    next = source.ToList()[i + 1];
                }
                else { next = default(T); }
                yield return new ElementWithContext<T>(current, previous, next);
            }
        }

        public class ElementWithContext<T>
        {
            public T Previous { get; private set; }
            public T Next { get; private set; }
            public T Current { get; private set; }

            public ElementWithContext(T current, T previous, T next)
            {
                this.Current = current;
                this.Previous = previous;
                this.Next = next;
            }
        }
    }
}
