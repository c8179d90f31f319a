/*
 * Marks a class or method for Ninject interception and builds a LogInterceptor for each proxied
 * target, configured from the attribute's properties. CreateInterceptor takes the log manager from
 * the first instance field of exact type ILogManager on the target or its base classes. It asks
 * the kernel for one only when no such field is found.
 */
using System;
using System.Reflection;
using Ninject;
using Ninject.Extensions.Interception;
using Ninject.Extensions.Interception.Attributes;
using Ninject.Extensions.Interception.Request;

namespace BrisaTec.ProfileUnity.Client.Framework.Logging
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class LogAttribute : InterceptAttribute
    {
        /// <summary>
        /// These defaults hold unless the usage sets them, e.g. [Log(Args = true)] still has Timed
        /// true and Level Debug.
        /// </summary>
        public LogAttribute()
        {
            Timed = true;
            Args = false;
            EatException = false;
            EntryOnly = false;
            Level = MessageLevel.Debug;
        }

        public bool Timed { get; set; }

        public bool Args { get; set; }

        public bool EatException { get; set; }

        public bool EntryOnly { get; set; }

        public MessageLevel Level { get; set; }

        public override IInterceptor CreateInterceptor(IProxyRequest request)
        {
            // fields are all defined as internal so use reflection
            FieldInfo field = FindField(request.Target.GetType(), typeof(ILogManager));
            ILogManager logManager;
            if (field != null)
            {
                logManager = (ILogManager)field.GetValue(request.Target);
            }
            else
            {
                logManager = request.Context.Kernel.Get<ILogManager>();
            }
            return new LogInterceptor(logManager, Timed, Args, EatException, EntryOnly, Level);
        }

        private static FieldInfo FindField(Type onType, Type ofType)
        {
            // Matching uses exact type equality, so a field declared as an implementing class is
            // not found. The search walks up BaseType and returns null once the base is null.
            foreach (FieldInfo fieldInfo in onType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (fieldInfo.FieldType == ofType)
                {
                    return fieldInfo;
                }
            }
            // not found, look at base class
            Type baseType = onType.BaseType;
            return baseType != null ? FindField(baseType, ofType) : null;
        }
    }
}
