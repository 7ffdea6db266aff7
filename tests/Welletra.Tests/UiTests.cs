/*
 * Drives the application's WinForms dialogs as a user would and checks what they hand back. RunUi
 * runs each test body on a fresh STA thread and rethrows any failure on the test thread. OnDialog
 * arms a timer before the call that opens a modal dialog; the dialog's own message loop dispatches
 * the timer's ticks, and a tick finds the dialog and fills or clicks it. Find and Click locate
 * controls by name anywhere below a parent. The prompt-box test feeds characters straight into the
 * box's window procedure instead of using the keyboard.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LibNotifier;
using Welletra.UI;
using Welletra.UIHelper;
using WelletraController;
using Xunit;

namespace Welletra.Tests
{
    /// <summary>
    /// The forms as a user drives them (run under xvfb-run). Each test runs on its own STA thread;
    /// a modal dialog is filled and clicked from a WinForms timer that ticks inside its loop.
    /// </summary>
    public class UiTests
    {
        /// <summary>
        /// WinForms needs an STA thread, so body runs on a new one; an exception there is caught
        /// into error and rethrown on the test thread, because otherwise it would never reach xUnit
        /// as a failed assertion.
        /// </summary>
        static void RunUi(Action body)
        {
            Exception error = null;
            Thread t = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // A join that times out fails the test as a hang, and the UI thread is left running.
            Assert.True(t.Join(TimeSpan.FromSeconds(60)), "the UI hung");
            if (error != null) throw new Exception("UI thread failed", error);
        }

        /// <summary>Runs act on the first visible form of type T once it is open.</summary>
        static void OnDialog<T>(Action<T> act) where T : Form
        {
            // Call this before the call that shows the dialog, because ShowDialog blocks until the
            // dialog closes. Its message loop still runs Tick, which looks every 50 ms for a
            // visible form of type T.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                // The timer is stopped and disposed before act so that a later tick cannot run act
                // a second time while the click is closing this dialog or opening another one.
                timer.Stop();
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        /// <summary>
        /// Searching all children reaches controls inside nested containers; indexing [0] throws
        /// IndexOutOfRangeException when no control has that name, which fails the test.
        /// </summary>
        static Control Find(Control parent, string name) { return parent.Controls.Find(name, true)[0]; }
        static void Click(Control parent, string name) { ((Button)Find(parent, name)).PerformClick(); }

        /// <summary>
        /// A null server leaves the server field untouched; the Google rounds pass null because
        /// only the Exchange dialog is given a server name.
        /// </summary>
        static void Login(Form dlg, string button, string server)
        {
            Find(dlg, "txtEmailAddress").Text = "ui9@example.com";
            Find(dlg, "txtPassword").Text = "secret9";
            if (server != null) Find(dlg, "txtServerName").Text = server;
            Click(dlg, button);
        }

        [Fact]
        public void LoginDialogsPickGoogleOrExchangeAndCancelKeepsThePickerOpen()
        {
            RunUi(() =>
            {
                // Resetting the shared calendar type makes the first round start from None
                // whatever earlier tests left; the second round then starts from Google, which the
                // first round set.
                WelletraSystem.Instance().CalendarType = CalendarType.None;
                foreach (bool google in new[] { true, false })
                {
                    LoadMeetingUI ui = new LoadMeetingUI();
                    ui.Show();
                    string button = google ? "btnGoogleCalender" : "btnMicrosoftExchange";
                    string server = google ? null : "mail9.example.com";
                    // before is read in each round, so the Cancel check compares against whatever
                    // the previous round stored.
                    CalendarType before = WelletraSystem.Instance().CalendarType;

                    // Cancel must leave the picker open and undisposed, give no calendar info and
                    // leave the shared calendar type as it was.
                    if (google) OnDialog<GoogleServerLoginUI>(d => Login(d, "btnCancel", server));
                    else OnDialog<ExchangeServerLoginUI>(d => Login(d, "btnCancel", server));
                    Click(ui, button);
                    Assert.False(ui.IsDisposed);
                    Assert.True(ui.Visible);
                    Assert.Null(ui.GetCalendarInfo());
                    Assert.Equal(before, WelletraSystem.Instance().CalendarType);

                    // After OK the picker closes itself with DialogResult.OK. Its calendar info
                    // holds the type as an int, the typed credentials and the server name, which
                    // is null for Google.
                    if (google) OnDialog<GoogleServerLoginUI>(d => Login(d, "btnOK", server));
                    else OnDialog<ExchangeServerLoginUI>(d => Login(d, "btnOK", server));
                    Click(ui, button);
                    Assert.True(ui.IsDisposed);
                    Assert.Equal(DialogResult.OK, ui.DialogResult);
                    CalendarType type = google ? CalendarType.Google : CalendarType.ExchangeServer;
                    LibAppSettings.CalendarInfo info = ui.GetCalendarInfo();
                    Assert.Equal((int)type, info.CalendarType);
                    Assert.Equal("ui9@example.com", info.EmailAddress);
                    Assert.Equal("secret9", info.Password);
                    Assert.Equal(server, info.ServerName);
                    Assert.Equal(type, WelletraSystem.Instance().CalendarType);
                }
            });
        }

        [Fact]
        public void MessageBoxReturnsThePressedButton()
        {
            // Each tuple gives the button set to show, the caption of the button to press and the
            // result Show must return.
            var cases = new[]
            {
                (enumMessageButton.OK, "OK", DialogResult.OK),
                (enumMessageButton.OKCancel, "OK", DialogResult.OK),
                (enumMessageButton.OKCancel, "Cancel", DialogResult.Cancel),
                (enumMessageButton.YesNo, "Yes", DialogResult.Yes),
                (enumMessageButton.YesNo, "No", DialogResult.No),
                (enumMessageButton.YesNoCancel, "Yes", DialogResult.Yes),
                (enumMessageButton.YesNoCancel, "No", DialogResult.No),
                (enumMessageButton.YesNoCancel, "Cancel", DialogResult.Cancel),
            };
            RunUi(() =>
            {
                for (int i = 0; i < cases.Length; i++)
                {
                    var (buttons, press, expected) = cases[i];
                    // The button is picked by its caption inside pnlShowMessage; Single fails the
                    // test if that caption matches no button or more than one.
                    OnDialog<CMessageBox>(box => Find(box, "pnlShowMessage").Controls.OfType<Button>()
                        .Single(b => b.Text == press).PerformClick());
                    // i % 4 steps the icon argument through the enum values 0 to 3 across the
                    // eight cases, so several icons get shown.
                    DialogResult result = CMessageBox.Show("Message " + i, "Welletra", (enumMessageIcon)(i % 4), buttons);
                    Assert.Equal(expected, result);
                }
            });
        }

        /// <summary>
        /// Types through the box's own window procedure: SendKeys reaches no window under Xvfb,
        /// which has no window manager to make ours the active one.
        /// </summary>
        class TypedBox : TextBoxPrompt
        {
            /// <summary>
            /// Each character becomes one WM_CHAR message passed straight to WndProc, as if the
            /// window had received it; '\r' is the character that the Enter key produces.
            /// </summary>
            public void Type(string keys)
            {
                foreach (char c in keys)
                {
                    Message m = Message.Create(Handle, 0x102 /* WM_CHAR */, (IntPtr)c, IntPtr.Zero);
                    WndProc(ref m);
                }
            }
        }

        [Fact]
        public void PromptBoxRaisesKeyEnterPressedAndKeepsEnterOutOfItsText()
        {
            RunUi(() =>
            {
                Form form = new Form();
                TypedBox box = new TypedBox { Multiline = true }; // a plain multiline box would take the Enter
                int raised = 0;
                object sender = null;
                box.KeyEnterPressed += (s, e) => { sender = s; raised++; };
                form.Controls.Add(box);
                form.Show();
                box.Focus();
                // The Enter sits between typed characters, so the event must fire exactly once and
                // the text must come out as abc, with no line break.
                box.Type("ab\rc");
                Assert.Equal(1, raised);
                Assert.Same(box, sender);
                Assert.Equal("abc", box.Text);
                form.Dispose();
            });
        }

        [Fact]
        public void PromptBoxWithoutPromptFontPaintsItsPrompt()
        {
            RunUi(() =>
            {
                Exception painting = null; // Mono hands an exception out of WndProc to ThreadException
                ThreadExceptionEventHandler caught = (s, e) => painting = e.Exception;
                Application.ThreadException += caught;
                Form form = new Form();
                Button other = new Button();
                form.Controls.Add(other);
                // The prompt box gets prompt text but no prompt font.
                form.Controls.Add(new TextBoxPrompt { PromptText = "Search" });
                form.Show();
                // With focus moved to the button, the prompt box is unfocused when Refresh and
                // DoEvents force a paint, so any painting error reaches the handler before it is
                // removed.
                other.Focus();
                form.Refresh();
                Application.DoEvents();
                form.Dispose();
                Application.ThreadException -= caught;
                Assert.Null(painting);
            });
        }

        [Fact]
        public void MeetingTimesRunFrom30To180Minutes()
        {
            // Assert.Equal compares the sequences element by element, so both the values and their
            // order are checked.
            Assert.Equal(new[] { 30, 45, 60, 90, 120, 180 },
                new MeetingSettings().GetMeetingTimes().Select(t => t.Value));
        }
    }
}
