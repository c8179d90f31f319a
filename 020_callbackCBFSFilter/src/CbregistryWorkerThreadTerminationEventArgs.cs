/*
 * Event arguments with no public members, holding only an internal Charset string.
 */
using System;

namespace callback.CBFSFilter {
public class CbregistryWorkerThreadTerminationEventArgs : EventArgs {
	internal string Charset;

	public CbregistryWorkerThreadTerminationEventArgs() {
	}

} // CbregistryWorkerThreadTerminationEventArgs
} // callback.CBFSFilter
