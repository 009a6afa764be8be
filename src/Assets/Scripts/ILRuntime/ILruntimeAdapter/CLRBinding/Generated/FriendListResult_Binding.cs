/*
 * Lets interpreted script code read and write FriendListResult's public list field. Register pairs
 * the field with two kinds of callbacks: a getter and setter that work on boxed objects, and two
 * stack helpers that move the value between the field and the interpreter's evaluation stack. The
 * array itself is kept in the managed object list, and the stack slot only refers to it. Register
 * must run on the AppDomain before scripts touch the field.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe class FriendListResult_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Only public instance fields declared on FriendListResult itself match, so a field
            // inherited from a base type would not be found.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public;
            FieldInfo field;
            Type[] args;
            field = typeof(global::FriendListResult).GetField("list", flag);
            app.RegisterCLRFieldGetter(field, get_list_0);
            app.RegisterCLRFieldSetter(field, set_list_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_list_0, AssignFromStack_list_0);


        }



        static object get_list_0(ref object o)
        {
            return ((global::FriendListResult)o).list;
        }
        /// <summary>
        /// Pushes the array reference at __ret and returns the next free slot, so the caller's
        /// stack grows by one.
        /// </summary>
        static StackObject* CopyToStack_list_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::FriendListResult)o).list;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_list_0(ref object o, object v)
        {
            ((global::FriendListResult)o).list = (global::FriendDto[])v;
        }
        static StackObject* AssignFromStack_list_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
           ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // The stacked value is resolved through the AppDomain and passed through CheckCLRTypes
            // for FriendDto[] before the cast.
            global::FriendDto[] @list = (global::FriendDto[])typeof(global::FriendDto[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::FriendListResult)o).list = @list;
            return ptr_of_this_method;
        }



    }
}
