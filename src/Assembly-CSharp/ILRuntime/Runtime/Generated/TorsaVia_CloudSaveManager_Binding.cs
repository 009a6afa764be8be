/*
 * Exposes three static methods of TorsaVia.CloudSaveManager to the ILRuntime interpreter, so
 * interpreted code calls them through the stubs below instead of through reflection. Register
 * looks up each method by name and exact parameter types and maps it to a stub. Each stub reads
 * its arguments off the interpreter stack, calls the real method, and leaves any result in the
 * slot where the first argument sat.
 */
using System;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    internal class TorsaVia_CloudSaveManager_Binding
    {
        /// <summary>
        /// Registeration of the CLR method bindings.
        /// </summary>
        /// <param name="app">the application domain</param>
        public unsafe static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits the lookups to public methods declared on CloudSaveManager
            // itself, so inherited methods are not matched.
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            System.Reflection.MethodBase method;
            System.Type[] args;
            Type type = typeof(TorsaVia.CloudSaveManager);

            // Each lookup needs the exact parameter type array, so any signature change in
            // CloudSaveManager must be mirrored here and in the matching stub's argument reads.
            args = new Type[]{};
            method = type.GetMethod("MarkDirtyAndPushSoon", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, MarkDirtyAndPushSoon_0);
            args = new Type[]{typeof(global::SavePlayer)};
            method = type.GetMethod("SerializeSave", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, SerializeSave_1);
            args = new Type[]{typeof(System.String)};
            method = type.GetMethod("DeserializeSave", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, DeserializeSave_2);
        }


        static unsafe ILRuntime.Runtime.Stack.StackObject* MarkDirtyAndPushSoon_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // With no arguments the return slot is __esp itself, and since nothing is returned the
            // stub hands that pointer back, leaving the stack unchanged.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            TorsaVia.CloudSaveManager.MarkDirtyAndPushSoon();

            return __ret;
        }

        static unsafe ILRuntime.Runtime.Stack.StackObject* SerializeSave_1(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // With one argument the return slot is the argument's own slot, esp minus 1, so the
            // result later overwrites the SavePlayer that was passed in.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;


            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // The raw stack object goes through CheckCLRTypes before the cast, and the cast throws
            // if the value cannot be treated as a SavePlayer.
            global::SavePlayer @addressChecked = (global::SavePlayer)typeof(global::SavePlayer).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // The slot is freed before the call because it is reused for the return value.
            __intp.Free(ptr_of_this_method);


            var result_of_this_method = TorsaVia.CloudSaveManager.SerializeSave(@addressChecked);
            // PushObject writes the result into __ret and returns the new stack top for the
            // interpreter to continue from.
            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static unsafe ILRuntime.Runtime.Stack.StackObject* DeserializeSave_2(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // This uses the same layout as SerializeSave_1: the json argument at esp minus 1 is
            // read and freed, and its slot then receives DeserializeSave's result.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;


            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.String @json = (System.String)typeof(System.String).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);


            var result_of_this_method = TorsaVia.CloudSaveManager.DeserializeSave(@json);
            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
