/*
 * Serializable settings for one save and restore entry: an action flag, once and force switches,
 * isolation and VSS flags, rule-application switches, paths, an Id and Uid pair, and a referenced
 * PortabilityRuleset. No constructor creates that ruleset, so a fresh instance has it null, and
 * both Clone and Print then throw NullReferenceException because each reaches into it.
 */
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    using System;

    [Serializable]
    public class PortabilitySetting
    {
        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual PortabilityActionFlag Action { get; set; }

        public virtual bool ProcessActionPostLogin { get; set; }

        public virtual string Id { get; set; }

        public virtual bool SaveOnce { get; set; }

        public virtual bool RestoreOnce { get; set; }

        public virtual PortabilityRuleset PortabilityRuleset { get; set; }

        public virtual bool ApplyRegistryRules { get; set; }

        public virtual bool IsolateSubkeys { get; set; }

        public virtual bool UseVss { get; set; }

        public virtual bool IsolateSubdirectories { get; set; }

        public virtual bool ApplyFilesystemRules { get; set; }

        public virtual bool ApplyFilesystemRulesToLocalOnly { get; set; }

        public virtual string SavePath { get; set; }

        public virtual string RestoreOnceTrackingPath { get; set; }

        public virtual string Uid { get; set; }

        public virtual bool ForceSave { get; set; }

        public virtual bool ForceRestore { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Copies all 18 properties. The ruleset is deep-copied through its own Clone, but Filter
        /// is a class instance assigned by reference, so source and copy share one Filter and a
        /// change to its rules shows in both. A property added to this class must also be added
        /// here, or copies silently get its default value.
        /// </summary>
        public PortabilitySetting Clone()
        {
            var clone = new PortabilitySetting
            {
                Filter = Filter,
                Action = Action,
                ProcessActionPostLogin = ProcessActionPostLogin,
                Id = this.Id,
                SaveOnce = this.SaveOnce,
                RestoreOnce = RestoreOnce,
                PortabilityRuleset = this.PortabilityRuleset.Clone(),
                ApplyRegistryRules = ApplyRegistryRules,
                IsolateSubkeys = IsolateSubkeys,
                UseVss = UseVss,
                IsolateSubdirectories = IsolateSubdirectories,
                ApplyFilesystemRules = ApplyFilesystemRules,
                ApplyFilesystemRulesToLocalOnly = ApplyFilesystemRulesToLocalOnly,
                SavePath = SavePath,
                RestoreOnceTrackingPath = this.RestoreOnceTrackingPath,
                ForceSave = ForceSave,
                ForceRestore = ForceRestore,
                Uid = this.Uid
            };

            return clone;
        }

        public string Print()
        {
            // The first line joins Id, Action, Uid and SavePath with single spaces, null values
            // printing as empty; the ruleset text already ends with a newline and AppendLine adds
            // another, so the result ends in a blank line.
            var builder = new StringBuilder();
            builder.AppendLine($"{Id} {Action} {Uid} {SavePath}");
            builder.AppendLine(this.PortabilityRuleset.Print());
            return builder.ToString();
        }

        #endregion
    }
}
