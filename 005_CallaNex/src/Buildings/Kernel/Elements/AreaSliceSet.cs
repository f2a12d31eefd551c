/*
 * Keeps a list of non-negative area values, checked each time the list is set, and uses + to join
 * two sets end to end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Buildings.Kernel.Elements
{
    public class AreaSliceSet
    {
        private List<double> _areas;
        public List<double> Areas
        {
            get
            {
                return _areas;
            }

            // Throws on an empty list or on the first negative entry it finds, and a null list
            // fails at value.Count. The list is stored as given, not copied.
            set
            {
                if (value.Count == 0)
                {
                    throw new ArgumentException("List of areas cannot be empty");
                }
                foreach (var item in from i in value
                                     where i < 0.0
                                     select i)
                {
                    throw new ArgumentException("Area cannot be negative, right now it is: " + item);
                }
                _areas = value;
            }
        }

        public AreaSliceSet(List<double> areas)
        {
            this.Areas = areas;
        }

        /// <summary>
        /// Copies a's areas, appends b's and checks the result, so neither operand changes: [10,
        /// 20] + [5] gives [10, 20, 5].
        /// </summary>
        public static AreaSliceSet operator +(AreaSliceSet a, AreaSliceSet b)
        {
            var tempListOfStoreys = a.Areas.ToList();
            tempListOfStoreys.AddRange(b.Areas);
            return new AreaSliceSet(tempListOfStoreys);
        }
    }
}
