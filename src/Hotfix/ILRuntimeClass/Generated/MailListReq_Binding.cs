/*
 * Lets interpreted script code read and write the int fields page and size of MailListReq and
 * create it through delegates instead of reflection on every access. Register must run against the
 * AppDomain before script code touches these members. It looks up each field and the parameterless
 * constructor and hands the matching delegates to the domain. Each field gets four delegates: a
 * boxed getter and setter for object-based access, and a CopyToStack and AssignFromStack pair that
 * move the int straight between the field and an interpreter stack slot.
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
    unsafe class MailListReq_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits lookups to members MailListReq declares itself, so inherited
            // fields are not found; the other flags let public, non-public, instance and static
            // members all match.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::MailListReq);

            field = type.GetField("page", flag);
            app.RegisterCLRFieldGetter(field, get_page_0);
            app.RegisterCLRFieldSetter(field, set_page_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_page_0, AssignFromStack_page_0);
            field = type.GetField("size", flag);
            app.RegisterCLRFieldGetter(field, get_size_1);
            app.RegisterCLRFieldSetter(field, set_size_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_size_1, AssignFromStack_size_1);


            // An empty argument array makes GetConstructor select the parameterless constructor,
            // which Ctor_0 then stands in for.
            args = new Type[]{};
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }

        static object get_page_0(ref object o)
        {
            return ((global::MailListReq)o).page;
        }

        /// <summary>
        /// An int fits in the slot itself, so no managed stack is needed: the slot is tagged
        /// Integer, the value goes into Value, and the pointer one past __ret is returned as the
        /// next free slot.
        /// </summary>
        static StackObject* CopyToStack_page_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::MailListReq)o).page;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// (int)v is an unboxing cast, so v must be a boxed int; a boxed long such as 5L, or null,
        /// throws instead of converting.
        /// </summary>
        static void set_page_0(ref object o, object v)
        {
            ((global::MailListReq)o).page = (int)v;
        }

        static StackObject* AssignFromStack_page_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Value is read as an int with no look at the slot's ObjectType, and the same pointer
            // is returned, so this method does not pop the slot.
            int @page = ptr_of_this_method->Value;
            ((global::MailListReq)o).page = @page;
            return ptr_of_this_method;
        }

        static object get_size_1(ref object o)
        {
            return ((global::MailListReq)o).size;
        }

        static StackObject* CopyToStack_size_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::MailListReq)o).size;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_size_1(ref object o, object v)
        {
            ((global::MailListReq)o).size = (int)v;
        }

        static StackObject* AssignFromStack_size_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            int @size = ptr_of_this_method->Value;
            ((global::MailListReq)o).size = @size;
            return ptr_of_this_method;
        }


        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Minus by zero because the constructor takes no arguments: the result goes into the
            // current top slot, where PushObject stores the new instance and returns the pointer
            // the interpreter continues from.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = new global::MailListReq();

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
