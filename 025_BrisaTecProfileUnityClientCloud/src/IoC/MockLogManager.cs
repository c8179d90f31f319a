/*
 * Implements ILogManager by doing nothing: every write, flush and level change is discarded. The
 * public Write methods each forward to one of four private Log overloads with the matching level,
 * and those overloads have empty bodies. IsEnabled still answers true for every level. Callers
 * therefore behave as if full logging were on, but nothing is recorded anywhere.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Cloud.IoC
{
   public partial class NinjectSetup
   {
      /// <summary>
      /// A caller can swap this in wherever an ILogManager is expected; no constructor arguments or
      /// setup calls are needed before use.
      /// </summary>
      internal class MockLogManager : ILogManager
      {
         #region Log Setup

         /// <summary>
         /// These three strings have private setters that this class never calls, so they always
         /// read as null.
         /// </summary>
         public string LogLevelAsString { get; private set; }
         public string LogDirectory { get; private set; }
         public string LogFileNameAndPath { get; private set; }
         /// <summary>
         /// Depth can be set from outside but nothing here reads it back.
         /// </summary>
         public int Depth { get; set; }

         /// <summary>
         /// Never assigned here, so it keeps the default LogLevel value, whatever SetLogLevel is
         /// given.
         /// </summary>
         public LogLevel LogLevel { get; private set; }

         /// <summary>
         /// The input string is ignored, so LogLevel and LogLevelAsString do not change.
         /// </summary>
         public void SetLogLevel(string logLevelString)
         {

         }

         public void Flush()
         {
         }

         #endregion

         #region Log Methods

         public void WriteFatal(Exception exception)
         {
            Log(LogLevel.Fatal, exception);
         }

         /// <summary>
         /// The message is never formatted with args, so a format string that does not match its
         /// arguments cannot throw here.
         /// </summary>
         public void WriteFatal(string message, params object[] args)
         {
            Log(LogLevel.Fatal, message, args);
         }

         public void WriteFatal(Exception exception, string message, params object[] args)
         {
            Log(LogLevel.Fatal, exception, message, args);
         }

         public void WriteError(Exception exception)
         {
            Log(LogLevel.Error, exception);
         }

         public void WriteError(string message, params object[] args)
         {
            Log(LogLevel.Error, message, args);
         }

         public void WriteError(Exception exception, string message, params object[] args)
         {
            Log(LogLevel.Error, exception, message, args);
         }

         public void WriteError(object obj)
         {
            Log(LogLevel.Error, obj);
         }

         public void WriteWarning(Exception exception)
         {
            Log(LogLevel.Warning, exception);
         }

         public void WriteWarning(string message, params object[] args)
         {
            Log(LogLevel.Warning, message, args);
         }

         public void WriteWarning(Exception exception, string message, params object[] args)
         {
            Log(LogLevel.Warning, exception, message, args);
         }

         public void WriteInfo(Exception exception)
         {
            Log(LogLevel.Info, exception);
         }

         public void WriteInfo(string message, params object[] args)
         {
            Log(LogLevel.Info, message, args);
         }

         public void WriteInfo(Exception exception, string message, params object[] args)
         {
            Log(LogLevel.Info, exception, message, args);
         }

         public void WriteInfo(object obj)
         {
            Log(LogLevel.Info, obj);
         }

         public void WriteDebug(Exception exception)
         {
            Log(LogLevel.Debug, exception);
         }

         public void WriteDebug(string message, params object[] args)
         {
            Log(LogLevel.Debug, message, args);
         }

         public void WriteDebug(Exception exception, string message, params object[] args)
         {
            Log(LogLevel.Debug, exception, message, args);
         }

         public void WriteDebug(object obj)
         {
            Log(LogLevel.Debug, obj);
         }

         /// <summary>
         /// Each private Log overload is the single sink for one shape of write call, and each body
         /// is empty, so the level, message, arguments and exception are all dropped.
         /// </summary>
         private void Log(LogLevel level, Exception exception)
         {

         }

         private void Log(LogLevel level, string message, params object[] args)
         {

         }

         private void Log(LogLevel level, Exception exception, string message, params object[] args)
         {

         }

         private void Log(LogLevel level, object obj)
         {

         }

         /// <summary>
         /// Also a no-op, like LogException below.
         /// </summary>
         public void LogMessage(LogLevel logLevel, string message)
         {

         }

         public void LogException(LogLevel logLevel, string message, Exception exception)
         {

         }

         /// <summary>
         /// Returning true for every level means code that checks IsEnabled before building an
         /// expensive message still builds it, only for the output to be dropped.
         /// </summary>
         public bool IsEnabled(LogLevel logLevel)
         {
            return true;
         }

         #endregion
      }
   }
}
