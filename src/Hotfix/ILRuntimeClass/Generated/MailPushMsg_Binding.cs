/*
 * Gives interpreted script code access to the int field unclaimed and the string field title of
 * MailPushMsg. Register must run on the AppDomain first; it binds these two fields only and
 * redirects no constructor. The int moves straight through a stack slot's Value, and the string,
 * being a reference, travels through PushObject and ToObject with the managed object stack
 * __mStack.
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
    unsafe class MailPushMsg_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly means only fields declared on MailPushMsg itself are found, public or
            // not, instance or static.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo field;
            Type type = typeof(global::MailPushMsg);

            field = type.GetField("unclaimed", flag);
            app.RegisterCLRFieldGetter(field, get_unclaimed_0);
            app.RegisterCLRFieldSetter(field, set_unclaimed_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_unclaimed_0, AssignFromStack_unclaimed_0);
            field = type.GetField("title", flag);
            app.RegisterCLRFieldGetter(field, get_title_1);
            app.RegisterCLRFieldSetter(field, set_title_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_title_1, AssignFromStack_title_1);
        }

        static object get_unclaimed_0(ref object o)
        {
            return ((global::MailPushMsg)o).unclaimed;
        }

        /// <summary>
        /// Worked case: an unclaimed count of 3 leaves the slot tagged Integer with Value 3 and
        /// returns __ret + 1.
        /// </summary>
        static StackObject* CopyToStack_unclaimed_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::MailPushMsg)o).unclaimed;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing cast: v must be a boxed int; a null or a boxed long throws.
        /// </summary>
        static void set_unclaimed_0(ref object o, object v)
        {
            ((global::MailPushMsg)o).unclaimed = (int)v;
        }

        static StackObject* AssignFromStack_unclaimed_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The count is taken directly from the slot's Value, and the slot pointer is returned
            // unchanged.
            int @unclaimed = ptr_of_this_method->Value;
            ((global::MailPushMsg)o).unclaimed = @unclaimed;
            return ptr_of_this_method;
        }

        static object get_title_1(ref object o)
        {
            return ((global::MailPushMsg)o).title;
        }

        /// <summary>
        /// A string cannot sit in the slot's Value, so it is handed to PushObject with __mStack and
        /// the returned pointer is passed back.
        /// </summary>
        static StackObject* CopyToStack_title_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::MailPushMsg)o).title;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// (string)v is a reference cast, so null is accepted and clears the title, while a
        /// non-string value throws InvalidCastException.
        /// </summary>
        static void set_title_1(ref object o, object v)
        {
            ((global::MailPushMsg)o).title = (string)v;
        }

        static StackObject* AssignFromStack_title_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot is turned back into an object with ToObject and checked against string by
            // CheckCLRTypes before the cast into title.
            string @title = (string)typeof(string).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MailPushMsg)o).title = @title;
            return ptr_of_this_method;
        }



    }
}
