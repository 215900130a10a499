// Stand-in for Syncfusion DataSource (not served): the group descriptors a list groups its items by, and the MoveTo list extension.
using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();
    }

    public class GroupDescriptor
    {
        // Gives the group key of an item.
        public Func<object, object> KeySelector { get; set; }
    }
}

namespace Syncfusion.DataSource.Extensions
{
    public static class FunctionalExtensions
    {
        // Moves the item at oldIndex so that it ends up at newIndex.
        public static void MoveTo(this IList list, int oldIndex, int newIndex)
        {
            if (oldIndex == newIndex)
            {
                return;
            }
            var item = list[oldIndex];
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, item);
        }
    }
}
