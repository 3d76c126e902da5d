/*
 * Extends List<T> with Move, which takes one element out and reinserts it at another index.
 */
using System;
using System.Collections.Generic;

namespace CSharpExtension {
    [Serializable]

    public class ListExd<T> : List<T> {
        public ListExd() : base() { }

        public ListExd(IEnumerable<T> collection) : base(collection) { }

        public ListExd(int capacity) : base(capacity) { }

        /// <summary>
        /// toIndex counts positions in the list after the removal, so its top value is Count - 1.
        /// </summary>
        public void Move(int fromIndex, int toIndex) {
            var item = this[fromIndex];

            RemoveAt(fromIndex);

            Insert(toIndex, item);
        }
    }
}
