/*
 * Applies per-user Outlook settings at logon by writing values under HKEY_CURRENT_USER, with key
 * paths and value encodings chosen by the installed Outlook major version. Logon first checks that
 * at least one option's filter passes. The list overload then hands each option, in list order, to
 * the module error handler as a call to the single-option overload. That overload checks the
 * filter again, reads the major version and runs one version block, in which each setting is a
 * small switch that writes only for the values it names. Some settings go as binary values into a
 * fixed subkey of every MAPI profile through modify_mapi_profile and modify_mapi_profile_Binary.
 * In versions 9 to 11 the editor value is read, changed by the message format step and then by the
 * Word editor step, so those two steps must stay in that order.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Outlook
{
    using Client.Common.Model;

    using BrisaTec.ProfileUnity.Client.Framework.Logging;
    using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
    using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

    using Microsoft.Win32;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <inheritdoc />
    internal class OutlookModule : IOutlookModule
    {
        /// <summary>
        /// Supplies the Outlook major version that ProcessLogon(Outlook) switches on. It is queried
        /// once for each option that passes its filter, not once per logon, and the number it
        /// returns also picks the "N.0" segment of every Office key path written in that block.
        /// </summary>
        private readonly IComputerInfo _computerInfo;

        /// <summary>
        /// Evaluates each option's Filter. An option can be evaluated twice in one logon: once in
        /// ShouldLogonBePerformed, which stops at the first option that passes, and again at the
        /// top of ProcessLogon(Outlook).
        /// </summary>
        private readonly IFilterModule _filterModule;

        /// <summary>
        /// Receives the start and end lines of the list pass, a debug line naming each setting
        /// before it is written, the option object itself, and one line per MAPI profile path
        /// visited by the two profile helpers.
        /// </summary>
        private readonly ILogManager _logManager;

        /// <summary>
        /// Every per-option call runs inside this handler, tagged with the Outlook module value.
        /// What happens when one option throws is therefore decided by the handler, not by this
        /// class.
        /// </summary>
        private readonly IModuleErrorHandler _moduleErrorHandler;

        /// <summary>
        /// All registry access goes through this manager, using full HKEY_CURRENT_USER path strings
        /// and RegistryView.Default. Besides reading, writing, testing and deleting keys, it turns
        /// the archive path and interval strings into byte arrays for the binary MAPI profile
        /// writes.
        /// </summary>
        private readonly IRegistryManager _regManager;

        /// <summary>
        ///     Initializes a new instance of the <see cref="OutlookModule" /> class.
        /// </summary>
        public OutlookModule(
            ILogManager logManager,
            IFilterModule filterModule,
            IModuleErrorHandler moduleErrorHandler,
            IRegistryManager regManager,
            IComputerInfo computerInfo)
        {
            // The constructor only stores the five dependencies and does not check them. A null
            // argument therefore surfaces as an exception at the first call that uses it, not
            // here.
            this._logManager = logManager;
            this._filterModule = filterModule;
            this._moduleErrorHandler = moduleErrorHandler;
            this._regManager = regManager;
            this._computerInfo = computerInfo;
        }

        /// <inheritdoc />
        public virtual void Logon(IList<Outlook> outlookOption)
        {
            // ShouldLogonBePerformed uses Any, which returns true at the first option whose filter
            // passes. An empty list, or a list where every filter fails, returns here without
            // logging or writing anything.
            if (this.ShouldLogonBePerformed(outlookOption))
            {
                // The whole list is passed on, including options whose filters fail, because
                // ProcessLogon(Outlook) repeats the filter check for each one and skips those
                // individually.
                this.ProcessLogon(outlookOption);
            }
        }

        /// <summary>
        ///     Determines whether [should logon be performed] [the specified outlook options].
        /// </summary>
        /// <param name="outlookOptions">The outlook options.</param>
        /// <returns><c>true</c> if [should logon be performed] [the specified outlook options]; otherwise, <c>false</c>.</returns>
        private bool ShouldLogonBePerformed(IEnumerable<Outlook> outlookOptions) =>
            outlookOptions.Any(
                x => this._filterModule.Process(x.Filter));

        /// <summary>
        /// Runs every option through the error handler in list order. All options write to the same
        /// HKEY_CURRENT_USER values, so when two passing options set the same value, the one later
        /// in the list decides what stays in the registry.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<Outlook> outlookOptions)
        {
            // nameof yields the bare names, so the logged text is "IOutlookModule.ProcessLogon
            // start". The interface name appears even though the method belongs to this class.
            this._logManager.WriteInfo(nameof(IOutlookModule) + "." + nameof(this.ProcessLogon) + " start");
            // Options are handled strictly by index from 0 to Count - 1, so their position in the
            // list fixes the order of the registry writes.
            for (int ctr = 0; ctr < outlookOptions.Count; ctr++)
            {
                // Copying the element into a local gives each lambda its own captured option.
                // Capturing outlookOptions[ctr] directly would capture the single loop variable
                // ctr, and a lambda run after the loop moved on would read a later index, up to
                // Count, which is past the end.
                Outlook fileLocationOption = outlookOptions[ctr];
                // The lambda's Outlook argument selects the single-option overload, so this is not
                // a recursive call on the list. The call and anything it throws go to the error
                // handler under the Outlook module identifier.
                this._moduleErrorHandler.Handle(Client.Model.Module.Outlook, () => this.ProcessLogon(fileLocationOption));
            }

            // Logged after the loop, so it appears once the error handler has returned for every
            // option.
            this._logManager.WriteInfo(nameof(IOutlookModule) + "." + nameof(this.ProcessLogon) + " end");
        }

        /// <summary>
        /// Applies one option. When its filter fails it is skipped; otherwise the block for the
        /// installed major version writes each setting in a fixed order. A setting whose option
        /// value matches none of its cases keeps whatever value the registry already holds.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ProcessLogon(Outlook outlookOption)
        {
            // Needed because Logon only checked that some option passes; this drops the individual
            // options whose filters fail, and nothing below runs for them.
            if (!this._filterModule.Process(outlookOption.Filter))
            {
                this._logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            // Logs the option object itself before any registry write, so the debug output shows
            // the input behind the writes that follow.
            this._logManager.WriteDebug(outlookOption);

            // Read per option rather than once per list. The number chooses the case below and,
            // through it, the Office version segment of each path.
            int outlookVersion = this._computerInfo.GetOutlookVersion();
            // Only 8, 9, 10, 11, 12, 14 and 15 have cases. Any other number, 13 included, matches
            // nothing, and the method returns without writing any setting.
            switch (outlookVersion)
            {
                // Version 8 keeps several settings in the MAPI profiles rather than under
                // Office\8.0: EmptyDeleted, SaveCopyToSentItems, AutoArchive and the archive
                // details go as binary values into each profile's fixed subkey. The archive path,
                // interval, prompt and expired-items values are written whatever AutoArchive is
                // set to.
                case 8:
                    {
                        // WarnDelete under Options\General is written as "0" for Disable and "1"
                        // for Enable, with DWORD kind. Any other option value writes nothing.
                        this._logManager.WriteDebug("Setting Value_Version8: WarnBeforePermDelete");
                        switch (outlookOption.WarnBeforePermDelete)
                        {
                            case OptionRuleType.Disable:
                                // Disable stores "0" for WarnDelete under the 8.0 path.
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                // Enable stores "1" for the same value.
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version8: EmptyDeleted");
                        // Never writes the byte 0x04 and Always writes 0x00 into profile value
                        // 000b0115. A weekday value is handed to EmptyDeletedItemsFolder89, which
                        // picks one of those two bytes from today's day.
                        switch (outlookOption.EmptyDeleted)
                        {
                            // Never maps to 0x04, the same byte a weekday value gets on its own
                            // day.
                            case OutlookDeleteRuleType.Never:
                                this.modify_mapi_profile_Binary(
                                    "0a0d020000000000c000000000000046",
                                    "000b0115",
                                    new byte[] { 0x04 },
                                    RegistryValueKind.Binary);
                                break;
                            // Always maps to 0x00, the same byte a weekday value gets on every
                            // other day.
                            case OutlookDeleteRuleType.Always:
                                this.modify_mapi_profile_Binary(
                                    "0a0d020000000000c000000000000046",
                                    "000b0115",
                                    new byte[] { 0x00 },
                                    RegistryValueKind.Binary);
                                break;
                            case OutlookDeleteRuleType.OnMonday:
                            case OutlookDeleteRuleType.OnTuesday:
                            case OutlookDeleteRuleType.OnWednesday:
                            case OutlookDeleteRuleType.OnThursday:
                            case OutlookDeleteRuleType.OnFriday:
                            case OutlookDeleteRuleType.OnSaturday:
                            case OutlookDeleteRuleType.OnSunday:
                                // All seven weekday values share this call. The chosen weekday
                                // travels as the argument and is compared with the current day
                                // inside the helper.
                                this.EmptyDeletedItemsFolder89(outlookOption.EmptyDeleted);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version8: SaveCopyToSentItems");
                        // In version 8 this is profile binary value 000b0142: Enable writes 0x04
                        // and Disable writes 0x00, the same byte pair the version 8 AutoArchive,
                        // prompt and expired-items settings use.
                        switch (outlookOption.SaveCopyToSentItems)
                        {
                            case OptionRuleType.Disable:
                                this.modify_mapi_profile_Binary(
                                    "0a0d020000000000c000000000000046",
                                    "000b0142",
                                    new byte[] { 0x00 },
                                    RegistryValueKind.Binary);
                                break;
                            case OptionRuleType.Enable:
                                this.modify_mapi_profile_Binary(
                                    "0a0d020000000000c000000000000046",
                                    "000b0142",
                                    new byte[] { 0x04 },
                                    RegistryValueKind.Binary);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version8: AutoSaveUnsent");
                        // SAVE_MIN holds the autosave interval. Disable stores "0" directly, while
                        // Enable stores the interval only if it passes the range check.
                        switch (outlookOption.AutoSaveUnsent)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\General",
                                    @"SAVE_MIN",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                // The interval must be 1 to 99 minutes. With Enable and an
                                // interval of 0, a negative number or 100 and above, nothing is
                                // written and an earlier SAVE_MIN stays in place.
                                if (outlookOption.AutoSaveUnsentIntervalInMinutes > 0
                                    && outlookOption.AutoSaveUnsentIntervalInMinutes <= 99)
                                {
                                    // The interval is written as its decimal string with DWORD
                                    // kind, e.g. 15 becomes "15".
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\General",
                                        @"SAVE_MIN",
                                        outlookOption.AutoSaveUnsentIntervalInMinutes.ToString(),
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version8: MessageFormat");
                        // EditorPreference under Options\Mail: PlainText writes "0", RichText "2",
                        // and Html the integer 65536, which is 0x0001_0000, the same number later
                        // versions write for Html. Any other format leaves the value as it was
                        // until the UseWordAsEditor step may write it.
                        switch (outlookOption.MessageFormat)
                        {
                            case OutlookMessageFormatType.PlainText:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.RichText:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    "2",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            // 65536 is passed as an integer, while the other two cases pass
                            // strings.
                            case OutlookMessageFormatType.Html:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    65536,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version8: UseWordAsEditor");
                        // Runs after the MessageFormat step because both of its branches can write
                        // EditorPreference again, and the last write is the one left in the
                        // registry.
                        switch (outlookOption.UseWordAsEditor)
                        {
                            case OptionRuleType.Disable:
                                // Disable first removes the whole Word OutlookEditor key tree,
                                // then restores a non-Word EditorPreference below.
                                this._regManager.DeleteSubKeyTree(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Word\Options\OutlookEditor",
                                    RegistryView.Default);
                                // The restore only runs when the Options\Mail key exists;
                                // otherwise only the delete above takes effect for this setting.
                                if (this._regManager.HasKey(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\Mail",
                                    RegistryView.Default))
                                {
                                    // Maps the format again so the restored value matches the
                                    // MessageFormat step. PlainText gives "0" and Html gives
                                    // 65536, while RichText and any unset or other format fall to
                                    // the default "2".
                                    switch (outlookOption.MessageFormat)
                                    {
                                        case OutlookMessageFormatType.PlainText:
                                            this._regManager.SetValue(
                                                @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\Mail",
                                                @"EditorPreference",
                                                "0",
                                                RegistryValueKind.DWord,
                                                RegistryView.Default);
                                            break;
                                        case OutlookMessageFormatType.Html:
                                            this._regManager.SetValue(
                                                @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\Mail",
                                                @"EditorPreference",
                                                65536,
                                                RegistryValueKind.DWord,
                                                RegistryView.Default);
                                            break;
                                        // The default branch covers RichText and every format not
                                        // named, so a Disable with no format chosen still leaves
                                        // "2".
                                        default:
                                            this._regManager.SetValue(
                                                @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\Mail",
                                                @"EditorPreference",
                                                "2",
                                                RegistryValueKind.DWord,
                                                RegistryView.Default);
                                            break;
                                    }
                                }

                                break;
                            case OptionRuleType.Enable:
                                // Enable sets the OutlookEditor key's default value, named by
                                // string.Empty, to the string "1".
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Word\Options\OutlookEditor",
                                    string.Empty,
                                    "1",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                // Then EditorPreference is set to "1", replacing whatever the
                                // MessageFormat step wrote for this version.
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version8: PromptForProfile");
                        // PickLogonProfile sits under Exchange\Client\Options, a path without any
                        // Office version in it, and is written as a String value "0" or "1". Every
                        // version block writes it the same way.
                        switch (outlookOption.PromptForProfile)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "0",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "1",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version8: AutoArchive");
                        // AutoArchive itself is profile binary value 000b0320: Enable writes 0x04
                        // and Disable writes 0x00. In version 8, the archive settings after this
                        // switch do not depend on it.
                        switch (outlookOption.AutoArchive)
                        {
                            case OptionRuleType.Disable:
                                this.modify_mapi_profile_Binary(
                                    "0a0d020000000000c000000000000046",
                                    "000b0320",
                                    new byte[] { 0x00 },
                                    RegistryValueKind.Binary);
                                break;
                            case OptionRuleType.Enable:
                                this.modify_mapi_profile_Binary(
                                    "0a0d020000000000c000000000000046",
                                    "000b0320",
                                    new byte[] { 0x04 },
                                    RegistryValueKind.Binary);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version8: AutoArchiveFullPath");
                        // A null or empty path writes nothing, so each profile keeps its earlier
                        // archive path.
                        if (!string.IsNullOrEmpty(outlookOption.AutoArchiveFullPath))
                        {
                            // The path is written twice into each profile's fixed subkey: as a
                            // string to value 001e0324 here, and as bytes to value 001f0324 right
                            // after.
                            this.modify_mapi_profile(
                                "0a0d020000000000c000000000000046",
                                "001e0324",
                                outlookOption.AutoArchiveFullPath,
                                RegistryValueKind.String);
                            // The byte form comes from the manager's StringToByteArray. The same
                            // conversion produces the interval bytes below.
                            this.modify_mapi_profile_Binary(
                                "0a0d020000000000c000000000000046",
                                "001f0324",
                                this._regManager.StringToByteArray(outlookOption.AutoArchiveFullPath),
                                RegistryValueKind.Binary);
                        }

                        this._logManager.WriteDebug("Setting Value_Version8: AutoArchiveIntervalInDays");
                        // Only 1 to 60 days are written; 0, negatives and anything above 60 leave
                        // the stored interval unchanged.
                        if (outlookOption.AutoArchiveIntervalInDays > 0 && outlookOption.AutoArchiveIntervalInDays <= 60
                        )
                        {
                            // The day count is concatenated with "000000" before conversion, e.g.
                            // 14 gives "14000000" and 7 gives "7000000".
                            this.modify_mapi_profile_Binary(
                                "0a0d020000000000c000000000000046",
                                "00030323",
                                this._regManager.StringToByteArray(outlookOption.AutoArchiveIntervalInDays + "000000"),
                                RegistryValueKind.Binary);
                        }

                        this._logManager.WriteDebug("Setting Value_Version8: PromptBeforeAutoArchive");
                        // This setting is a bool, so one of the two bytes is always written to
                        // value 000b0321: true gives 0x04, false gives 0x00.
                        if (outlookOption.PromptBeforeAutoArchive)
                        {
                            this.modify_mapi_profile_Binary(
                                "0a0d020000000000c000000000000046",
                                "000b0321",
                                new byte[] { 0x04 },
                                RegistryValueKind.Binary);
                        }
                        else
                        {
                            this.modify_mapi_profile_Binary(
                                "0a0d020000000000c000000000000046",
                                "000b0321",
                                new byte[] { 0x00 },
                                RegistryValueKind.Binary);
                        }

                        this._logManager.WriteDebug("Setting Value_Version8: DeleteExpiredItems");
                        // Also always written, to value 000b0322: true gives 0x04, false gives
                        // 0x00.
                        if (outlookOption.DeleteExpiredItems)
                        {
                            this.modify_mapi_profile_Binary(
                                "0a0d020000000000c000000000000046",
                                "000b0322",
                                new byte[] { 0x04 },
                                RegistryValueKind.Binary);
                        }
                        else
                        {
                            this.modify_mapi_profile_Binary(
                                "0a0d020000000000c000000000000046",
                                "000b0322",
                                new byte[] { 0x00 },
                                RegistryValueKind.Binary);
                        }
                    }

                    break;
                // Version 9 moves SaveCopyToSentItems and AutoArchive into DWORDs under
                // Office\9.0\Outlook\Preferences. It also builds EditorPreference from the stored
                // value so its low bit survives a format change. EmptyDeleted still uses the
                // profile byte, as in version 8.
                case 9:
                    {
                        this._logManager.WriteDebug("Setting Value_Version9: WarnBeforePermDelete");
                        // Same WarnDelete mapping as version 8, under the 9.0 path.
                        switch (outlookOption.WarnBeforePermDelete)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version9: EmptyDeleted");
                        // Same as version 8: profile value 000b0115 and the same weekday helper,
                        // EmptyDeletedItemsFolder89, whose writes carry no Office version in their
                        // paths.
                        switch (outlookOption.EmptyDeleted)
                        {
                            case OutlookDeleteRuleType.Never:
                                this.modify_mapi_profile_Binary(
                                    "0a0d020000000000c000000000000046",
                                    "000b0115",
                                    new byte[] { 0x04 },
                                    RegistryValueKind.Binary);
                                break;
                            case OutlookDeleteRuleType.Always:
                                this.modify_mapi_profile_Binary(
                                    "0a0d020000000000c000000000000046",
                                    "000b0115",
                                    new byte[] { 0x00 },
                                    RegistryValueKind.Binary);
                                break;
                            case OutlookDeleteRuleType.OnMonday:
                            case OutlookDeleteRuleType.OnTuesday:
                            case OutlookDeleteRuleType.OnWednesday:
                            case OutlookDeleteRuleType.OnThursday:
                            case OutlookDeleteRuleType.OnFriday:
                            case OutlookDeleteRuleType.OnSaturday:
                            case OutlookDeleteRuleType.OnSunday:
                                this.EmptyDeletedItemsFolder89(outlookOption.EmptyDeleted);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version9: SaveCopyToSentItems");
                        // SaveSent under Preferences: Disable "0", Enable "1". This replaces the
                        // profile byte version 8 uses.
                        switch (outlookOption.SaveCopyToSentItems)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version9: AutoSaveUnsent");
                        // Version 9 still uses SAVE_MIN under Options\General, with the same 1 to
                        // 99 minute range on Enable.
                        switch (outlookOption.AutoSaveUnsent)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Options\General",
                                    @"SAVE_MIN",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                if (outlookOption.AutoSaveUnsentIntervalInMinutes > 0
                                    && outlookOption.AutoSaveUnsentIntervalInMinutes <= 99)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Options\General",
                                        @"SAVE_MIN",
                                        outlookOption.AutoSaveUnsentIntervalInMinutes.ToString(),
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }

                        // Starts as null so the check below can tell "no stored value" apart from
                        // any stored number, including 0.
                        uint? editorPreferenceValue = null;
                        // The value is read only when it exists, so GetValue is never asked for a
                        // missing name here.
                        if (this._regManager.HasValue(
                            @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Options\Mail",
                            @"EditorPreference",
                            RegistryView.Default))
                        {
                            // Convert.ToUInt32 turns the stored object into an unsigned number for
                            // the bit masks below.
                            editorPreferenceValue = Convert.ToUInt32(
                                    this._regManager.GetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Options\Mail",
                                        @"EditorPreference",
                                        RegistryView.Default));
                        }

                        if (editorPreferenceValue is null)
                        {
                            // With nothing stored, 0x0003_0002 is the starting value. Its low bit
                            // is 0, so flatPart becomes 0.
                            editorPreferenceValue = 0x00030002U;
                        }

                        // flatPart keeps only bit 0, so it is always 0 or 1: a stored 0x0002_0001
                        // gives 1, the default 0x0003_0002 gives 0. The format cases below carry
                        // this bit into the new value.
                        uint flatPart = (Convert.ToUInt32(editorPreferenceValue) & 0x0001U);

                        this._logManager.WriteDebug("Setting Value_Version9: MessageFormat");
                        // For the three named formats, the upper part selects the format and bit 0
                        // is carried over. For any other format, editorPreferenceValue keeps the
                        // stored or default value, and the UseWordAsEditor step works from that.
                        switch (outlookOption.MessageFormat)
                        {
                            case OutlookMessageFormatType.PlainText:
                                // PlainText is 0x0002_0000 OR the carried bit, e.g. flatPart 1
                                // gives 0x0002_0001.
                                editorPreferenceValue = 0x00020000U | Convert.ToUInt32(flatPart);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.RichText:
                                // RichText does not OR the bit: a clear bit gives 0x0003_0002 and
                                // a set bit gives 0x0003_0001. Because flatPart is only ever 0 or
                                // 1, one of the two branches always runs.
                                if (flatPart == 0)
                                {
                                    editorPreferenceValue = 0x0003_0002U;
                                }
                                else if (flatPart == 1)
                                {
                                    editorPreferenceValue = 0x0003_0001U;
                                }

                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.Html:
                                // Html is 0x0001_0000 OR the bit. With flatPart 0 that is
                                // 0x0001_0000, the 65536 that the version 8 and version 12 to 15
                                // blocks write directly.
                                editorPreferenceValue = 0x00010000U | Convert.ToUInt32(flatPart);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version9: UseWordAsEditor");
                        // Works on editorPreferenceValue as the MessageFormat step left it, so it
                        // must stay after that step. The mask 0x000F_0000 reads the format nibble,
                        // and the low part is replaced.
                        switch (outlookOption.UseWordAsEditor)
                        {
                            case OptionRuleType.Disable:
                                // Disable keeps the format and clears the low part: nibble 1 gives
                                // 0x0001_0000, nibble 2 gives 0x0002_0000, nibble 3 gives
                                // 0x0003_0002. Any other nibble, such as 0, is written back
                                // unchanged.
                                if ((editorPreferenceValue & 0x000F_0000U) == 0x0001_0000U)
                                {
                                    editorPreferenceValue = 0x0001_0000U;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0002_0000U)
                                {
                                    editorPreferenceValue = 0x0002_0000U;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0003_0000U)
                                {
                                    editorPreferenceValue = 0x0003_0002U;
                                }

                                // Written even when no branch matched, which just stores again the
                                // value read or computed above.
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                // Enable sets the low part to 1: nibble 1 gives 0x0001_0001, 2
                                // gives 0x0002_0001, 3 gives 0x0003_0001. Example: with nothing
                                // stored and PlainText chosen, 0x0003_0002 becomes 0x0002_0000 in
                                // the format step and 0x0002_0001 here.
                                if ((editorPreferenceValue & 0x000F_0000U) == 0x0001_0000U)
                                {
                                    editorPreferenceValue = 0x0001_0001;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0002_0000U)
                                {
                                    editorPreferenceValue = 0x0002_0001U;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0003_0000U)
                                {
                                    editorPreferenceValue = 0x0003_0001U;
                                }

                                // A second EditorPreference write in the same run, so this value
                                // replaces the one the MessageFormat step stored.
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version9: PromptForProfile");
                        // The same version-independent PickLogonProfile write as in version 8.
                        switch (outlookOption.PromptForProfile)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "0",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "1",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version9: AutoArchive");
                        // DoAging under Preferences turns archiving on or off. Unlike version 8,
                        // the path, interval, prompt and expired-items settings are written only
                        // in the Enable branch.
                        switch (outlookOption.AutoArchive)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Preferences",
                                    @"DoAging",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                // Enable stores DoAging "1" before the dependent archive settings
                                // below.
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Preferences",
                                    @"DoAging",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                // Version 9 still writes the path in both profile forms, string
                                // 001e0324 and bytes 001f0324; a null or empty path writes
                                // neither.
                                if (!string.IsNullOrEmpty(outlookOption.AutoArchiveFullPath))
                                {
                                    this.modify_mapi_profile(
                                        "0a0d020000000000c000000000000046",
                                        "001e0324",
                                        outlookOption.AutoArchiveFullPath,
                                        RegistryValueKind.String);
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "001f0324",
                                        this._regManager.StringToByteArray(outlookOption.AutoArchiveFullPath),
                                        RegistryValueKind.Binary);
                                }

                                // Here the interval goes to the EveryDays DWORD as the plain day
                                // count, still limited to 1 to 60, rather than the padded byte
                                // form version 8 uses.
                                if (outlookOption.AutoArchiveIntervalInDays > 0
                                    && outlookOption.AutoArchiveIntervalInDays <= 60)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Preferences",
                                        @"EveryDays",
                                        outlookOption.AutoArchiveIntervalInDays,
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                // Within the Enable branch PromptForAging is always written: "1"
                                // for true, "0" for false.
                                if (outlookOption.PromptBeforeAutoArchive)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                // DeleteExpired is likewise always written within the Enable
                                // branch, "1" or "0".
                                if (outlookOption.DeleteExpiredItems)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\9.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }
                    }

                    break;
                // Version 10 moves EmptyDeleted to the EmptyTrash DWORD, adds AutoFormatPlainText,
                // moves the autosave interval to AutosaveTime under Common\MailSettings, writes
                // UseWordMail next to EditorPreference, and sets ArchiveOld when archiving is
                // enabled.
                case 10:
                    {
                        this._logManager.WriteDebug("Setting Value_Version10: WarnBeforePermDelete");
                        // WarnDelete under the 10.0 path: "0" for Disable, "1" for Enable.
                        switch (outlookOption.WarnBeforePermDelete)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version10: EmptyDeleted");
                        // EmptyTrash: Never writes "1" and Always writes "0". A weekday value goes
                        // to EmptyDeletedItemsFolder10, which writes one of those two strings to
                        // the same 10.0 value.
                        switch (outlookOption.EmptyDeleted)
                        {
                            case OutlookDeleteRuleType.Never:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                    @"EmptyTrash",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookDeleteRuleType.Always:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                    @"EmptyTrash",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookDeleteRuleType.OnMonday:
                            case OutlookDeleteRuleType.OnTuesday:
                            case OutlookDeleteRuleType.OnWednesday:
                            case OutlookDeleteRuleType.OnThursday:
                            case OutlookDeleteRuleType.OnFriday:
                            case OutlookDeleteRuleType.OnSaturday:
                            case OutlookDeleteRuleType.OnSunday:
                                // The weekday helper is version-specific from here on, because
                                // each one writes its own Office path.
                                this.EmptyDeletedItemsFolder10(outlookOption.EmptyDeleted);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version10: RemoveExtraLinesInPlain");
                        // AutoFormatPlainText under Options\Mail appears from version 10 on:
                        // Disable "0", Enable "1".
                        switch (outlookOption.RemoveExtraLinesInPlain)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\Mail",
                                    @"AutoFormatPlainText",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\Mail",
                                    @"AutoFormatPlainText",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version10: SaveCopyToSentItems");
                        // SaveSent under Preferences, the same mapping as version 9.
                        switch (outlookOption.SaveCopyToSentItems)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version10: AutoSaveUnsent");
                        // From version 10 on AutosaveTime replaces SAVE_MIN. Disable stores "0",
                        // and Enable still requires 1 to 99 minutes.
                        switch (outlookOption.AutoSaveUnsent)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Common\MailSettings",
                                    @"AutosaveTime",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                if (outlookOption.AutoSaveUnsentIntervalInMinutes > 0
                                    && outlookOption.AutoSaveUnsentIntervalInMinutes <= 99)
                                {
                                    // Decimal string of the minutes, e.g. 30 becomes "30".
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Common\MailSettings",
                                        @"AutosaveTime",
                                        outlookOption.AutoSaveUnsentIntervalInMinutes.ToString(),
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }

                        // The same read-modify-write of EditorPreference as version 9, under the
                        // 10.0 path and with the same 0x0003_0002 default.
                        uint? editorPreferenceValue = null;
                        if (this._regManager.HasValue(
                            @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\Mail",
                            @"EditorPreference",
                            RegistryView.Default))
                        {
                            editorPreferenceValue = Convert.ToUInt32(
                                    this._regManager.GetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\Mail",
                                        @"EditorPreference",
                                        RegistryView.Default));
                        }

                        if (editorPreferenceValue is null)
                        {
                            editorPreferenceValue = 0x00030002U;
                        }

                        // Bit 0 of the stored or default value, 0 or 1.
                        uint flatPart = (Convert.ToUInt32(editorPreferenceValue) & 0x0001U);

                        this._logManager.WriteDebug("Setting Value_Version10: MessageFormat");
                        // Same three format cases as version 9. The value written here may be
                        // replaced by the UseWordAsEditor step.
                        switch (outlookOption.MessageFormat)
                        {
                            case OutlookMessageFormatType.PlainText:
                                editorPreferenceValue = 0x00020000U | Convert.ToUInt32(flatPart);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.RichText:
                                // RichText again gives 0x0003_0002 or 0x0003_0001, depending on
                                // the carried bit.
                                if (flatPart == 0)
                                {
                                    editorPreferenceValue = 0x0003_0002U;
                                }
                                else if (flatPart == 1)
                                {
                                    editorPreferenceValue = 0x0003_0001U;
                                }

                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.Html:
                                editorPreferenceValue = 0x00010000U | Convert.ToUInt32(flatPart);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version10: UseWordAsEditor");
                        // Same nibble mapping as version 9, followed by UseWordMail: "0" when
                        // disabled, "1" when enabled. EditorPreference is always written first.
                        switch (outlookOption.UseWordAsEditor)
                        {
                            case OptionRuleType.Disable:
                                if ((editorPreferenceValue & 0x000F_0000U) == 0x0001_0000U)
                                {
                                    editorPreferenceValue = 0x0001_0000U;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0002_0000U)
                                {
                                    editorPreferenceValue = 0x0002_0000U;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0003_0000U)
                                {
                                    editorPreferenceValue = 0x0003_0002U;
                                }

                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                // UseWordMail "0" is stored after the cleared EditorPreference.
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\Mail",
                                    @"UseWordMail",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                if ((editorPreferenceValue & 0x000F_0000U) == 0x0001_0000U)
                                {
                                    editorPreferenceValue = 0x0001_0001;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0002_0000U)
                                {
                                    editorPreferenceValue = 0x0002_0001U;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0003_0000U)
                                {
                                    editorPreferenceValue = 0x0003_0001U;
                                }

                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                // UseWordMail "1" is stored after the EditorPreference with its
                                // low part set to 1.
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Options\Mail",
                                    @"UseWordMail",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version10: PromptForProfile");
                        // Shared PickLogonProfile write, unchanged for this version.
                        switch (outlookOption.PromptForProfile)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "0",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "1",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version10: AutoArchive");
                        // Enable also sets ArchiveOld to "1" right after DoAging. Disable writes
                        // only DoAging "0" and leaves ArchiveOld and the other archive values as
                        // they were.
                        switch (outlookOption.AutoArchive)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                    @"DoAging",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                    @"DoAging",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                    @"ArchiveOld",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                // Version 10 is the last block that writes the string form
                                // 001e0324 of the archive path as well as the byte form.
                                if (!string.IsNullOrEmpty(outlookOption.AutoArchiveFullPath))
                                {
                                    this.modify_mapi_profile(
                                        "0a0d020000000000c000000000000046",
                                        "001e0324",
                                        outlookOption.AutoArchiveFullPath,
                                        RegistryValueKind.String);
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "001f0324",
                                        this._regManager.StringToByteArray(outlookOption.AutoArchiveFullPath),
                                        RegistryValueKind.Binary);
                                }

                                // EveryDays gets the plain day count, 1 to 60.
                                if (outlookOption.AutoArchiveIntervalInDays > 0
                                    && outlookOption.AutoArchiveIntervalInDays <= 60)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                        @"EveryDays",
                                        outlookOption.AutoArchiveIntervalInDays,
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                // PromptForAging "1" or "0" under the 10.0 path, with no profile
                                // write yet.
                                if (outlookOption.PromptBeforeAutoArchive)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                // DeleteExpired "1" or "0".
                                if (outlookOption.DeleteExpiredItems)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }
                    }

                    break;
                // Version 11 matches version 10 except in the archive settings: the path is
                // written only in byte form to 001f0324, and the prompt choice also goes to
                // profile value 000b0412.
                case 11:
                    {
                        this._logManager.WriteDebug("Setting Value_Version11: WarnBeforePermDelete");
                        // WarnDelete, 11.0 path.
                        switch (outlookOption.WarnBeforePermDelete)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version11: EmptyDeleted");
                        // EmptyTrash for 11.0. Never gives "1", Always gives "0", and weekday
                        // values go to EmptyDeletedItemsFolder11.
                        switch (outlookOption.EmptyDeleted)
                        {
                            case OutlookDeleteRuleType.Never:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                    @"EmptyTrash",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookDeleteRuleType.Always:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                    @"EmptyTrash",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookDeleteRuleType.OnMonday:
                            case OutlookDeleteRuleType.OnTuesday:
                            case OutlookDeleteRuleType.OnWednesday:
                            case OutlookDeleteRuleType.OnThursday:
                            case OutlookDeleteRuleType.OnFriday:
                            case OutlookDeleteRuleType.OnSaturday:
                            case OutlookDeleteRuleType.OnSunday:
                                this.EmptyDeletedItemsFolder11(outlookOption.EmptyDeleted);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version11: RemoveExtraLinesInPlain");
                        // AutoFormatPlainText for 11.0, "0" or "1".
                        switch (outlookOption.RemoveExtraLinesInPlain)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\Mail",
                                    @"AutoFormatPlainText",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\Mail",
                                    @"AutoFormatPlainText",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version11: SaveCopyToSentItems");
                        // SaveSent for 11.0, "0" or "1".
                        switch (outlookOption.SaveCopyToSentItems)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version11: AutoSaveUnsent");
                        // AutosaveTime under Common\MailSettings for 11.0, 1 to 99 minutes on
                        // Enable.
                        switch (outlookOption.AutoSaveUnsent)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Common\MailSettings",
                                    @"AutosaveTime",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                if (outlookOption.AutoSaveUnsentIntervalInMinutes > 0
                                    && outlookOption.AutoSaveUnsentIntervalInMinutes <= 99)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Common\MailSettings",
                                        @"AutosaveTime",
                                        outlookOption.AutoSaveUnsentIntervalInMinutes.ToString(),
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }

                        // EditorPreference read under 11.0, with the same default and bit handling
                        // as versions 9 and 10.
                        uint? editorPreferenceValue = null;
                        if (this._regManager.HasValue(
                            @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\Mail",
                            @"EditorPreference",
                            RegistryView.Default))
                        {
                            editorPreferenceValue = Convert.ToUInt32(
                                    this._regManager.GetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\Mail",
                                        @"EditorPreference",
                                        RegistryView.Default));
                        }

                        if (editorPreferenceValue is null)
                        {
                            editorPreferenceValue = 0x00030002U;
                        }

                        // flatPart, 0 or 1.
                        uint flatPart = (Convert.ToUInt32(editorPreferenceValue) & 0x0001U);

                        this._logManager.WriteDebug("Setting Value_Version11: MessageFormat");
                        // Same format mapping, e.g. a stored 0x0001_0001 with PlainText chosen
                        // gives 0x0002_0001.
                        switch (outlookOption.MessageFormat)
                        {
                            case OutlookMessageFormatType.PlainText:
                                editorPreferenceValue = 0x00020000U | Convert.ToUInt32(flatPart);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.RichText:
                                if (flatPart == 0)
                                {
                                    editorPreferenceValue = 0x0003_0002U;
                                }
                                else if (flatPart == 1)
                                {
                                    editorPreferenceValue = 0x0003_0001U;
                                }

                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.Html:
                                editorPreferenceValue = 0x00010000U | Convert.ToUInt32(flatPart);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version11: UseWordAsEditor");
                        // Same nibble mapping and UseWordMail write as version 10.
                        switch (outlookOption.UseWordAsEditor)
                        {
                            case OptionRuleType.Disable:
                                if ((editorPreferenceValue & 0x000F_0000U) == 0x0001_0000U)
                                {
                                    editorPreferenceValue = 0x0001_0000U;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0002_0000U)
                                {
                                    editorPreferenceValue = 0x0002_0000U;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0003_0000U)
                                {
                                    editorPreferenceValue = 0x0003_0002U;
                                }

                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\Mail",
                                    @"UseWordMail",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                // Example: a stored 0x0001_0000 with an unmatched format keeps
                                // that value through the format step, so Enable here gives
                                // 0x0001_0001.
                                if ((editorPreferenceValue & 0x000F_0000U) == 0x0001_0000U)
                                {
                                    editorPreferenceValue = 0x0001_0001;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0002_0000U)
                                {
                                    editorPreferenceValue = 0x0002_0001U;
                                }
                                else if ((editorPreferenceValue & 0x000F_0000U) == 0x0003_0000U)
                                {
                                    editorPreferenceValue = 0x0003_0001U;
                                }

                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    editorPreferenceValue,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Options\Mail",
                                    @"UseWordMail",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version11: PromptForProfile");
                        // Shared PickLogonProfile write.
                        switch (outlookOption.PromptForProfile)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "0",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "1",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version11: AutoArchive");
                        // Enable sets DoAging and ArchiveOld to "1"; Disable writes only DoAging
                        // "0".
                        switch (outlookOption.AutoArchive)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                    @"DoAging",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                    @"DoAging",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                    @"ArchiveOld",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                // From version 11 on only the byte form, value 001f0324, is
                                // written for the path.
                                if (!string.IsNullOrEmpty(outlookOption.AutoArchiveFullPath))
                                {
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "001f0324",
                                        this._regManager.StringToByteArray(outlookOption.AutoArchiveFullPath),
                                        RegistryValueKind.Binary);
                                }

                                // EveryDays, 1 to 60.
                                if (outlookOption.AutoArchiveIntervalInDays > 0
                                    && outlookOption.AutoArchiveIntervalInDays <= 60)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                        @"EveryDays",
                                        outlookOption.AutoArchiveIntervalInDays,
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                // The prompt choice goes to two places: PromptForAging under
                                // Preferences, and profile binary 000b0412 with 0x04 for true and
                                // 0x00 for false.
                                if (outlookOption.PromptBeforeAutoArchive)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "000b0412",
                                        new byte[] { 0x04 },
                                        RegistryValueKind.Binary);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "000b0412",
                                        new byte[] { 0x00 },
                                        RegistryValueKind.Binary);
                                }

                                // DeleteExpired "1" or "0" under the 11.0 path.
                                if (outlookOption.DeleteExpiredItems)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }
                    }

                    break;
                // Version 12 has no EditorPreference read and no UseWordAsEditor step:
                // MessageFormat writes fixed numbers, and the UseWordAsEditor option is not used
                // in this block. The remaining settings match version 11.
                case 12:
                    {
                        this._logManager.WriteDebug("Setting Value_Version12: WarnBeforePermDelete");
                        // WarnDelete, 12.0 path.
                        switch (outlookOption.WarnBeforePermDelete)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version12: EmptyDeleted");
                        // EmptyTrash for 12.0, with weekday values going to
                        // EmptyDeletedItemsFolder12.
                        switch (outlookOption.EmptyDeleted)
                        {
                            case OutlookDeleteRuleType.Never:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                    @"EmptyTrash",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookDeleteRuleType.Always:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                    @"EmptyTrash",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookDeleteRuleType.OnMonday:
                            case OutlookDeleteRuleType.OnTuesday:
                            case OutlookDeleteRuleType.OnWednesday:
                            case OutlookDeleteRuleType.OnThursday:
                            case OutlookDeleteRuleType.OnFriday:
                            case OutlookDeleteRuleType.OnSaturday:
                            case OutlookDeleteRuleType.OnSunday:
                                this.EmptyDeletedItemsFolder12(outlookOption.EmptyDeleted);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version12: RemoveExtraLinesInPlain");
                        // AutoFormatPlainText for 12.0.
                        switch (outlookOption.RemoveExtraLinesInPlain)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Options\Mail",
                                    @"AutoFormatPlainText",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Options\Mail",
                                    @"AutoFormatPlainText",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version12: SaveCopyToSentItems");
                        // SaveSent for 12.0.
                        switch (outlookOption.SaveCopyToSentItems)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version12: AutoSaveUnsent");
                        // AutosaveTime for 12.0, 1 to 99 minutes on Enable.
                        switch (outlookOption.AutoSaveUnsent)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Common\MailSettings",
                                    @"AutosaveTime",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                if (outlookOption.AutoSaveUnsentIntervalInMinutes > 0
                                    && outlookOption.AutoSaveUnsentIntervalInMinutes <= 99)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Common\MailSettings",
                                        @"AutosaveTime",
                                        outlookOption.AutoSaveUnsentIntervalInMinutes.ToString(),
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version12: MessageFormat");
                        // Fixed values: 131072 is 0x0002_0000, 196610 is 0x0003_0002 and 65536 is
                        // 0x0001_0000, the numbers versions 9 to 11 produce when the carried bit
                        // is 0. Nothing is read first, so a previously set low bit is replaced.
                        switch (outlookOption.MessageFormat)
                        {
                            case OutlookMessageFormatType.PlainText:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    131072,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.RichText:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    196610,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.Html:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    65536,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version12: PromptForProfile");
                        // Shared PickLogonProfile write.
                        switch (outlookOption.PromptForProfile)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "0",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "1",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version12: AutoArchive");
                        // Same AutoArchive handling as version 11, under 12.0.
                        switch (outlookOption.AutoArchive)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                    @"DoAging",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                    @"DoAging",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                    @"ArchiveOld",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                // Byte form only, value 001f0324.
                                if (!string.IsNullOrEmpty(outlookOption.AutoArchiveFullPath))
                                {
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "001f0324",
                                        this._regManager.StringToByteArray(outlookOption.AutoArchiveFullPath),
                                        RegistryValueKind.Binary);
                                }

                                // EveryDays, 1 to 60.
                                if (outlookOption.AutoArchiveIntervalInDays > 0
                                    && outlookOption.AutoArchiveIntervalInDays <= 60)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                        @"EveryDays",
                                        outlookOption.AutoArchiveIntervalInDays,
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                // PromptForAging plus profile value 000b0412, as in version 11.
                                if (outlookOption.PromptBeforeAutoArchive)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "000b0412",
                                        new byte[] { 0x04 },
                                        RegistryValueKind.Binary);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "000b0412",
                                        new byte[] { 0x00 },
                                        RegistryValueKind.Binary);
                                }

                                // DeleteExpired "1" or "0".
                                if (outlookOption.DeleteExpiredItems)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }
                    }

                    break;
                // Version 14 is the version 12 block with 14.0 in every Office path. The MAPI
                // profile writes and the fixed EditorPreference numbers are the same.
                case 14:
                    {
                        this._logManager.WriteDebug("Setting Value_Version14: WarnBeforePermDelete");
                        // WarnDelete, 14.0 path.
                        switch (outlookOption.WarnBeforePermDelete)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version14: EmptyDeleted");
                        // EmptyTrash for 14.0, weekday values going to EmptyDeletedItemsFolder14.
                        switch (outlookOption.EmptyDeleted)
                        {
                            case OutlookDeleteRuleType.Never:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                    @"EmptyTrash",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookDeleteRuleType.Always:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                    @"EmptyTrash",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookDeleteRuleType.OnMonday:
                            case OutlookDeleteRuleType.OnTuesday:
                            case OutlookDeleteRuleType.OnWednesday:
                            case OutlookDeleteRuleType.OnThursday:
                            case OutlookDeleteRuleType.OnFriday:
                            case OutlookDeleteRuleType.OnSaturday:
                            case OutlookDeleteRuleType.OnSunday:
                                this.EmptyDeletedItemsFolder14(outlookOption.EmptyDeleted);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version14: RemoveExtraLinesInPlain");
                        // AutoFormatPlainText for 14.0.
                        switch (outlookOption.RemoveExtraLinesInPlain)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Options\Mail",
                                    @"AutoFormatPlainText",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Options\Mail",
                                    @"AutoFormatPlainText",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version14: SaveCopyToSentItems");
                        // SaveSent for 14.0.
                        switch (outlookOption.SaveCopyToSentItems)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version14: AutoSaveUnsent");
                        // AutosaveTime for 14.0; an Enable outside 1 to 99 minutes writes nothing.
                        switch (outlookOption.AutoSaveUnsent)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Common\MailSettings",
                                    @"AutosaveTime",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                if (outlookOption.AutoSaveUnsentIntervalInMinutes > 0
                                    && outlookOption.AutoSaveUnsentIntervalInMinutes <= 99)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Common\MailSettings",
                                        @"AutosaveTime",
                                        outlookOption.AutoSaveUnsentIntervalInMinutes.ToString(),
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version14: MessageFormat");
                        // Same fixed numbers as version 12: 131072 plain, 196610 rich, 65536 HTML.
                        switch (outlookOption.MessageFormat)
                        {
                            case OutlookMessageFormatType.PlainText:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    131072,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.RichText:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    196610,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.Html:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    65536,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version14: PromptForProfile");
                        // Shared PickLogonProfile write.
                        switch (outlookOption.PromptForProfile)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "0",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "1",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version14: AutoArchive");
                        // DoAging, plus ArchiveOld on Enable, under 14.0.
                        switch (outlookOption.AutoArchive)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                    @"DoAging",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                    @"DoAging",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                    @"ArchiveOld",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                // Archive path in byte form only.
                                if (!string.IsNullOrEmpty(outlookOption.AutoArchiveFullPath))
                                {
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "001f0324",
                                        this._regManager.StringToByteArray(outlookOption.AutoArchiveFullPath),
                                        RegistryValueKind.Binary);
                                }

                                // EveryDays, 1 to 60.
                                if (outlookOption.AutoArchiveIntervalInDays > 0
                                    && outlookOption.AutoArchiveIntervalInDays <= 60)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                        @"EveryDays",
                                        outlookOption.AutoArchiveIntervalInDays,
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                // PromptForAging and profile value 000b0412 together.
                                if (outlookOption.PromptBeforeAutoArchive)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "000b0412",
                                        new byte[] { 0x04 },
                                        RegistryValueKind.Binary);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "000b0412",
                                        new byte[] { 0x00 },
                                        RegistryValueKind.Binary);
                                }

                                // DeleteExpired "1" or "0".
                                if (outlookOption.DeleteExpiredItems)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }
                    }

                    break;
                // Version 15 mirrors version 12 again, using 15.0 paths and
                // EmptyDeletedItemsFolder15.
                case 15:
                    {
                        this._logManager.WriteDebug("Setting Value_Version15: WarnBeforePermDelete");
                        // WarnDelete, 15.0 path.
                        switch (outlookOption.WarnBeforePermDelete)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Options\General",
                                    @"WarnDelete",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version15: EmptyDeleted");
                        // EmptyTrash for 15.0; Never "1", Always "0", weekday values delegated.
                        switch (outlookOption.EmptyDeleted)
                        {
                            case OutlookDeleteRuleType.Never:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                    @"EmptyTrash",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookDeleteRuleType.Always:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                    @"EmptyTrash",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookDeleteRuleType.OnMonday:
                            case OutlookDeleteRuleType.OnTuesday:
                            case OutlookDeleteRuleType.OnWednesday:
                            case OutlookDeleteRuleType.OnThursday:
                            case OutlookDeleteRuleType.OnFriday:
                            case OutlookDeleteRuleType.OnSaturday:
                            case OutlookDeleteRuleType.OnSunday:
                                this.EmptyDeletedItemsFolder15(outlookOption.EmptyDeleted);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version15: RemoveExtraLinesInPlain");
                        // AutoFormatPlainText for 15.0.
                        switch (outlookOption.RemoveExtraLinesInPlain)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Options\Mail",
                                    @"AutoFormatPlainText",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Options\Mail",
                                    @"AutoFormatPlainText",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version15: SaveCopyToSentItems");
                        // SaveSent for 15.0.
                        switch (outlookOption.SaveCopyToSentItems)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                    @"SaveSent",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version15: AutoSaveUnsent");
                        // AutosaveTime for 15.0, same range rule.
                        switch (outlookOption.AutoSaveUnsent)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Common\MailSettings",
                                    @"AutosaveTime",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                if (outlookOption.AutoSaveUnsentIntervalInMinutes > 0
                                    && outlookOption.AutoSaveUnsentIntervalInMinutes <= 99)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Common\MailSettings",
                                        @"AutosaveTime",
                                        outlookOption.AutoSaveUnsentIntervalInMinutes.ToString(),
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version15: MessageFormat");
                        // Same fixed EditorPreference numbers as versions 12 and 14.
                        switch (outlookOption.MessageFormat)
                        {
                            case OutlookMessageFormatType.PlainText:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    131072,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.RichText:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    196610,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OutlookMessageFormatType.Html:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Options\Mail",
                                    @"EditorPreference",
                                    65536,
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version15: PromptForProfile");
                        // Shared PickLogonProfile write.
                        switch (outlookOption.PromptForProfile)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "0",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options",
                                    @"PickLogonProfile",
                                    "1",
                                    RegistryValueKind.String,
                                    RegistryView.Default);
                                break;
                        }

                        this._logManager.WriteDebug("Setting Value_Version15: AutoArchive");
                        // DoAging, plus ArchiveOld on Enable, under 15.0.
                        switch (outlookOption.AutoArchive)
                        {
                            case OptionRuleType.Disable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                    @"DoAging",
                                    "0",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                break;
                            case OptionRuleType.Enable:
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                    @"DoAging",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                this._regManager.SetValue(
                                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                    @"ArchiveOld",
                                    "1",
                                    RegistryValueKind.DWord,
                                    RegistryView.Default);
                                // Archive path in byte form only.
                                if (!string.IsNullOrEmpty(outlookOption.AutoArchiveFullPath))
                                {
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "001f0324",
                                        this._regManager.StringToByteArray(outlookOption.AutoArchiveFullPath),
                                        RegistryValueKind.Binary);
                                }

                                // EveryDays, 1 to 60.
                                if (outlookOption.AutoArchiveIntervalInDays > 0
                                    && outlookOption.AutoArchiveIntervalInDays <= 60)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                        @"EveryDays",
                                        outlookOption.AutoArchiveIntervalInDays,
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                // PromptForAging and profile value 000b0412.
                                if (outlookOption.PromptBeforeAutoArchive)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "000b0412",
                                        new byte[] { 0x04 },
                                        RegistryValueKind.Binary);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                        @"PromptForAging",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                    this.modify_mapi_profile_Binary(
                                        "0a0d020000000000c000000000000046",
                                        "000b0412",
                                        new byte[] { 0x00 },
                                        RegistryValueKind.Binary);
                                }

                                // DeleteExpired "1" or "0".
                                if (outlookOption.DeleteExpiredItems)
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "1",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }
                                else
                                {
                                    this._regManager.SetValue(
                                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                                        @"DeleteExpired",
                                        "0",
                                        RegistryValueKind.DWord,
                                        RegistryView.Default);
                                }

                                break;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Writes one named string value into the subkey named by key under each MAPI profile in
        /// Windows Messaging Subsystem\Profiles. Profiles are the direct subkeys of the root. A
        /// profile that lacks that subkey is skipped, so this never adds the subkey, and with no
        /// Profiles root nothing happens.
        /// </summary>
        private void modify_mapi_profile(string key, string value, string data, RegistryValueKind type)
        {
            const string root = @"HKEY_CURRENT_USER\Software\Microsoft\Windows Messaging Subsystem\Profiles";
            if (this._regManager.HasKey(root, RegistryView.Default))
            {
                // Each subkey name is taken as one profile. The names are read once, before any
                // write.
                string[] subKeys = this._regManager.GetSubKeys(root, RegistryView.Default);
                foreach (string subKey in subKeys)
                {
                    // For a profile named "Default" the path is {root}\Default\{key}.
                    string fullPath = $"{root}\\{subKey}\\{key}";
                    this._logManager.WriteDebug("modify_mapi_profile: " + fullPath);
                    // Only existing keys are written, so one call can reach zero, one or many
                    // profiles.
                    if (this._regManager.HasKey(fullPath, RegistryView.Default))
                    {
                        // data is a string here, and every caller passes RegistryValueKind.String
                        // as the kind.
                        this._regManager.SetValue(fullPath, value, data, type, RegistryView.Default);
                    }
                }
            }
        }

        /// <summary>
        /// Same profile walk as modify_mapi_profile, but takes a byte array. Every single-byte
        /// setting and the converted archive path and interval go through it, with
        /// RegistryValueKind.Binary.
        /// </summary>
        private void modify_mapi_profile_Binary(string key, string value, byte[] data, RegistryValueKind type)
        {
            const string root = @"HKEY_CURRENT_USER\Software\Microsoft\Windows Messaging Subsystem\Profiles";
            if (this._regManager.HasKey(root, RegistryView.Default))
            {
                string[] subKeys = this._regManager.GetSubKeys(root, RegistryView.Default);
                foreach (string subKey in subKeys)
                {
                    // Same path construction, one debug line per profile visited.
                    string fullPath = $"{root}\\{subKey}\\{key}";
                    this._logManager.WriteDebug("modify_mapi_profile_Binary: " + fullPath);
                    // Profiles without the subkey are left untouched.
                    if (this._regManager.HasKey(fullPath, RegistryView.Default))
                    {
                        this._regManager.SetValue(fullPath, value, data, type, RegistryView.Default);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the EmptyDeleted byte for a weekday value in versions 8 and 9: on the chosen day it
        /// writes 0x04, the byte Never uses, and on any other day 0x00, the byte Always uses.
        /// </summary>
        private void EmptyDeletedItemsFolder89(OutlookDeleteRuleType day)
        {
            // Enum ToString gives the member name, and DayOfWeek gives the English day name
            // whatever the culture, so "OnMonday".Contains("Monday") is true only on a Monday.
            // Local time at the moment of the run decides the value written.
            if (day.ToString().Contains(DateTime.Now.DayOfWeek.ToString()))
            {
                this.modify_mapi_profile_Binary(
                    "0a0d020000000000c000000000000046",
                    "000b0115",
                    new byte[] { 0x04 },
                    RegistryValueKind.Binary);
            }
            else
            {
                this.modify_mapi_profile_Binary(
                    "0a0d020000000000c000000000000046",
                    "000b0115",
                    new byte[] { 0x00 },
                    RegistryValueKind.Binary);
            }
        }

        /// <summary>
        /// Version 10 counterpart, writing EmptyTrash under 10.0: "1" on the chosen day, as Never
        /// does, "0" on other days, as Always does.
        /// </summary>
        private void EmptyDeletedItemsFolder10(OutlookDeleteRuleType day)
        {
            // Example: OnFriday on a Friday writes "1"; the same option on a Saturday writes "0".
            if (day.ToString().Contains(DateTime.Now.DayOfWeek.ToString()))
            {
                this._regManager.SetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                    @"EmptyTrash",
                    "1",
                    RegistryValueKind.DWord,
                    RegistryView.Default);
            }
            else
            {
                this._regManager.SetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Preferences",
                    @"EmptyTrash",
                    "0",
                    RegistryValueKind.DWord,
                    RegistryView.Default);
            }
        }

        /// <summary>
        /// Version 11 counterpart under 11.0, same day rule.
        /// </summary>
        private void EmptyDeletedItemsFolder11(OutlookDeleteRuleType day)
        {
            // Matches the member name against today's English day name.
            if (day.ToString().Contains(DateTime.Now.DayOfWeek.ToString()))
            {
                this._regManager.SetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                    @"EmptyTrash",
                    "1",
                    RegistryValueKind.DWord,
                    RegistryView.Default);
            }
            else
            {
                this._regManager.SetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Outlook\Preferences",
                    @"EmptyTrash",
                    "0",
                    RegistryValueKind.DWord,
                    RegistryView.Default);
            }
        }

        /// <summary>
        /// Version 12 counterpart under 12.0.
        /// </summary>
        private void EmptyDeletedItemsFolder12(OutlookDeleteRuleType day)
        {
            // True only when the option names today's day.
            if (day.ToString().Contains(DateTime.Now.DayOfWeek.ToString()))
            {
                this._regManager.SetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                    @"EmptyTrash",
                    "1",
                    RegistryValueKind.DWord,
                    RegistryView.Default);
            }
            else
            {
                this._regManager.SetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Outlook\Preferences",
                    @"EmptyTrash",
                    "0",
                    RegistryValueKind.DWord,
                    RegistryView.Default);
            }
        }

        /// <summary>
        /// Version 14 counterpart under 14.0.
        /// </summary>
        private void EmptyDeletedItemsFolder14(OutlookDeleteRuleType day)
        {
            // Same day comparison as the other helpers.
            if (day.ToString().Contains(DateTime.Now.DayOfWeek.ToString()))
            {
                this._regManager.SetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                    @"EmptyTrash",
                    "1",
                    RegistryValueKind.DWord,
                    RegistryView.Default);
            }
            else
            {
                this._regManager.SetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Outlook\Preferences",
                    @"EmptyTrash",
                    "0",
                    RegistryValueKind.DWord,
                    RegistryView.Default);
            }
        }

        /// <summary>
        /// Version 15 counterpart under 15.0.
        /// </summary>
        private void EmptyDeletedItemsFolder15(OutlookDeleteRuleType day)
        {
            // "1" on the named day, "0" on every other day.
            if (day.ToString().Contains(DateTime.Now.DayOfWeek.ToString()))
            {
                this._regManager.SetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                    @"EmptyTrash",
                    "1",
                    RegistryValueKind.DWord,
                    RegistryView.Default);
            }
            else
            {
                this._regManager.SetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Preferences",
                    @"EmptyTrash",
                    "0",
                    RegistryValueKind.DWord,
                    RegistryView.Default);
            }
        }
    }
}
