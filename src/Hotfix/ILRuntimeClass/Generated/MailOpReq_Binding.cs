/*
 * Binds MailOpReq for interpreted script code: its long field id gets a boxed getter and setter
 * plus a stack copy pair, and its parameterless constructor is redirected to Ctor_0 so new
 * instances are built natively. Register must be called on the AppDomain before script code uses
 * the type.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    unsafe class MailOpReq_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::MailOpReq);

            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_0);
            app.RegisterCLRFieldSetter(field, set_id_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_0, AssignFromStack_id_0);


            args = new Type[]{};
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }

        static object get_id_0(ref object o)
        {
            return ((global::MailOpReq)o).id;
        }

        /// <summary>
        /// Unlike the int fields, id is a long and is not written into the slot by hand; its
        /// placement on the stack is left to PushObject.
        /// </summary>
        static StackObject* CopyToStack_id_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::MailOpReq)o).id;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// (long)v unboxes, so v must be a boxed long; a boxed int such as 5 throws
        /// InvalidCastException instead of widening to 5L.
        /// </summary>
        static void set_id_0(ref object o, object v)
        {
            ((global::MailOpReq)o).id = (long)v;
        }

        static StackObject* AssignFromStack_id_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Reads id back through ToObject and CheckCLRTypes for Int64, the reverse of the
            // PushObject path used by CopyToStack_id_0, then unboxes to long.
            System.Int64 @id = (System.Int64)typeof(System.Int64).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MailOpReq)o).id = @id;
            return ptr_of_this_method;
        }


        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // There are no arguments to pop, so the new instance is written to the current top
            // slot.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = new global::MailOpReq();

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
