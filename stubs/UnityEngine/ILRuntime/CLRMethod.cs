// Stand-in for ILRuntime's CLRMethod (ILRuntime is not served by any registry). The generated redirections
// only take it as a parameter; with no interpreter nothing calls them with one, so it carries nothing.
namespace ILRuntime.CLR.Method
{
    public sealed class CLRMethod
    {
    }
}
