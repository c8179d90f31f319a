using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module {
	//NOTE: trash class, merely exists so theres an object to wrap logging around AND supply nice user facing hook method names but not merely a thin wrapper around an internal module
	internal class FilterManager : IFilterManager {
		#region Constructor

		/// <summary>
		/// A thin layer so filter calls get logging and hook names; every call goes straight to the
		/// filter module.
		/// </summary>
		public FilterManager(IFilterModule filterModule) {
			_filterModule = filterModule;
		}

		#endregion

		#region Fields

		private readonly IFilterModule _filterModule;

		#endregion

		#region Api

		#region Filter Evaluation
		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		public virtual void EvaluateAll(IList<Filter> filters) {
			// Process filters
			_filterModule.EvaluateAll( filters );
		}

		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		public virtual bool Process(Filter filter) {
			// Process filters
			return _filterModule.Process( filter );
		}
		
		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		public virtual bool ProcessTriggerLogoffAware(Filter filter) {
			// Process filters
			return _filterModule.ProcessTriggerLogoffAware( filter );
		}

		#endregion

		#region Filter Cache
		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		public virtual void SaveCache(string iniFilename) {
			// Save
			_filterModule.SaveCache( iniFilename );
		}

		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		public virtual void LoadCache(string iniFilename) {
			// Load
			_filterModule.LoadCache( iniFilename );
		}
		#endregion

		#endregion
	}
}
