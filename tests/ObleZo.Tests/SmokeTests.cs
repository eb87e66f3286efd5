using CloumnSort;
using System.Windows.Forms;
using Xunit;

namespace ObleZo.Tests
{
    public class ColumnSortTests
    {
        [Fact]
        public void SorterComparesTheChosenColumnAndFlipsWithOrder()
        {
            var sorter = new ListViewColumnSorter { SortColumn = 1, Order = SortOrder.Ascending };
            var a = new ListViewItem(new[] { "z", "apple" });
            var b = new ListViewItem(new[] { "a", "banana" });
            Assert.True(sorter.Compare(a, b) < 0);
            sorter.Order = SortOrder.Descending;
            Assert.True(sorter.Compare(a, b) > 0);
        }
    }
}
