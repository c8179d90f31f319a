using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.MessageBox
{
    /// <summary>
    /// A message box that closes itself after a timeout in milliseconds (0 or less: stays until answered), and
    /// helpers that find an open box by its caption.
    /// </summary>
    public static class AutoClosingMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, int timeoutInMilliseconds, ILogManager logManager)
        {
            using (var owner = new Form { TopMost = true, ShowInTaskbar = false })
            using (var timer = new System.Threading.Timer(_ => CloseWindowWithCaption(caption, logManager), null,
                       timeoutInMilliseconds > 0 ? timeoutInMilliseconds : Timeout.Infinite, Timeout.Infinite))
            {
                logManager?.WriteDebug("message box '" + caption + "', timeout " + timeoutInMilliseconds + "ms");
                return System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon);
            }
        }

        /// <summary>
        /// Closes the open forms (message boxes included) whose caption is the given one.
        /// </summary>
        public static void CloseWindowWithCaption(string caption, ILogManager logManager)
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form.Text == caption)
                {
                    logManager?.WriteDebug("closing window '" + caption + "'");
                    form.BeginInvoke(new Action(form.Close));
                }
            }
        }

        /// <summary>
        /// Whether a form with the caption is open.
        /// </summary>
        public static bool IsCaptionWindowAlive(string caption)
        {
            return Application.OpenForms.Cast<Form>().Any(x => x.Text == caption);
        }

        /// <summary>
        /// Disables the OK buttons of the open forms with the caption.
        /// </summary>
        public static void DisableOkButton(string caption, ILogManager logManager)
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(x => x.Text == caption).ToList())
            {
                form.BeginInvoke(new Action(() =>
                {
                    foreach (var button in form.Controls.OfType<Button>().Where(x => x.DialogResult == DialogResult.OK))
                    {
                        button.Enabled = false;
                    }
                }));
                logManager?.WriteDebug("disabled OK of '" + caption + "'");
            }
        }
    }
}
