using System.Runtime.CompilerServices;

// The test assembly reaches the repositories that only an outside caller of the library would use.
[assembly: InternalsVisibleTo("GalroVex.Tests")]
