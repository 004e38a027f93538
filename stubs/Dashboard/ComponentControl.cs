// Stand-in for the dashboard host: the base class of the host's components, with only the members
// that the Recycle Bin component uses.
using System.Drawing;
using System.Windows.Forms;
namespace QuaviLor.Dashboard.Components
{
    /// <summary>
    /// A dashboard panel: a title bar across its top, the component's own drawing below it, and a
    /// context menu that minimises the panel to its title bar or gives it back its height.
    /// </summary>
    public class ComponentControl : UserControl
    {
        /// <summary>
        /// Height of the title bar; the component draws from y = 25 down.
        /// </summary>
        const int TitleBarHeight = 20;

        string componentTitle = "";
        int maximizedHeight;

        /// <summary>
        /// The context menu of the component, created by CreateComponentMenu.
        /// </summary>
        protected ContextMenu thisComponentMenu;

        /// <summary>
        /// The text drawn in the title bar. Setting it repaints the title bar.
        /// </summary>
        public string ComponentTitle
        {
            get { return this.componentTitle; }
            set
            {
                this.componentTitle = value;
                this.Invalidate(new Rectangle(0, 0, this.Width, TitleBarHeight));
            }
        }

        /// <summary>
        /// The colour of the component's text.
        /// </summary>
        public Color ComponentTextColor { get; set; } = SystemColors.ControlText;

        /// <summary>
        /// Called by the host once the component has its initial height.
        /// </summary>
        public virtual void InitializeControl()
        {
            this.maximizedHeight = this.Height;
        }

        /// <summary>
        /// Creates the context menu with the host's items, Minimize and Maximize.
        /// </summary>
        public virtual void CreateComponentMenu()
        {
            this.thisComponentMenu = new ContextMenu();
            this.thisComponentMenu.MenuItems.Add(new MenuItem("Minimize", new System.EventHandler(this.Minimize_Click)));
            this.thisComponentMenu.MenuItems.Add(new MenuItem("Maximize", new System.EventHandler(this.Maximize_Click)));
            this.ContextMenu = this.thisComponentMenu;
        }

        private void Minimize_Click(object sender, System.EventArgs e)
        {
            this.ComponentMinimized();
        }

        private void Maximize_Click(object sender, System.EventArgs e)
        {
            this.ComponentMaximized();
        }

        /// <summary>
        /// Shrinks the component to its title bar.
        /// </summary>
        public virtual void ComponentMinimized()
        {
            this.Height = TitleBarHeight;
        }

        /// <summary>
        /// Gives the component back its height.
        /// </summary>
        public virtual void ComponentMaximized()
        {
            this.Height = this.maximizedHeight;
        }

        /// <summary>
        /// Draws the title bar.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, 0, 0, this.Width, TitleBarHeight);
            e.Graphics.DrawString(this.componentTitle, this.Font, SystemBrushes.ActiveCaptionText, 4, 4);
        }
    }
}
