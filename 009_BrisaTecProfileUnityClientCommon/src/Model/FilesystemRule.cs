/*
 * Serializable rule of an operation, a folder selector and a path, with a copy and a one-line text
 * form.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    [Serializable]
    public class FilesystemRule
    {
        #region Properties

        public virtual RuleOperationType Operation { get; set; }

        public virtual FilesystemFolderType Folder { get; set; }

        public virtual string Path { get; set; }
        
        /// <summary>
        /// Enums are values and the string is immutable, so the copy shares nothing mutable.
        /// </summary>
        public FilesystemRule Clone()
        {
            var clone = new FilesystemRule
            {
                Operation = Operation,
                Folder = Folder,
                Path = Path
            };

            return clone;
        }

        public string Print()
        {
            // Six leading spaces nest the line under the ruleset's headers; null Path prints
            // empty.
            return $"      {Operation} {Folder} {Path}";
        }

        #endregion
    }
}
