/*
 * Lets the user pick one of three calendar sources, each wired to its own click handler. The
 * Outlook path asks the controller singleton for profiles, shows a chooser when there are several,
 * then registers every Outlook account and saves settings. The Google and Exchange paths hand
 * login to their own forms and take the CalendarInfo those forms return. Every successful path
 * sets the calendar type on both the stored CalendarInfo and the controller singleton, then sets
 * DialogResult to OK and disposes the picker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Welletra;
using Welletra.UI;
using LibNotifier;
using LibAppSettings;
using WelletraController;

namespace Welletra.UI
{
    /// <summary>
    /// Calendar source picker. On success it sets DialogResult to OK and disposes itself. The
    /// caller then reads the choice through GetCalendarInfo, which still works after Dispose
    /// because it only returns a field.
    /// </summary>
    public class LoadMeetingUI : System.Windows.Forms.Form
    {
        private IContainer components;
        private Button btnMicrosoftOutlook;
        private Button btnGoogleCalender;
        private Button btnMicrosoftExchange;
        /// <summary>
        /// Holds the result of the most recent source attempt. The Outlook handler replaces it on
        /// entry, while the Google and Exchange handlers replace it only after their login form
        /// returns OK.
        /// </summary>
        private CalendarInfo calendarInfo;

        public LoadMeetingUI()
        {
            InitializeComponent();
        }

        private void btnOutlook_Click(object sender, EventArgs e)
        {
            // The field is replaced up front, so an early return below leaves a blank CalendarInfo
            // rather than an earlier choice.
            calendarInfo = new CalendarInfo();
            
            List<string> profiles = WelletraSystem.Instance().GetAllOutlookCalendars();
            if (profiles == null || profiles.Count == 0)
            {
                // The picker stays open, so another source can be chosen.
                CMessageBox.Show(this,"Outlook calendar not found or not configured.", "Welletra", enumMessageIcon.Error, enumMessageButton.OK);
                return;
            }
            // A single profile is taken directly, with no chooser shown.
            if (profiles.Count == 1)
            {
                // The profile name is also used as the email address.
                calendarInfo.CalendarDisplayName = profiles[0];
                calendarInfo.EmailAddress = profiles[0];
            }
            else
            {
                // Several profiles: the user picks one. Any result other than OK returns early,
                // which leaves the blank CalendarInfo in place and keeps the picker open.
                OutlookSelectionUI dlg = new OutlookSelectionUI();
                dlg.SetDisplayNames(profiles);
                DialogResult res = dlg.ShowDialog(this);
                if (res == DialogResult.OK)
                {
                    calendarInfo.CalendarDisplayName = dlg.GetSelectedName();
                    calendarInfo.EmailAddress = dlg.GetSelectedName();
                }
                else
                {
                    return;
                }
            }

            
            // CalendarInfo stores the type as an int, while the controller keeps the enum, so both
            // are set here and must agree.
            calendarInfo.CalendarType = (int)CalendarType.Outlook;
            WelletraSystem.Instance().CalendarType = CalendarType.Outlook;

            // Every Outlook account is registered, not just the chosen profile. Settings are saved
            // only when at least one account was found.
            List<string> emailList = WelletraSystem.Instance().GetAllAccountsFromOutlook();
            if (emailList != null && emailList.Count > 0)
            {
                foreach (string email in emailList)
                {
                    CalendarInfo info = new CalendarInfo();
                    info.CalendarType = (int)CalendarType.Outlook;
                    info.EmailAddress = email;
                    info.CalendarDisplayName = email;
                    WelletraSystem.Instance().AddCalendarInfo(info);
                }
                WelletraSystem.Instance().SaveSettings();
            }

            // DialogResult is set before Dispose so the caller sees OK. After that the caller can
            // only read the choice through GetCalendarInfo.
            DialogResult = DialogResult.OK;
            Dispose();
        }

        private void btnGoogleCalender_Click(object sender, EventArgs e)
        {
            GoogleServerLoginUI googleServerLoginUI = new GoogleServerLoginUI();

            DialogResult dialogResult = googleServerLoginUI.ShowDialog(this);

            // Cancelling the login keeps this form open and leaves calendarInfo unchanged. The
            // login form's GetCalendarInfo must return non-null here.
            if (dialogResult == DialogResult.OK)
            {
                // This replaces any blank CalendarInfo left by an earlier Outlook attempt that
                // returned early.
                calendarInfo = googleServerLoginUI.GetCalendarInfo();                

                calendarInfo.CalendarType = (int)CalendarType.Google;

                WelletraController.WelletraSystem.Instance().CalendarType = CalendarType.Google; 
                DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Dispose();
                
            }
        }

        private void btnExchangeServer_Click(object sender, EventArgs e)
        {
            ExchangeServerLoginUI exchangeServerLoginUI = new ExchangeServerLoginUI();
            DialogResult dialogResult = exchangeServerLoginUI.ShowDialog(this);

            if (dialogResult == DialogResult.OK)
            {
                // Same sequence as the Google path: take the login form's info, stamp the Exchange
                // type on it and on the controller, then close with OK.
                calendarInfo = exchangeServerLoginUI.GetCalendarInfo();

                calendarInfo.CalendarType = (int)CalendarType.ExchangeServer;

                WelletraController.WelletraSystem.Instance().CalendarType = CalendarType.ExchangeServer; 
                DialogResult = DialogResult.OK;
                this.Dispose();

            }
        }

        /// <summary>
        /// Null if no source was connected and Outlook was never clicked.
        /// </summary>
        public CalendarInfo GetCalendarInfo()
        {
            return calendarInfo;
        }

        /// <summary>
        /// The container is disposed only when disposing is true, that is, on an explicit Dispose
        /// call such as the ones in the handlers above.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The buttons are stacked top to bottom as Outlook, Exchange, Google (y = 30, 73, 116),
        /// but the tab order runs Outlook, Google, Exchange.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadMeetingUI));
            this.btnMicrosoftOutlook = new System.Windows.Forms.Button();
            this.btnGoogleCalender = new System.Windows.Forms.Button();
            this.btnMicrosoftExchange = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnMicrosoftOutlook
            // 
            this.btnMicrosoftOutlook.AutoSize = true;
            this.btnMicrosoftOutlook.Location = new System.Drawing.Point(66, 30);
            this.btnMicrosoftOutlook.Name = "btnMicrosoftOutlook";
            this.btnMicrosoftOutlook.Size = new System.Drawing.Size(248, 32);
            this.btnMicrosoftOutlook.TabIndex = 0;
            this.btnMicrosoftOutlook.Text = "Microsoft Outlook";
            this.btnMicrosoftOutlook.UseVisualStyleBackColor = true;
            this.btnMicrosoftOutlook.Click += new System.EventHandler(this.btnOutlook_Click);
            // 
            // btnGoogleCalender
            // 
            this.btnGoogleCalender.Location = new System.Drawing.Point(66, 116);
            this.btnGoogleCalender.Name = "btnGoogleCalender";
            this.btnGoogleCalender.Size = new System.Drawing.Size(248, 32);
            this.btnGoogleCalender.TabIndex = 1;
            this.btnGoogleCalender.Text = "Google Calendar";
            this.btnGoogleCalender.UseVisualStyleBackColor = true;
            this.btnGoogleCalender.Click += new System.EventHandler(this.btnGoogleCalender_Click);
            // 
            // btnMicrosoftExchange
            // 
            this.btnMicrosoftExchange.Location = new System.Drawing.Point(66, 73);
            this.btnMicrosoftExchange.Name = "btnMicrosoftExchange";
            this.btnMicrosoftExchange.Size = new System.Drawing.Size(248, 32);
            this.btnMicrosoftExchange.TabIndex = 2;
            this.btnMicrosoftExchange.Text = "Microsoft Exchange/Microsoft Office 365";
            this.btnMicrosoftExchange.UseVisualStyleBackColor = true;
            this.btnMicrosoftExchange.Click += new System.EventHandler(this.btnExchangeServer_Click);
            // 
            // LoadMeetingUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(29)))), ((int)(((byte)(203)))), ((int)(((byte)(230)))));
            this.ClientSize = new System.Drawing.Size(368, 180);
            this.Controls.Add(this.btnMicrosoftExchange);
            this.Controls.Add(this.btnGoogleCalender);
            this.Controls.Add(this.btnMicrosoftOutlook);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadMeetingUI";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Welletra";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
