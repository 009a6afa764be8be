// Stand-in for ILRuntime's UncheckedList (ILRuntime is not served by any registry): the managed stack
// that holds the objects of StackObject slots; an ordinary list here.
namespace ILRuntime.Other
{
    public class UncheckedList<T> : System.Collections.Generic.List<T>
    {
    }
}
