/*
 * Shows a modal message dialog with a text label, an optional icon and a row of OK, OK/Cancel,
 * Yes/No or Yes/No/Cancel buttons. Each static Show overload builds a fresh form, fills the label
 * through SetMessage, picks the icon with AddIconImage, adds buttons with AddButton, sizes the
 * form from the message length with SetFormSizeRatio and then blocks in ShowDialog. The buttons
 * carry DialogResult values, so pressing one closes the dialog, and that value is what the two
 * returning overloads hand back.
 */
using System;
using System.Windows.Forms;

namespace Welletra.UI
{
    public class CMessageBox : System.Windows.Forms.Form
    {
        #region Code for UI generic message box

        #region Variables

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlShowMessage;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label txtMessage;

        #endregion

        #region Constructor

        public CMessageBox()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        protected override void OnPaint(PaintEventArgs e)
        {
            // gradient of the form background
            System.Drawing.Rectangle rect = this.ClientRectangle;
            // Both gradient stops are LightBlue, so the 50-degree brush paints a uniform fill over
            // the client area; the using block disposes the brush after the single fill.
            using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(rect, System.Drawing.Color.LightBlue, System.Drawing.Color.LightBlue, 50.0F))
                e.Graphics.FillRectangle(brush, rect);
            // The base call comes after the fill so that Paint event handlers draw on top of the
            // background.
            base.OnPaint(e);
        }      

        /// <summary>
        /// Set the message on the message box.
        /// </summary>
        private void SetMessage(string messageText)
        {
            txtMessage.Text = messageText;
        }

        /// <summary>
        /// Add button to the message box
        /// </summary>
        private void AddButton(enumMessageButton MessageButton)
        {
            // Buttons are placed leftwards from the right edge of pnlShowMessage, 5 pixels below
            // its top, with x measured from the panel's client width. That width is still the
            // designer's 307 because the Show methods call this before SetFormSizeRatio. The
            // panel's Bottom|Right anchor then carries the buttons to the resized form's corner. A
            // value without a case adds no button.
            switch (MessageButton)
            {
                case enumMessageButton.OK:
                    Button okButton = new Button();
                    okButton.Text = "OK";
                    okButton.DialogResult = DialogResult.OK;
                    okButton.FlatStyle = FlatStyle.Popup;
                    okButton.FlatAppearance.BorderSize = 0;
                    // With the 307-pixel panel, OK starts at 227 and, being 75 wide, ends 5 pixels
                    // short of the right edge.
                    okButton.SetBounds(pnlShowMessage.ClientSize.Width - 80, 5, 75, 25);
                    pnlShowMessage.Controls.Add(okButton);

                    break;

                case enumMessageButton.OKCancel:
                    Button buttonOK = new Button();
                    buttonOK.Text = "OK";
                    buttonOK.DialogResult = DialogResult.OK;
                    buttonOK.FlatStyle = FlatStyle.Popup;
                    buttonOK.FlatAppearance.BorderSize = 0;
                    buttonOK.SetBounds(pnlShowMessage.ClientSize.Width - 70, 5, 65, 25);
                    pnlShowMessage.Controls.Add(buttonOK);

                    Button btnCancel = new Button();                    
                    btnCancel.Text = "Cancel";
                    btnCancel.DialogResult = DialogResult.Cancel;
                    btnCancel.FlatStyle = FlatStyle.Popup;
                    btnCancel.FlatAppearance.BorderSize = 0;
                    // Cancel sits left of OK with a 5-pixel gap plus its own 75-pixel width.
                    // Taking OK's client width as the 65 set above, x = 307 - (65 + 5 + 80) = 157,
                    // so Cancel ends at 232, just before OK at 237.
                    btnCancel.SetBounds(pnlShowMessage.ClientSize.Width - (buttonOK.ClientSize.Width + 5 + 80), 5, 75, 25);  
                    pnlShowMessage.Controls.Add(btnCancel);
                    break;                    
                   

                case enumMessageButton.YesNo:
                    Button noButton = new Button();
                    noButton.Text = "No";                    
                    noButton.DialogResult = DialogResult.No;
                    noButton.FlatStyle = FlatStyle.Popup;
                    noButton.FlatAppearance.BorderSize = 0;
                    noButton.SetBounds(pnlShowMessage.ClientSize.Width - 70, 5, 65, 25);
                    // Besides the button's own DialogResult, the Click handler also assigns No to
                    // the form's DialogResult.
                    noButton.Click += new EventHandler(btnNo_Click);
                    pnlShowMessage.Controls.Add(noButton);

                    Button btnYes = new Button();
                    btnYes.Text = "Yes";
                    btnYes.Click += new EventHandler(btnYes_Click);
                    btnYes.DialogResult = DialogResult.Yes;
                    btnYes.FlatStyle = FlatStyle.Popup;
                    btnYes.FlatAppearance.BorderSize = 0;
                    btnYes.SetBounds(pnlShowMessage.ClientSize.Width - (noButton.ClientSize.Width + 5 + 80), 5, 75, 25);
                    pnlShowMessage.Controls.Add(btnYes);                    
                    break;

                case enumMessageButton.YesNoCancel:
                    Button btnCancelOnce = new Button();
                    btnCancelOnce.Text = "Cancel";
                    btnCancelOnce.DialogResult = DialogResult.Cancel;
                    btnCancelOnce.FlatStyle = FlatStyle.Popup;
                    btnCancelOnce.FlatAppearance.BorderSize = 0;
                    btnCancelOnce.SetBounds(pnlShowMessage.ClientSize.Width - 70, 5, 65, 25);     
                    pnlShowMessage.Controls.Add(btnCancelOnce);

                    Button btnNoAgain = new Button();
                    btnNoAgain.Text = "No";
                    btnNoAgain.DialogResult = DialogResult.No;
                    btnNoAgain.FlatStyle = FlatStyle.Popup;
                    btnNoAgain.FlatAppearance.BorderSize = 0;
                    btnNoAgain.SetBounds(pnlShowMessage.ClientSize.Width - (btnCancelOnce.ClientSize.Width + 5 + 80), 5, 75, 25);
                    pnlShowMessage.Controls.Add(btnNoAgain);

                    Button btnYesAgain = new Button();
                    btnYesAgain.Text = "Yes";
                    btnYesAgain.DialogResult = DialogResult.Yes;
                    btnYesAgain.FlatStyle = FlatStyle.Popup;
                    btnYesAgain.FlatAppearance.BorderSize = 0;
                    // Yes goes leftmost, past Cancel and No with two 5-pixel gaps. With client
                    // widths of 65 and 75, x = 307 - (65 + 75 + 10 + 80) = 77, while No lands at
                    // 157 and Cancel at 237.
                    btnYesAgain.SetBounds(pnlShowMessage.ClientSize.Width - (btnCancelOnce.ClientSize.Width + btnNoAgain.ClientSize.Width + 10 + 80), 5, 75, 25);
                    pnlShowMessage.Controls.Add(btnYesAgain);
                    break;
            }
        }

        /// <summary>
        /// Assigning DialogResult on a modal form closes it and makes ShowDialog return that value.
        /// </summary>
        void btnNo_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.No;
        }

        void btnYes_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Yes;
        }

        /// <summary>
        /// Add image to the show message's picturebox control.
        /// </summary>
        private void AddIconImage(enumMessageIcon MessageIcon)
        {
            // Only these four icons set an image; any other value leaves pictureBox1 empty.
            // Because the box is AutoSize, the chosen image sets its size.
            switch (MessageIcon)
            {
                case enumMessageIcon.Error:
                    pictureBox1.Image = global::Welletra.Properties.Resources.Error;
                    break;

                case enumMessageIcon.Information:
                    pictureBox1.Image = global::Welletra.Properties.Resources.Information;
                    break;

                case enumMessageIcon.Question:
                    pictureBox1.Image = global::Welletra.Properties.Resources.Question;
                    break;

                case enumMessageIcon.Warning:
                    pictureBox1.Image = global::Welletra.Properties.Resources.Warning;
                    break;
            }
        }

        /// <summary>
        /// The Show methods provide static functions that can be used to retrieve input from the user, which internally creates a new show message's object reference and invokes the ShowDialog() method.
        /// </summary>
        internal static void Show(string messageText)
        {
            // This and the next three overloads always use the Information icon and a single OK
            // button, and they ignore the result of ShowDialog. Without a title argument, the
            // caption stays unset.
            CMessageBox messageBox = new CMessageBox();
            messageBox.SetMessage(messageText);
            messageBox.AddIconImage(enumMessageIcon.Information);
            messageBox.AddButton(enumMessageButton.OK);
            SetFormSizeRatio(messageBox, messageText);
            messageBox.ShowDialog();
        }

        internal static void Show(IWin32Window parent, string messageText)
        {
            CMessageBox messageBox = new CMessageBox();
            messageBox.SetMessage(messageText);
            messageBox.AddIconImage(enumMessageIcon.Information);
            messageBox.AddButton(enumMessageButton.OK);
            SetFormSizeRatio(messageBox, messageText);
            messageBox.ShowDialog(parent);
        }

        internal static void Show(string messageText, string messageTitle)
        {
            CMessageBox messageBox = new CMessageBox();
            messageBox.Text = messageTitle;
            messageBox.SetMessage(messageText);
            messageBox.AddIconImage(enumMessageIcon.Information);
            messageBox.AddButton(enumMessageButton.OK);
            SetFormSizeRatio(messageBox, messageText);
            messageBox.ShowDialog();
        }

        internal static void Show(IWin32Window parent, string messageText, string messageTitle)
        {
            CMessageBox messageBox = new CMessageBox();
            messageBox.Text = messageTitle;
            messageBox.SetMessage(messageText);
            messageBox.AddIconImage(enumMessageIcon.Information);
            messageBox.AddButton(enumMessageButton.OK);
            SetFormSizeRatio(messageBox, messageText);
            messageBox.ShowDialog(parent);
        }

        /// <summary>
        /// Here the caller picks the icon and buttons. The returned value is the pressed button's
        /// DialogResult, or Cancel if the dialog is closed from the title bar.
        /// </summary>
        internal static DialogResult Show(string messageText, string messageTitle,
                    enumMessageIcon messageIcon, enumMessageButton messageButton)
        {
            CMessageBox messageBox = new CMessageBox();
            messageBox.SetMessage(messageText);
            messageBox.Text = messageTitle;
            messageBox.AddIconImage(messageIcon);
            messageBox.AddButton(messageButton);
            SetFormSizeRatio(messageBox, messageText);
            return messageBox.ShowDialog();
        }

        internal static DialogResult Show(IWin32Window parent, string messageText, string messageTitle,
                    enumMessageIcon messageIcon, enumMessageButton messageButton)
        {
            CMessageBox messageBox = new CMessageBox();
            messageBox.SetMessage(messageText);
            messageBox.Text = messageTitle;
            messageBox.AddIconImage(messageIcon);
            messageBox.AddButton(messageButton);
            SetFormSizeRatio(messageBox, messageText);
            return messageBox.ShowDialog(parent);
        }

        private static void SetFormSizeRatio(Form form, string msg)
        {
            // Shorter messages get a larger divisor and so a smaller window: under 25 characters
            // 6, 25 to 64 characters 5, 65 to 160 characters 4, and longer ones keep 3.
            int divisor = 3;
            // A null message throws NullReferenceException here, before the form is shown.
            int len = msg.Length;
            if (len < 25)
            {
                divisor = 6;
            }
            else if (len < 65)
            {
                divisor = 5;
            }
            else if (len <= 160)
            {
                divisor = 4;
            }
            // Screen size comes from the WPF SystemParameters class in device-independent units
            // and is truncated to int before integer division, so the window keeps the screen's
            // aspect ratio. For a 1920 by 1080 screen and a 40-character message, divisor 5 gives
            // 384 by 216.
            form.Width = (int)(System.Windows.SystemParameters.PrimaryScreenWidth) / divisor;
            form.Height = (int)(System.Windows.SystemParameters.PrimaryScreenHeight) / divisor;
        }

        #endregion     

        private void frmShowMessage_Load(object sender, EventArgs e)
        {
        }

        #region Windows Generated Code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout: a 338 by 165 client area, the message label anchored on all
        /// four sides so it stretches with the form, the icon at the top left and the button panel
        /// anchored bottom-right. Layout is suspended while these are set and resumed once at the
        /// end.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlShowMessage = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.txtMessage = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlShowMessage
            // 
            this.pnlShowMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlShowMessage.BackColor = System.Drawing.Color.Transparent;
            this.pnlShowMessage.Location = new System.Drawing.Point(23, 128);
            this.pnlShowMessage.Name = "pnlShowMessage";
            this.pnlShowMessage.Size = new System.Drawing.Size(307, 36);
            this.pnlShowMessage.TabIndex = 1;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Location = new System.Drawing.Point(8, 9);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // txtMessage
            // 
            this.txtMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtMessage.BackColor = System.Drawing.Color.LightBlue;           
            this.txtMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtMessage.Location = new System.Drawing.Point(47, 9);
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.Size = new System.Drawing.Size(282, 114);
            this.txtMessage.TabIndex = 3;            
            // 
            // CMessageBox          
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(338, 165);
            this.Controls.Add(this.txtMessage);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.pnlShowMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CMessageBox";
            this.Opacity = 0.98;
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.frmShowMessage_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #endregion
    }
}
