using System.Drawing;
using System.Windows.Forms;

namespace EPFDResultsView
{
    /// <summary>
    /// Keeps a control's distance to the right and bottom edges of the form: when the form's client
    /// area changes, the control grows in width and/or height, or moves right and/or down, by the
    /// change since this object was made.
    /// </summary>
    public class ResizingControls
    {
        readonly Control control;
        readonly Rectangle bounds;
        readonly Size formSize;
        readonly bool growWidth, growHeight, moveX, moveY;

        public ResizingControls(Control control, Form form, bool growWidth, bool growHeight, bool moveX, bool moveY)
        {
            this.control = control;
            bounds = control.Bounds;
            formSize = form.ClientSize;
            this.growWidth = growWidth;
            this.growHeight = growHeight;
            this.moveX = moveX;
            this.moveY = moveY;
        }

        public void Resize(Form form)
        {
            // A minimised form has an empty client area, which would give negative sizes.
            if (form.WindowState == FormWindowState.Minimized)
                return;
            int dw = form.ClientSize.Width - formSize.Width;
            int dh = form.ClientSize.Height - formSize.Height;
            control.SetBounds(bounds.X + (moveX ? dw : 0), bounds.Y + (moveY ? dh : 0),
                bounds.Width + (growWidth ? dw : 0), bounds.Height + (growHeight ? dh : 0));
        }
    }
}
