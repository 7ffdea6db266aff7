/*
 * Extends a TextBox to show prompt text, and optionally an image at the right edge, whenever the
 * box is empty and does not have focus. WndProc tracks focus messages in _drawPrompt. After the
 * native WM_PAINT it draws the prompt itself through a new Graphics, because a standard TextBox
 * paints natively and only reaches OnPaint when UserPaint is set. An Enter key press is kept out
 * of the text and raised as KeyEnterPressed instead.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;


namespace Welletra
{
    public class TextBoxPrompt : TextBox
    {
        #region Windows Message Constants

        /// <summary>
        /// Win32 message ids compared against Message.Msg in WndProc.
        /// </summary>
        private const int WM_SETFOCUS = 0x7;
        private const int WM_KILLFOCUS = 0x8;
        private const int WM_ERASEBKGND = 0xE;
        private const int WM_PAINT = 0xF;

        #endregion

        #region Custom Events

        /// <summary>
        /// Raised from the KeyPress handler with this control as sender and the original
        /// KeyPressEventArgs, after Handled has already been set to true.
        /// </summary>
        public event KeyEnterPressedEventHandler KeyEnterPressed;
        #endregion Custom Events

        #region Fields and Constructor

        private Font _promptFont;
        private bool _focusSelect = true;
        /// <summary>
        /// True while the control does not hold focus; WndProc clears it on WM_SETFOCUS and sets it
        /// on WM_KILLFOCUS, and both paint paths check it.
        /// </summary>
        private bool _drawPrompt = true;
        private string _promptText = String.Empty;
        private Color _promptColor = SystemColors.GrayText;

        public TextBoxPrompt()
        {
            // Handling Leave redraws the prompt at once instead of waiting for the next WM_PAINT.
            this.Leave += new EventHandler(textBox_Leave);
            KeyPress += TextBoxSearch_KeyPressed;
        }

        #endregion Fields and Constructor

        #region Custom Designer Properties

        [Category("Appearance"),
        Description("The prompt text to display when there is nothing in the Text property."),
        Browsable(true),
        EditorBrowsable(EditorBrowsableState.Always)]
        public string PromptText
        {
            get { return _promptText; }
            // Invalidate forces a repaint so the new prompt shows at once.
            set { _promptText = value; Invalidate(); }
        }

        [Category("Appearance"),
        Description("The ForeColor to use when displaying the PromptText."),
        Browsable(true),
        EditorBrowsable(EditorBrowsableState.Always)]
        public Color PromptForeColor
        {
            get { return _promptColor; }
            set { _promptColor = value; Invalidate(); }
        }

        [Category("Appearance"),
        Description("The Font to use when displaying the PromptText."),
        Browsable(true),
        EditorBrowsable(EditorBrowsableState.Always)]
        public Font PromptFont
        {
            get { return _promptFont; }
            // When this is null, the prompt is drawn in the control's Font.
            set { _promptFont = value; Invalidate(); }
        }

        [Category("Behavior"),
        Description("Automatically select the text when control receives the focus."),
        Browsable(true),
        EditorBrowsable(EditorBrowsableState.Always)]
        public bool FocusSelect
        {
            get { return _focusSelect; }
            set { _focusSelect = value; }
        }

        #endregion Custom Designer Properties

        #region Class Overrides
        /// <summary>
        /// Selects all text only when there is text and FocusSelect is on; an empty box is left
        /// alone.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            // Select entire text when we receive focus?
            if ((Text.Length > 0) && _focusSelect)
                SelectAll();

            base.OnEnter(e);
        }

        protected override void OnTextAlignChanged(EventArgs e)
        {
            base.OnTextAlignChanged(e);
            // Make the control redraw so the text prompt is aligned correctly
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Should we draw the prompt text?
            if (_drawPrompt && (Text.Length == 0))
                DrawTextPrompt(e.Graphics);
        }

        /// <summary>
        /// Focus flags are updated before the message reaches the native control, and the prompt is
        /// drawn only after base.WndProc has finished the native paint, so the native paint does
        /// not cover it.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Decide whether or not we should force drawing of the prompt text
            switch (m.Msg)
            {
                case WM_SETFOCUS:
                    _drawPrompt = false;
                    break;
                case WM_KILLFOCUS:
                    _drawPrompt = true;
                    break;
            }

            base.WndProc(ref m);

            // Additional processing for WM_PAINT message
            if ((m.Msg == WM_PAINT) && _drawPrompt)
            {
                // Do we show the prompt?
                if ((Text.Length == 0) && !GetStyle(ControlStyles.UserPaint))
                {
                    // Draw using a graphics instance
                    DrawTextPrompt();
                }
            }
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Used from paths that have no PaintEventArgs; the Graphics is disposed right after
        /// drawing.
        /// </summary>
        protected virtual void DrawTextPrompt()
        {
            // Create graphics instance for font drawing
            // example code from http://www.codeproject.com/csharp/highperftextpanel.asp?target=c%23
            using (Graphics g = CreateGraphics())
            {
                DrawTextPrompt(g);
            }
        }

        protected virtual void DrawTextPrompt(Graphics g)
        {

            // Where should the text start?
            var prompTextFlag = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding;
            // Each alignment moves the rectangle down one pixel, and left alignment also moves it
            // one pixel right, so the prompt lines up with where typed text would appear.
            Rectangle promptRect = ClientRectangle;

            // Match the TextBox text alignment
            switch (TextAlign)
            {
                case HorizontalAlignment.Center:
                    prompTextFlag |= TextFormatFlags.HorizontalCenter;
                    promptRect.Offset(0, 1);
                    break;
                case HorizontalAlignment.Left:
                    promptRect.Offset(1, 1);
                    break;
                case HorizontalAlignment.Right:
                    prompTextFlag |= TextFormatFlags.Right;
                    promptRect.Offset(0, 1);
                    break;
            }

            // For a single-line box with Height 23 the icon is 18 pixels. With client width 200
            // and left alignment (X moved to 1), the icon starts at 1 + 200 - 18 - 5 = 178, which
            // is 5 pixels from the right edge. The text rectangle narrows to 182, so EndEllipsis
            // cuts the text before the icon. Without an image the text keeps the full width.
            var iconSize = Multiline ? 20 : Height - 5;
            if (ImageIconPreview == null)
                iconSize = 0;
            else
                g.DrawImage(ImageIconPreview, new Rectangle(promptRect.X + promptRect.Width - iconSize - 5, promptRect.Y, iconSize, iconSize));


            // Should we use font provided?
            TextRenderer.DrawText(g, _promptText, _promptFont ?? Font, new Rectangle(promptRect.X, promptRect.Y, promptRect.Width - iconSize, promptRect.Height), _promptColor, BackColor, prompTextFlag);
        }

        private void textBox_Leave(object sender, EventArgs e)
        {
            // Show prompt when TextBox loses focus?
            if ((Text.Length == 0) && !GetStyle(ControlStyles.UserPaint))
                DrawTextPrompt();
        }

        /// <summary>
        /// Keys.Enter cast to char is 13, the carriage return that KeyPress reports for Enter.
        /// Setting Handled keeps it out of the text, so a multiline box gets no new line from it.
        /// </summary>
        private void TextBoxSearch_KeyPressed(object sender, KeyPressEventArgs e)
        {
            // check for a enter key press
            if (e.KeyChar == (char)Keys.Enter)
            {
                // Stop the character from being entered into the control since enter was pressed
                e.Handled = true;
                if (KeyEnterPressed != null)
                    KeyEnterPressed(this, e);
                return;
            }
        }

        #endregion Implementation

        private Image mImageIconPreview;
        /// <summary>
        /// Drawn at the right edge only while the prompt is shown; setting it does not call
        /// Invalidate.
        /// </summary>
        public Image ImageIconPreview
        {
            get { return mImageIconPreview; }
            set { mImageIconPreview = value; }
        }
    }
}
