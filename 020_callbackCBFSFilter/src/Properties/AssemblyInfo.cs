using System.Runtime.CompilerServices;

// The Cbfilter component (here its stand-in in stubs/Cbfilter) fills the event args' internal fields.
[assembly: InternalsVisibleTo("Cbfilter")]
