using System.Runtime.CompilerServices;

// The server's tests reach its node manager and user checks in-process.
[assembly: InternalsVisibleTo("Server.Tests")]
