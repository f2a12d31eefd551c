/*
 * A tree node with a Guid, name, category and child list. Search builds filtered copies of the
 * tree and GetFLatten lists its leaves, both recursing through Childrens and treating a childless
 * node as a leaf.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerWPF.Model
{
    public class ElementBasedItem
    {
        
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public List<ElementBasedItem> Childrens { get; set; }

        public ElementBasedItem(Guid guid, string name) {
            Guid = guid;
            Name = name;
            Category = string.Empty;
            Childrens = new List<ElementBasedItem>();
        }

        public ElementBasedItem(Guid guid, string name, string category)
        {
            Guid = guid;
            Name = name;
            Category = category;
            Childrens = new List<ElementBasedItem>();
        }


        /// <summary>
        /// Returns a pruned copy of the subtree, or null when no leaf matches. The predicate is
        /// tested only on leaves, and a branch survives as a clone holding just its children's
        /// non-null results.
        /// </summary>
        public ElementBasedItem Search(Func<ElementBasedItem, bool> predicate)
        {
            if (Childrens == null || Childrens.Count == 0)
            {
                if (predicate(this))
                {
                    return this;
                }
                else
                {
                    return null;
                }
            }
            var temp = Childrens.Select(i => i.Search(predicate)).Where(i => i!= null).ToList();
            if (temp.Any())
            {
                // MemberwiseClone is shallow, so swapping Childrens on the clone leaves the
                // original tree unchanged.
                var returnedValue = (ElementBasedItem)this.MemberwiseClone();
                returnedValue.Childrens = temp;
                return returnedValue;
            }

            return null;
        }

        public List<ElementBasedItem> GetFlatten()
        {
            return GetFLatten(this);
        }

        /// <summary>
        /// Collects leaves depth-first in child order, so a root with leaf A and branch B over C
        /// yields [A, C].
        /// </summary>
        public List<ElementBasedItem> GetFLatten(ElementBasedItem elementItem)
        {
            List<ElementBasedItem> returnedResult = new List<ElementBasedItem>();
            if (elementItem.Childrens.Count == 0)
            {
                returnedResult.Add(elementItem);
            }
            foreach (ElementBasedItem item in elementItem.Childrens)
            {
                returnedResult.AddRange(GetFLatten(item));
            }
            return returnedResult;
        }
    }
}
