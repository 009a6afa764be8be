/*
 * Registers a factory so interpreted code can create arrays of the host type WbEnergyShadow. The
 * lambda allocates a WbEnergyShadow array of length s.
 */
namespace ILRuntime.Runtime.Generated
{
    using System;
    using System.Collections.Generic;
    using systemintptr = System.IntPtr;
    using global::System.Reflection;
    using global::ILRuntime.CLR.TypeSystem;
    using global::ILRuntime.CLR.Method;
    using global::ILRuntime.Runtime.Enviorment;
    using global::ILRuntime.Runtime.Intepreter;
    using global::ILRuntime.Runtime.Stack;
    using global::ILRuntime.Reflection;
    using global::ILRuntime.Other;

    internal class TorsaVia_WorldBoss_WbEnergyShadow_Binding
    {
        public static unsafe void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            var arr = typeof(global::TorsaVia.WorldBoss.WbEnergyShadow);
            // A negative s makes the array allocation throw OverflowException. A length of 0 gives
            // an empty array.
            app.RegisterCLRCreateArrayInstance(arr, s => new global::TorsaVia.WorldBoss.WbEnergyShadow[s]);
        }
    }
}
