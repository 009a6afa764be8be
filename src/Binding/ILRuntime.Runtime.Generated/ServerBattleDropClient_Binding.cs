/*
 * Redirects interpreted calls to the static getters of ServerBattleDropClient's FeatureEnabled and
 * Waiting properties. Each redirect reads the property directly and pushes the bool as an Integer
 * slot holding 1 or 0.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
namespace ILRuntime.Runtime.Generated
{
    unsafe class ServerBattleDropClient_Binding
    {
        /// <summary>
        /// The property getters are found by their accessor names get_FeatureEnabled and
        /// get_Waiting, with an empty parameter list.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::ServerBattleDropClient);

            args = new Type[]{};
            method = type.GetMethod("get_FeatureEnabled", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_FeatureEnabled_0);
            args = new Type[]{};
            method = type.GetMethod("get_Waiting", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Waiting_1);

        }

        /// <summary>
        /// Minus(__esp, 0) means no arguments are consumed, so the result goes into the slot at
        /// __esp. For example, true is written as Value 1, and the function returns the slot after
        /// it.
        /// </summary>
        static StackObject* get_FeatureEnabled_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = global::ServerBattleDropClient.FeatureEnabled;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        /// <summary>
        /// Same as get_FeatureEnabled_0 but reads Waiting, with false becoming Value 0.
        /// </summary>
        static StackObject* get_Waiting_1(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = global::ServerBattleDropClient.Waiting;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
    }
}
