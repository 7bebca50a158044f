/*
 * A List<T> whose add and remove methods are replaced with new versions that raise ElementAdded or
 * ElementRemoved once per element, passing the element in NodeListEventArgs. Because these methods
 * hide the base methods rather than override them, calls made through a List<T>, IList<T> or
 * ICollection reference reach the base methods and raise no events.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Structure
{
    internal class NodeList<T> : List<T>
    {
        public class NodeListEventArgs : EventArgs
        {
            public object Element { get; set; }
        }

        public delegate void ElementAddedEventHandler(object sender, NodeListEventArgs e);

        public delegate void ElementRemovedEventHandler(object sender, NodeListEventArgs e);

        public event ElementAddedEventHandler ElementAdded;
        public event ElementRemovedEventHandler ElementRemoved;

        #region list<t> member functions
        public new void Add(T item)
        {
            base.Add(item);

            if (ElementAdded != null)
            {
                NodeListEventArgs e = new NodeListEventArgs();
                e.Element = item;
                ElementAdded(this, e);
            }
        }

        public new void AddRange(IEnumerable<T> collection)
        {
            // Every event fires before any element is added, so handlers cannot yet find the
            // element in the list; the collection is enumerated twice, once here and once by
            // base.AddRange.
            foreach (T element in collection)
            {
                if (ElementAdded != null)
                {
                    NodeListEventArgs e = new NodeListEventArgs();
                    e.Element = element;
                    ElementAdded(this, e);
                }
            }

            base.AddRange(collection);
        }

        public new void RemoveAt(int index)
        {
            // The element is read before removal because afterwards the index points at the next
            // item; an index out of range throws here, before anything changes.
            object element = base[index];

            base.RemoveAt(index);

            if (ElementRemoved != null)
            {
                NodeListEventArgs e = new NodeListEventArgs();
                e.Element = element;
                ElementRemoved(this, e);
            }
        }

        public new void Remove(T item)
        {
            base.Remove(item);

            if (ElementRemoved != null)
            {
                NodeListEventArgs e = new NodeListEventArgs();
                e.Element = item;
                ElementRemoved(this, e);
            }
        }

        public new void RemoveRange(int index, int count)
        {
            // Handlers see each element from index to index+count-1 while it is still in the list,
            // and the elements are removed only after every handler has run.
            for (int i = index; i < index + count; i++)
            {
                if (ElementRemoved != null)
                {
                    object element = base[i];
                    NodeListEventArgs e = new NodeListEventArgs();
                    e.Element = element;
                    ElementRemoved(this, e);
                }
            }

            base.RemoveRange(index, count);            
        }

        public new void RemoveAll(Predicate<T> match)
        {
            throw new NotImplementedException("This function is not implemented in NodeList");
        }

        public new void Clear()
        {
            // Same order as RemoveRange: one event per element while the list is still full, and
            // only then is the list emptied.
            for (int i = 0; i < this.Count; i++)
            {
                if (ElementRemoved != null)
                {
                    object element = base[i];
                    NodeListEventArgs e = new NodeListEventArgs();
                    e.Element = element;
                    ElementRemoved(this, e);
                }
            }
            base.Clear();
        }
        #endregion
    }
}
