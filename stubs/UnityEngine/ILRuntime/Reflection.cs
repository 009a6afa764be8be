// Stand-in for ILRuntime's ILRuntime.Reflection namespace (ILRuntime is not served by any registry).
// The generated binding files import it but use none of its types (hot types are real System.Type objects
// here); this marker only makes the namespace exist in the assembly.
namespace ILRuntime.Reflection
{
    static class NamespaceMarker
    {
    }
}
