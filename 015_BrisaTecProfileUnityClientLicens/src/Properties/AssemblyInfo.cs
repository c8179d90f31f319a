using System.Runtime.CompilerServices;

// The tests build the service's kernel as Program does.
[assembly: InternalsVisibleTo("Tests")]
