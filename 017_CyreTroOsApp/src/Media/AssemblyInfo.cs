using System.Runtime.CompilerServices;

// The tests drive internal classes (StandardPlaylistWriter) directly.
[assembly: InternalsVisibleTo("Tests")]
[assembly: InternalsVisibleTo("Devices")]
