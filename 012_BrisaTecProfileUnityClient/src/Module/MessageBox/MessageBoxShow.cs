/*
 * Maps a message box model's style to a Windows Forms icon and shows the message through
 * AutoClosingMessageBox, with an OK button and the model's timeout multiplied by 1000.
 */
using System.Windows.Forms;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using MessageBoxModel = BrisaTec.ProfileUnity.Client.Common.Model.MessageBox;

namespace BrisaTec.ProfileUnity.Client.Module.MessageBox
{
	internal class MessageBoxShow : IMessageBoxShow
	{
		private readonly ILogManager _logManager;

		public MessageBoxShow(ILogManager logManager)
		{
			_logManager = logManager;
		}

		public void Show(MessageBoxModel message)
		{
			// The scaled value is written back into the model, so the caller's object changes; for
			// example, 30 becomes 30000, and a second call on the same object would scale it
			// again.
			message.Timeout = message.Timeout * 1000;

			MessageBoxIcon messageBoxIcon;
			switch (message.Style)
			{
				case MessageBoxStyleType.Error:
					messageBoxIcon = MessageBoxIcon.Error;
					break;
				case MessageBoxStyleType.Informational:
					messageBoxIcon = MessageBoxIcon.Information;
					break;
				case MessageBoxStyleType.Warning:
					messageBoxIcon = MessageBoxIcon.Warning;
					break;
				// Any style other than the three above shows no icon.
				default:
					messageBoxIcon = MessageBoxIcon.None;
					break;
			}

			AutoClosingMessageBox.Show(message.Message, message.WindowTitle, MessageBoxButtons.OK, messageBoxIcon,
				message.Timeout, _logManager);
		}
	}
}
