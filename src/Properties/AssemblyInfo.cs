using System.Reflection;
using System.Runtime.CompilerServices;

// Kept equal to FormMain's Version constant; FormMain_Load parses the product version with
// new Version(...).
[assembly: AssemblyVersion("1.1.0.2")]
[assembly: AssemblyFileVersion("1.1.0.2")]
[assembly: InternalsVisibleTo("AppTestConsole.Tests")]

namespace AppTestConsole.Properties
{
}
