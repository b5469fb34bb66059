using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Web.Tests")]
