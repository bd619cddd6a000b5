// Stand-in for the Alsaren.IUS.Common event args of a changed collection (items added and removed).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alsaren.IUS.Common.Args
{
    public class CollectionChangedArgs<T> : EventArgs
    {
        public CollectionChangedArgs(IEnumerable<T> addedItems, IEnumerable<T> removedItems)
        {
            AddedItems = addedItems?.ToList() ?? new List<T>();
            RemovedItems = removedItems?.ToList() ?? new List<T>();
        }

        public IEnumerable<T> AddedItems { get; }

        public IEnumerable<T> RemovedItems { get; }
    }
}
