/*
 * Decides at logon which configured message boxes to show. Logon first checks whether any box's
 * filter passes. ProcessLogon then hands each box to the module error handler, which runs the
 * per-box overload. That overload checks the filter again and reads the current time once. It asks
 * the schedule manager whether both the schedule and the frequency allow a run, shows the box
 * through IMessageBoxShow, and then writes a tracking entry unless the frequency is EveryLogon.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Module.Common;
using MessageBoxModel = BrisaTec.ProfileUnity.Client.Common.Model.MessageBox;
using ModuleType = BrisaTec.ProfileUnity.Client.Model.Module;

#endregion

namespace BrisaTec.ProfileUnity.Client.Module.MessageBox
{
	/// <summary>
	/// Configures a MessageBox to be displayed to the user.
	/// </summary>
	internal class MessageBoxModule : IMessageBoxModule
	{
		private readonly IDateTimeNowProvider _dateTimeNowProvider;
		private readonly IFilterModule _filterModule;

		private readonly ILogManager _logManager;
		private readonly IMessageBoxShow _messageBoxShow;
		private readonly IModuleErrorHandler _moduleErrorHandler;
		private readonly IScheduleManager _scheduleManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageBoxModule" /> class.
		/// </summary>
		/// <param name="logManager">The log manager implementation.</param>
		/// <param name="filterModule">The filter processing implementation.</param>
		/// <param name="moduleErrorHandler">Module Error Handler.</param>
		/// <param name="messageBoxShow">The message box show implementation.</param>
		/// <param name="dateTimeNowProvider">The date time now provider.</param>
		/// <param name="scheduleManager">The schedule manager.</param>
		public MessageBoxModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler,
			IMessageBoxShow messageBoxShow, IDateTimeNowProvider dateTimeNowProvider, IScheduleManager scheduleManager)
		{
			_logManager = logManager;
			_filterModule = filterModule;
			_moduleErrorHandler = moduleErrorHandler;
			_messageBoxShow = messageBoxShow;
			_dateTimeNowProvider = dateTimeNowProvider;
			_scheduleManager = scheduleManager;
		}

		#region "Logon"

		/// <summary>
		/// Processes logging-on.
		/// </summary>
		/// <param name="messageBoxes">The message box.</param>
		public virtual void Logon(IList<MessageBoxModel> messageBoxes)
		{
			// An empty list, or one where no box's filter passes, skips processing entirely; a
			// null list would throw inside Any.
			if (ShouldLogonBePerformed(messageBoxes))
			{
				ProcessLogon(messageBoxes);
			}
		}

		bool ShouldLogonBePerformed(IEnumerable<MessageBoxModel> messageBoxes)
		{
			// Any stops at the first passing filter, and each filter is evaluated again per box in
			// ProcessLogon, so Process can run twice for the same filter.
			return messageBoxes.Any(x => _filterModule.Process(x.Filter));
		}

		[Log(Level = MessageLevel.Debug)]
		protected virtual void ProcessLogon(IList<MessageBoxModel> messageBoxes)
		{
			// Each box goes through Handle on its own, tagged with the MessageBoxes module type; a
			// foreach variable is fresh per iteration, so each lambda sees its own box.
			foreach (MessageBoxModel box in messageBoxes)
				_moduleErrorHandler.Handle(ModuleType.MessageBoxes,
					() => { ProcessLogon(box); });
		}

		[Log(Args = true)]
		protected virtual void ProcessLogon(MessageBoxModel messageBox)
		{
			// The outer Any only proves that one box passes, so each box's filter is checked here
			// again, and boxes that fail are skipped with a debug line.
			if (!_filterModule.Process(messageBox.Filter))
			{
				_logManager.WriteDebug("Filter == false, will not process");
				return;
			}

			// Read once, so the schedule check, the frequency check and the tracking write all use
			// the same instant.
			DateTime nowDateTime = _dateTimeNowProvider.Now;

			_logManager.WriteDebug("Filespec     : " + messageBox.WindowTitle);
			_logManager.WriteDebug("Arguments    : " + messageBox.Message);
			_logManager.WriteDebug($"Timing       : {messageBox.Style}");
			_logManager.WriteDebug($"RunAsync     : {messageBox.Timeout}");
			_logManager.WriteDebug($"Schedule     : {messageBox.Schedule}");
			_logManager.WriteDebug($"DayOfWeek    : {messageBox.DayOfWeek}");
			_logManager.WriteDebug($"DayOfMonth   : {messageBox.DayOfMonth}");
			// SpecificDate is nullable; when it is null, the ?. yields null and only the label is
			// logged. Both dates use a fixed month/day/year pattern with en-US culture, so the log
			// text does not depend on the machine culture.
			_logManager.WriteDebug("SpecificDate : " +
			                       messageBox.SpecificDate?.ToString("MM/dd/yyyy", new CultureInfo("en-US")));
			_logManager.WriteDebug("nowDateTime  : " + nowDateTime.ToString("MM/dd/yyyy", new CultureInfo("en-US")));
			_logManager.WriteDebug($"Frequency    : {messageBox.Frequency}");
			_logManager.WriteDebug("Uid          : " + messageBox.Uid);
			_logManager.WriteDebug("TrackingPath : " + messageBox.TrackingPath);

			// Both checks run before the decision, so FrequencySaysRun is called even when the
			// schedule already says no.
			bool scheduleSaysRun = _scheduleManager.ScheduleSaysRun(messageBox.Schedule, messageBox.DayOfWeek,
				messageBox.DayOfMonth, messageBox.SpecificDate, nowDateTime);
			bool frequencySaysRun = _scheduleManager.FrequencySaysRun(messageBox.Frequency,
				messageBox.TrackingPath, messageBox.Uid, nowDateTime);

			// Both must be true; for example, a schedule match with frequency false only logs both
			// flags and shows nothing.
			if (scheduleSaysRun && frequencySaysRun)
			{
				_logManager.WriteDebug("scheduleSaysRun == true, frequencySaysRun == true, showing message box...");

				_messageBoxShow.Show(messageBox);

				// The tracking entry is written only after Show returns, and never for EveryLogon;
				// it reuses the Uid, path and time that were passed to FrequencySaysRun.
				if (messageBox.Frequency != RunTimeFrequencyType.EveryLogon)
					_scheduleManager.WriteTrackingFile(messageBox.Frequency, messageBox.TrackingPath, messageBox.Uid,
						nowDateTime);
			}
			else
			{
				_logManager.WriteDebug(
					$"scheduleSaysRun == {scheduleSaysRun}, frequencySaysRun == {frequencySaysRun}, will not show message box");
			}
		}

		#endregion
	}
}
