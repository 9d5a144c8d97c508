using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Belveza.Imaging.Barcode
{
    public class StackFileCollection : BindingList<StackFile>
    {
        public IOrderedEnumerable<StackFile> GetSortedList()
        {
            // unfortunately, BindingList<T>.Sort(Comparison<T> comparison) 
            // does not work like we want -> so here is a workaround to get a sorted copy of the internal IList<T>

            var sortedCopy = this.OrderBy(x => x.PageIndex);

            return sortedCopy;
        }
    }
}
