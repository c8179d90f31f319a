/*
 * Declares the exception type for the registry filter component. Its internal constructor passes a
 * _ci failure to the base class, and its public constructors follow the usual Exception pattern.
 */
using System;
using System.Security.Principal;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
/// <summary>
///   Handles all errors emitted by Cbregistry.
/// </summary>
public class CBFSFilterCbregistryException : CBFSFilterException {

  public CBFSFilterCbregistryException() : base() { }
  public CBFSFilterCbregistryException(string msg) : base(msg) { }
  public CBFSFilterCbregistryException(string msg, Exception e) : base(msg, e) { }

  internal CBFSFilterCbregistryException(cbf200__P._ci e) : base(e) {}

}
}
