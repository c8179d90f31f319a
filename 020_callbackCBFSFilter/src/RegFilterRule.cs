/*
 * Wraps an internal RegFilterRuleData object as a public, read-only view of one registry filter
 * rule. Its three getters, AccessFlags, ControlFlags and Mask, each read the data object directly
 * and rethrow any CoreException as a CBFSFilterException, so only the public exception type
 * escapes. Instances come from inside the assembly, for example from RegFilterRuleList as it hands
 * out elements, and Unwrap returns the stored data object to that list. Clone copies through
 * CloneData, and Dispose releases the data object, after which the wrapper should not be used.
 */
using callback.CBFSFilter;
using callback.CBFSFilter.Internal;
using System;
using System.ComponentModel;

namespace callback.CBFSFilter
{
    /// <summary>
    /// Represents a RegFilter rule.
    /// </summary>
    public class RegFilterRule : ICloneable, IDisposable, IEventList
    {
        /// <summary>
        /// Data object behind all three getters; Dispose sets it to null.
        /// </summary>
        private RegFilterRuleData obj;
        internal RegFilterRule(RegFilterRuleData obj)
        {
            this.obj = obj;
        }
        /// <summary>
        /// Returns the same object given to the constructor, letting the list store and compare
        /// data objects rather than wrappers.
        /// </summary>
        internal RegFilterRuleData Unwrap()
        {
           return obj;
        }
        /// <summary>
        /// Access mask used to set DesiredAccess value for a specified mask.
        /// </summary>
        [DefaultValue(0)]
        public int AccessFlags
        {
            get
            {
                try
                {
                    return this.obj.GetAccessFlags();
                }
                catch (CoreException e)
                {
                    throw new CBFSFilterException(e);
                }
            }
        }
        /// <summary>
        /// RegFilter control flags. This is a bitwise OR-ed combination of flags (default: 0).
        /// </summary>
        [DefaultValue(0)]
        public long ControlFlags
        {
            get
            {
                try
                {
                    // ControlFlags is a long, unlike the int AccessFlags, so any bits the data
                    // object reports above the low 32 reach the caller unchanged.
                    return this.obj.GetControlFlags();
                }
                catch (CoreException e)
                {
                    throw new CBFSFilterException(e);
                }
            }
        }
        /// <summary>
        /// Glob match rule (for example: "\recurse\*.txt").
        /// </summary>
        [DefaultValue("")]
        public string Mask
        {
            get
            {
                try
                {
                    return this.obj.GetMask();
                }
                catch (CoreException e)
                {
                    throw new CBFSFilterException(e);
                }
            }
        }


        #region IDisposable implementation
        public void Dispose()
        {
            // Calls Dispose on the data object only when it implements IDisposable, and always
            // clears the field, so calling Dispose again has no effect.
            if (obj != null) 
              if (obj is IDisposable)
                  ((IDisposable)obj).Dispose();
            obj = null;
        }
        #endregion // IDisposable region

        #region ICloneable implementation
        public object Clone()
        {
            // CloneData's result is cast to RegFilterRuleData and placed in a new wrapper; the
            // cast fails if another type comes back.
            return new RegFilterRule((RegFilterRuleData)obj.CloneData());
        }
        #endregion // ICloneable implementation

        [EditorBrowsable(EditorBrowsableState.Never)]
        public string[] GetDescriptiveProps()
        {
            // When the data object does not implement IEventList, an empty array is returned
            // instead of null.
            if (obj is IEventList)
            {
                return ((IEventList)obj).GetDescriptiveProps();
            }
            return new string[0];
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GetShouldSerialize()
        {
            // The type test short-circuits to false, so no cast is tried when IEventList is
            // absent.
            return (obj is IEventList) && ((IEventList)obj).GetShouldSerialize();
        }
    }
}
