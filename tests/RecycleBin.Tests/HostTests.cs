/*
 * Checks what the component shows as the example creates it, without touching a bin: the order of
 * its context menu items, and how its title and height change as the host's Minimize and Maximize
 * items are clicked.
 */
using System.Linq;
using System.Windows.Forms;
using Belnenix.RecycleBin;
using RecycleBinExample;
using Xunit;
namespace RecycleBin.Tests
{
    /// <summary>
    /// The component as the example creates it, as the dashboard host does.
    /// </summary>
    public class HostTests
    {
        [Fact]
        public void MenuReadsOpenEmptySeparatorThenTheBaseItems()
        {
            RecycleBinControl control = Program.CreateComponent();
            string[] items = control.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text).ToArray();
            // The component's own items come before a separator and the base items, Minimize and
            // Maximize.
            Assert.Equal(new[] { "Open Recycle Bin", "Empty Recycle Bin", "-", "Minimize", "Maximize" }, items);
        }

        [Fact]
        public void TitleIsEmptyMinimisedAndRecycleBinMaximised()
        {
            RecycleBinControl control = Program.CreateComponent();
            Assert.Equal("Recycle Bin", control.ComponentTitle);
            Assert.Equal(70, control.Height);
            // Index 3 is Minimize, given the order checked in the test above.
            control.ContextMenu.MenuItems[3].PerformClick();
            Assert.Equal("Empty", control.ComponentTitle);
            // Minimised, the panel keeps only its title bar, which is 20 pixels high.
            Assert.True(control.Height < 25);
            control.ContextMenu.MenuItems[4].PerformClick();
            Assert.Equal("Recycle Bin", control.ComponentTitle);
            Assert.Equal(70, control.Height);
        }
    }
}
