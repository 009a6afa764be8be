/*
 * Exposes three static methods of TorsaVia.EconomyAuthorityClient to the ILRuntime interpreter
 * through redirection stubs that Register attaches by method name and parameter types. The stubs
 * for the parameterless methods only call through. The SaveReceipt stub first reads a string and
 * an int off the interpreter stack in reverse order, then makes the call.
 */
using System;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    internal class TorsaVia_EconomyAuthorityClient_Binding
    {
        /// <summary>
        /// Registeration of the CLR method bindings.
        /// </summary>
        /// <param name="app">the application domain</param>
        public unsafe static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            System.Reflection.MethodBase method;
            System.Type[] args;
            Type type = typeof(TorsaVia.EconomyAuthorityClient);

            args = new Type[]{};
            method = type.GetMethod("RequestQuery", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, RequestQuery_0);
            args = new Type[]{};
            method = type.GetMethod("PersistMarketSale", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, PersistMarketSale_1);
            // This lookup matches only a SaveReceipt declared with a string followed by an int, so
            // reordering those parameters breaks it.
            args = new Type[]{typeof(System.String), typeof(System.Int32)};
            method = type.GetMethod("SaveReceipt", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, SaveReceipt_2);
        }


        static unsafe ILRuntime.Runtime.Stack.StackObject* RequestQuery_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // RequestQuery and PersistMarketSale take nothing and return nothing, so this stub and
            // the next only call through and return __esp unchanged.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            TorsaVia.EconomyAuthorityClient.RequestQuery();

            return __ret;
        }

        static unsafe ILRuntime.Runtime.Stack.StackObject* PersistMarketSale_1(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            TorsaVia.EconomyAuthorityClient.PersistMarketSale();

            return __ret;
        }

        static unsafe ILRuntime.Runtime.Stack.StackObject* SaveReceipt_2(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The first argument is pushed deepest. For SaveReceipt(token, id), the id is at esp
            // minus 1 and the token at esp minus 2, and returning esp minus 2 pops both.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // An int is stored inline in the slot's Value field, so it needs no object lookup and
            // no Free.
            System.Int32 @buyerPlayerId = ptr_of_this_method->Value;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            System.String @receiptToken = (System.String)typeof(System.String).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // Only the string slot holds an object reference in __mStack, so only that slot is
            // freed.
            __intp.Free(ptr_of_this_method);


            TorsaVia.EconomyAuthorityClient.SaveReceipt(@receiptToken, @buyerPlayerId);
            // SaveReceipt returns nothing, so no result is pushed before returning.
            return __ret;
        }



    }
}
