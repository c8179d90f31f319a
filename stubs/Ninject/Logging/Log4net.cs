// Stand-in for Ninject.Extensions.Logging and Ninject.Extensions.Logging.Log4net: an ILogger
// injected into a class logs through the log4net logger named after that class.
using System;
using Ninject.Activation;
using Ninject.Modules;

namespace Ninject.Extensions.Logging
{
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }
}

namespace Ninject.Extensions.Logging.Log4net
{
    public class Log4NetModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ILogger>().ToProvider<Log4NetLoggerProvider>();
        }
    }

    /// <summary>Names the logger after the class whose constructor takes it.</summary>
    public class Log4NetLoggerProvider : Provider<ILogger>
    {
        protected override ILogger CreateInstance(IContext context)
        {
            var target = context.Request.Target;
            var type = target != null ? target.Member.DeclaringType : context.Request.Service;
            return new Log4NetLogger(type);
        }
    }

    public class Log4NetLogger : ILogger
    {
        private readonly log4net.ILog _log;

        public Log4NetLogger(Type type)
        {
            _log = log4net.LogManager.GetLogger(type);
        }

        public void Debug(string message)
        {
            _log.Debug(message);
        }

        public void Info(string message)
        {
            _log.Info(message);
        }

        public void Warn(string message)
        {
            _log.Warn(message);
        }

        public void Error(string message)
        {
            _log.Error(message);
        }
    }
}
