/*
 * A modal picker for one name: the caller fills the list with SetDisplayNames before showing the
 * form, since the list starts empty, and after it closes with OK reads the choice through
 * GetSelectedName. Enter and Esc act as OK and Cancel because the form names those buttons as its
 * AcceptButton and CancelButton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Welletra.UI
{
    /// <summary>
    /// Lists the Outlook profile names and lets the user pick one. OK closes with DialogResult.OK
    /// and the choice is read through GetSelectedName; Cancel closes with DialogResult.Cancel.
    /// </summary>
    public class OutlookSelectionUI : System.Windows.Forms.Form
    {
        private IContainer components;
        private Label lblSelectName;
        private ListBox lstNames;
        private Button btnOK;
        private Button btnCancel;

        public OutlookSelectionUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the list and selects its first name.
        /// </summary>
        public void SetDisplayNames(List<string> names)
        {
            lstNames.Items.Clear();
            foreach (string name in names)
            {
                lstNames.Items.Add(name);
            }
            // Setting SelectedIndex to 0 on an empty list would throw, so the guard is needed. For
            // ["A", "B"], OK without a click returns "A".
            if (lstNames.Items.Count > 0)
            {
                lstNames.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Null if nothing is selected.
        /// </summary>
        public string GetSelectedName()
        {
            return lstNames.SelectedItem as string;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The button sets no DialogResult of its own, so assigning it here is what closes the
            // modal form and reports OK.
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblSelectName = new System.Windows.Forms.Label();
            this.lstNames = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblSelectName
            // 
            this.lblSelectName.AutoSize = true;
            this.lblSelectName.Location = new System.Drawing.Point(12, 12);
            this.lblSelectName.Name = "lblSelectName";
            this.lblSelectName.Size = new System.Drawing.Size(150, 13);
            this.lblSelectName.TabIndex = 0;
            this.lblSelectName.Text = "Select an Outlook calendar:";
            // 
            // lstNames
            // 
            this.lstNames.FormattingEnabled = true;
            this.lstNames.Location = new System.Drawing.Point(15, 32);
            this.lstNames.Name = "lstNames";
            this.lstNames.Size = new System.Drawing.Size(290, 108);
            this.lstNames.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(149, 150);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(230, 150);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // OutlookSelectionUI
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 187);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lstNames);
            this.Controls.Add(this.lblSelectName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OutlookSelectionUI";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Welletra";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
