using System.Runtime.CompilerServices;

// The server's tests reach its node manager and user checks in-process; the alarm tests apply a
// threshold as the tag build would (AlarmContext), from behind the points where that build stops.
[assembly: InternalsVisibleTo("Server.Tests")]
[assembly: InternalsVisibleTo("Alarms.Tests")]
