/*
 * Draws a list of OutlookBarButton entries as equal-height rows from the top of the control. A
 * left mouse release over a row selects it and raises a Click. Painting and hit testing share
 * ButtonHeight and the index in nSelected, so a change to one must match the other.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace OutlookStyleControls
{
    /// <summary>
    /// A button of the OutlookBar: its text and image.
    /// </summary>
    public class OutlookBarButton
    {
        public string Text;
        public Image Image;

        public OutlookBarButton(string text, Image image)
        {
            Text = text;
            Image = image;
        }
    }

    /// <summary>
    /// An Outlook-style bar of full-width buttons stacked from the top. A click on a button selects
    /// it and raises Click with the button in ButtonClickEventArgs.SelectedButton.
    /// </summary>
    public class OutlookBar : Control
    {
        public class ButtonClickEventArgs : MouseEventArgs
        {
            public readonly OutlookBarButton SelectedButton;

            public ButtonClickEventArgs(OutlookBarButton button, MouseEventArgs e) : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
            {
                SelectedButton = button;
            }
        }

        public delegate void ButtonClickEventHandler(object sender, ButtonClickEventArgs e);

        /// <summary>
        /// new hides Control.Click, so a handler added through a Control-typed reference gets the
        /// base event, not this one.
        /// </summary>
        public new event ButtonClickEventHandler Click;

        public List<OutlookBarButton> Buttons = new List<OutlookBarButton>();

        /// <summary>
        /// OnMouseUp divides by it, so it must not be zero.
        /// </summary>
        public int ButtonHeight = 32;

        private int nSelected = 0;

        public OutlookBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = Color.AliceBlue;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int i = 0; i < Buttons.Count; i++)
            {
                // Row i starts at i * ButtonHeight, and the -1 keeps the border inside the row, so
                // with a height of 32, row 2 covers y 64 to 94.
                Rectangle rc = new Rectangle(0, i * ButtonHeight, Width - 1, ButtonHeight - 1);
                using (LinearGradientBrush br = new LinearGradientBrush(rc, Color.White, (i == nSelected) ? Color.Orange : Color.LightSteelBlue, LinearGradientMode.Vertical))
                {
                    e.Graphics.FillRectangle(br, rc);
                }
                e.Graphics.DrawRectangle(Pens.SteelBlue, rc);
                int nTextLeft = 8;
                if (Buttons[i].Image != null)
                {
                    // A 16-pixel image is centred (32 - 16) / 2 = 8 pixels below the row top, and
                    // the text then moves right to x 28.
                    e.Graphics.DrawImage(Buttons[i].Image, 6, rc.Top + (ButtonHeight - 16) / 2, 16, 16);
                    nTextLeft = 28;
                }
                TextRenderer.DrawText(e.Graphics, Buttons[i].Text, Font, new Rectangle(nTextLeft, rc.Top, Width - nTextLeft, ButtonHeight), Color.Navy, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Integer division maps y to a row: y 70 with a height of 32 gives row 2. Y -5 would
            // also give 0, hence the e.Y >= 0 test.
            int index = e.Y / ButtonHeight;
            if (e.Button == MouseButtons.Left && e.Y >= 0 && index < Buttons.Count)
            {
                nSelected = index;
                Invalidate();
                if (Click != null)
                {
                    Click(this, new ButtonClickEventArgs(Buttons[index], e));
                }
            }
        }
    }
}
