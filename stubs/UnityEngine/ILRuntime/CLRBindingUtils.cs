// Stand-in for ILRuntime's CLRBindingUtils (ILRuntime is not served by any registry): keeps the binding
// initializers the game registers at start-up and runs them on a domain.
using System;
using System.Collections.Generic;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

namespace ILRuntime.Runtime.CLRBinding
{
    public static class CLRBindingUtils
    {
        static readonly List<Action<AppDomain>> bindingActions = new List<Action<AppDomain>>();

        public static IReadOnlyList<Action<AppDomain>> BindingActions => bindingActions;

        public static void RegisterBindingAction(Action<AppDomain> action)
        {
            if (action != null && !bindingActions.Contains(action))
            {
                bindingActions.Add(action);
            }
        }

        public static void Initialize(AppDomain app)
        {
            foreach (Action<AppDomain> action in bindingActions)
            {
                action(app);
            }
        }
    }
}
