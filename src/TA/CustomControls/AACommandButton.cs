using System;
using System.Drawing;
using System.Windows.Forms;

namespace TA.CustomControls
{
    /// <summary>
    /// Image button with its text under the image. While ButtonEnabled is false it shows the
    /// disabled image and ignores clicks.
    /// </summary>
    public class AACommandButton : Control
    {
        private Image backGroundImage;
        private Image disableImage;
        private bool buttonEnabled = true;

        public AACommandButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Image shown while the button is enabled.
        /// </summary>
        public Image ButtonBackGroundImage
        {
            get { return backGroundImage; }
            set
            {
                backGroundImage = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Image shown while the button is disabled.
        /// </summary>
        public Image ButtonDisableImage
        {
            get { return disableImage; }
            set
            {
                disableImage = value;
                Invalidate();
            }
        }

        /// <summary>
        /// False shows the disabled image and ignores clicks.
        /// </summary>
        public bool ButtonEnabled
        {
            get { return buttonEnabled; }
            set
            {
                buttonEnabled = value;
                Invalidate();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            if (!buttonEnabled)
            {
                return;
            }
            base.OnClick(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var image = buttonEnabled && Enabled ? backGroundImage : disableImage;
            var textTop = 0;
            if (image != null)
            {
                var size = Math.Min(image.Height, Math.Max(0, Height - (string.IsNullOrEmpty(Text) ? 0 : Font.Height)));
                var width = image.Height > 0 ? image.Width * size / image.Height : 0;
                e.Graphics.DrawImage(image, new Rectangle((Width - width) / 2, 0, width, size));
                textTop = size;
            }
            if (!string.IsNullOrEmpty(Text))
            {
                var color = buttonEnabled && Enabled ? ForeColor : SystemColors.GrayText;
                var textBounds = new Rectangle(0, textTop, Width, Height - textTop);
                TextRenderer.DrawText(e.Graphics, Text, Font, textBounds, color,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
