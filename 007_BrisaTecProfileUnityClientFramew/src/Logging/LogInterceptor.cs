/*
 * Wraps intercepted method calls with log lines written through the log manager at one configured
 * level. Intercept reads a per-thread state, logs entry and optionally the arguments, raises the
 * log depth and starts a stopwatch, then runs the call. Its finally block stops the timer, lowers
 * the depth and writes a Stop line with or without the elapsed time. With EatException set, a
 * thrown exception is logged and swallowed. Otherwise it is rethrown and the Stop line is left
 * out.
 */
using Ninject.Extensions.Interception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.Framework.Logging {

	public class LogInterceptor : ILogInterceptor {
		private readonly ILogManager _logManager;
		private bool _timed;
		private bool _args;
		private bool _eatException;
		private bool _entryOnly;
		private MessageLevel _messageLevel;

		public bool Timed { get => _timed; set => _timed = value; }
		public bool Args { get => _args; set => _args = value; }
		public bool EatException { get => _eatException; set => _eatException = value; }
		public bool EntryOnly { get => _entryOnly; set => _entryOnly = value; }
		public MessageLevel Level { get => _messageLevel; set => _messageLevel = value; }
		/// <summary>
		/// Keyed by managed thread id, so calls on different threads do not share a stopwatch.
		/// </summary>
		private readonly Dictionary<int, LogInterceptorState> _state = new Dictionary<int, LogInterceptorState>();

		public LogInterceptor( ILogManager logManager, bool timed, bool args, bool eatException, bool entryOnly, MessageLevel messageLevel ) {
			_logManager = logManager;
			_timed = timed;
			_args = args;
			_eatException = eatException;
			_entryOnly = entryOnly;
			_messageLevel = messageLevel;
		}

		private LogInterceptorState GetState() {
			// The lock guards the shared dictionary, which can be reached from several threads at
			// once.
			lock ( this ) {
				int threadId = Thread.CurrentThread.ManagedThreadId;
				// A running stopwatch means an outer intercepted call on this thread is still in
				// progress. A fresh state replaces it, and the outer call keeps its own object in
				// its local variable.
				if ( !_state.ContainsKey( threadId ) || _state[ threadId ].Stopwatch.IsRunning ) {
					_state[ threadId ] = new LogInterceptorState();
				}

				return _state[ threadId ];
			}
		}

		public void Intercept( IInvocation invocation ) {
			LogInterceptorState state = GetState();
			try {
				OnTryBeforeInvoke( state, invocation );
				invocation.Proceed();
				OnTryAfterInvoke( invocation );
			}
			catch ( Exception ex ) {
				// Eating the exception ends the call normally, without setting a return value.
				if ( _eatException ) {
					OnException( invocation, ex );
				}
				else {
					// The flag tells OnFinally to skip the Stop line, because the exception leaves
					// the call.
					state.NonEatenExceptionRaised = true;
					throw;
				}
			}
			finally {
				OnFinally( state, invocation );
			}
		}

		protected void WriteMessage( string message, params object[] args ) {
			if ( _messageLevel == MessageLevel.Debug ) {
				_logManager.WriteDebug( string.Format( message, args ) );
			}
			else if ( _messageLevel == MessageLevel.Info ) {
				_logManager.WriteInfo( string.Format( message, args ) );
			}
			else if ( _messageLevel == MessageLevel.Fatal ) {
				_logManager.WriteFatal( string.Format( message, args ) );
			}
			else if ( _messageLevel == MessageLevel.Error ) {
				_logManager.WriteError( string.Format( message, args ) );
			}
			else if ( _messageLevel == MessageLevel.Warning ) {
				_logManager.WriteWarning( string.Format( message, args ) );
			}
			else {
				// Any level outside the five handled ones throws instead of being dropped.
				throw new Exception( "unexpected log level = " + _messageLevel );
			}
		}

		protected void OnTryBeforeInvoke( LogInterceptorState state, IInvocation invocation ) {
			if ( _entryOnly ) {
				WriteMessage( "{0}.{1}...", invocation.Request.Target.GetType().Name, invocation.Request.Method.Name );
			}
			else {
				WriteMessage( "Start {0}.{1}", invocation.Request.Target.GetType().Name, invocation.Request.Method.Name );
			}

			// Matched by the decrement in OnFinally, so nested calls are logged one level deeper.
			_logManager.Depth++;

			state.Stopwatch.Start();

			if ( _args ) {
				LogArguments( invocation );
			}
		}

		protected void OnTryAfterInvoke( IInvocation invocation ) {
		}

		protected void OnException( IInvocation invocation, Exception exception ) {
			_logManager.WriteError( string.Format( "Error {0}.{1}", invocation.Request.Target.GetType().Name, invocation.Request.Method.Name ) );
			_logManager.WriteError( exception );
		}

		protected void OnFinally( LogInterceptorState state, IInvocation invocation ) {
			state.Stopwatch.Stop();
			TimeSpan elapsed = state.Stopwatch.Elapsed;
			// Resetting leaves IsRunning false, so GetState can hand this state out again for the
			// next call on the thread.
			state.Stopwatch.Reset();
			_logManager.Depth--;

			if ( _entryOnly || state.NonEatenExceptionRaised ) {
				// The flag is cleared so a reused state does not suppress the next call's Stop
				// line.
				state.NonEatenExceptionRaised = false;
			}
			else if ( _timed ) {
				WriteMessage( "Stop {0}.{1} {2}", invocation.Request.Target.GetType().Name, invocation.Request.Method.Name, elapsed );
			}
			else {
				WriteMessage( "Stop {0}.{1}", invocation.Request.Target.GetType().Name, invocation.Request.Method.Name );
			}
		}

		private void LogArguments( IInvocation invocation ) {
			var originalNames = invocation.Request.Method.GetParameters().Select( parameterInfo => parameterInfo.Name ).ToList();

			var newArgs = invocation.Request.Arguments.Select( arg => arg == null ? "<null>" : arg.ToString() ).ToList();

			// This return comes before Max, which would throw on a method with no parameters.
			if ( newArgs.Count == 0 ) {
				return;
			}

			// Names are padded to the longest one plus three. For the names "id" and "userName",
			// every name is padded to 11 characters.
			int maxParamLength = originalNames.Max( x => x.Length ) + 3;

			for ( int i = 0, argCount = ( originalNames.Count() < newArgs.Count() ) ? originalNames.Count() : newArgs.Count(); i < argCount; i++ ) {
				string name = originalNames[ i ];
				// Any argument whose parameter name contains "password", in any letter case, is
				// logged as a mask instead of its value.
				string data = ( newArgs[ i ] != null && name != null && name.IndexOf( "password", StringComparison.OrdinalIgnoreCase ) >= 0 ) ? "xxxxx" : newArgs[ i ];

				WriteMessage( "Arg {0}: {1}", name.PadRight( maxParamLength ), data );
			}
		}
	}
}
