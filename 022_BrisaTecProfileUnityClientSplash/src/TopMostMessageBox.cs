/*
 * Shows a message box whose owner is a throwaway 1x1 form made topmost, so the dialog is raised
 * above other windows. The two shorter overloads supply an empty title or OK buttons and delegate
 * to the full overload. The full overload creates, shows and disposes the owner form around the
 * modal call.
 */
using System.Windows.Forms;
using System.Drawing;
namespace BrisaTec.ProfileUnity.Client.Splash
{
    public static class TopMostMessageBox
    {
        public static DialogResult Show(string message)
        {
            return Show(message, string.Empty, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK);
        }

        public static DialogResult Show(
                string message, string title,
                MessageBoxButtons buttons)
        {
            Form topmostForm = new Form()
            {
                Size = new Size(1, 1),
                StartPosition = FormStartPosition.Manual
            };
            var rect = SystemInformation.VirtualScreen;
            // The owner's position is derived from the virtual screen's bottom and right edges,
            // each plus 10 pixels.
            topmostForm.Location = new Point(rect.Bottom + 10,
                rect.Right + 10);
            topmostForm.Show();
            topmostForm.Focus();
            topmostForm.BringToFront();
            topmostForm.TopMost = true;
            var result = MessageBox.Show(topmostForm, message, title,
                buttons);
            // Runs only after the modal MessageBox.Show has returned, so the owner outlives the
            // dialog.
            topmostForm.Dispose();

            return result;
        }
    }
}
