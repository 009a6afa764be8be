// Stand-in for ILRuntime's DelegateManager (ILRuntime is not served by any registry). Hot code is real .NET
// code here, so its delegates need no wrapping; the registrations are kept as the game makes them.
using System;
using System.Collections.Generic;

namespace ILRuntime.Runtime.Enviorment
{
    public class DelegateManager
    {
        readonly List<Type> methodDelegates = new List<Type>();
        readonly Dictionary<Type, Func<Delegate, Delegate>> convertors = new Dictionary<Type, Func<Delegate, Delegate>>();

        // The Action types registered through RegisterMethodDelegate, in order.
        public IReadOnlyList<Type> MethodDelegates => methodDelegates;
        public IReadOnlyDictionary<Type, Func<Delegate, Delegate>> DelegateConvertors => convertors;

        public void RegisterMethodDelegate<T1>()
        {
            AddMethodDelegate(typeof(Action<T1>));
        }

        public void RegisterMethodDelegate<T1, T2>()
        {
            AddMethodDelegate(typeof(Action<T1, T2>));
        }

        public void RegisterDelegateConvertor<T>(Func<Delegate, Delegate> action)
        {
            convertors[typeof(T)] = action;
        }

        void AddMethodDelegate(Type type)
        {
            if (!methodDelegates.Contains(type))
            {
                methodDelegates.Add(type);
            }
        }
    }
}
