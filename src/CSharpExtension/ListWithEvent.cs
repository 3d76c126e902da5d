/*
 * Wraps ListExd so adding or removing through this type first calls the change delegate, then the
 * add or remove delegate, and only after both return changes the list, so listeners see the old
 * contents.
 */
using System;
using System.Collections.Generic;

namespace CSharpExtension {
    [Serializable]
    public class ListWithEvent<T> : ListExd<T> {

        public delegate void OnListChange();
        /// <summary>
        /// Receives the items about to be added; Add passes its single item as a one-element array.
        /// </summary>
        public delegate void OnItemAdded(IEnumerable<T> items);
        public delegate void OnItemRemoved();
        public OnListChange onListChange;
        public OnItemAdded onItemAdded;
        public OnItemRemoved onItemRemoved;

        public ListWithEvent() : base() { }

        public ListWithEvent(IEnumerable<T> collection) : base(collection) { TriggerAddEvent(collection); }

        public ListWithEvent(int capacity) : base(capacity) { }

        private void TriggerRemoveEvent() {
            if (onListChange != null)
                onListChange();
            if (onItemRemoved != null)
                onItemRemoved();
        }

        private void TriggerAddEvent(IEnumerable<T> collection) {
            if (onListChange != null)
                onListChange();
            if (onItemAdded != null)
                onItemAdded(collection);
        }

        /// <summary>
        /// Methods hidden with new bind by static type, so calls made through a List&lt;T&gt; or
        /// ListExd&lt;T&gt; reference, including ListExd.Move, raise no events.
        /// </summary>
        public new void Add(T item) {
            TriggerAddEvent(new T[] { item });
            base.Add(item);
        }

        public void AddRange(IEnumerable<T> collection) {
            TriggerAddEvent(collection);
            base.AddRange(collection);
        }

        /// <summary>
        /// Remove events fire even when the item is absent or nothing matches.
        /// </summary>
        public new void Remove(T item) {
            TriggerRemoveEvent();
            base.Remove(item);
        }

        public new void RemoveAll(Predicate<T> match) {
            TriggerRemoveEvent();
            base.RemoveAll(match);
        }

        public new void RemoveRange(int index, int count) {
            TriggerRemoveEvent();
            base.RemoveRange(index, count);
        }

        public new void RemoveAt(int index) {
            TriggerRemoveEvent();
            base.RemoveAt(index);
        }
    }
}
