using System;
using System.Drawing;
using System.Windows.Forms;
using Belnenix.RecycleBin;
using QuaviLor.Dashboard.Components.Attributes;
namespace RecycleBinExample
{
    /// <summary>
    /// Does the dashboard host's part: creates the Recycle Bin component from its attributes and
    /// shows it in a window.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Creates the component as the host does: its initial height, then InitializeControl,
        /// CreateComponentMenu and ComponentMaximized.
        /// </summary>
        public static RecycleBinControl CreateComponent()
        {
            InitialHeightAttribute height = (InitialHeightAttribute)Attribute.GetCustomAttribute(typeof(RecycleBinControl), typeof(InitialHeightAttribute));
            RecycleBinControl control = new RecycleBinControl();
            control.Dock = DockStyle.Top;
            control.Height = height.Height;
            control.InitializeControl();
            control.CreateComponentMenu();
            control.ComponentMaximized();
            return control;
        }

        [STAThread]
        static void Main()
        {
            Type type = typeof(RecycleBinControl);
            ComponentTitleAttribute title = (ComponentTitleAttribute)Attribute.GetCustomAttribute(type, typeof(ComponentTitleAttribute));
            ComponentIconAttribute icon = (ComponentIconAttribute)Attribute.GetCustomAttribute(type, typeof(ComponentIconAttribute));
            Form form = new Form();
            form.Text = title.Title;
            form.Icon = Icon.FromHandle(new Bitmap(type, icon.ResourceName).GetHicon());
            form.Controls.Add(CreateComponent());
            Application.Run(form);
        }
    }
}
