/*
 * Exposes FriendPushMsg's public friend and action fields to interpreted code through callbacks
 * registered on the AppDomain. Each field gets a boxed getter and setter, plus a pair of helpers
 * that copy between the field and the interpreter stack. The two fields travel differently. friend
 * is an object reference kept in the managed object list, while action is an int stored directly
 * in the stack slot's Value.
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
    unsafe class FriendPushMsg_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::FriendPushMsg);

            // Fields are looked up by name, so renaming friend or action on FriendPushMsg breaks
            // this lookup. The suffix numbers keep each field's helpers apart.
            field = type.GetField("friend", flag);
            app.RegisterCLRFieldGetter(field, get_friend_0);
            app.RegisterCLRFieldSetter(field, set_friend_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_friend_0, AssignFromStack_friend_0);
            field = type.GetField("action", flag);
            app.RegisterCLRFieldGetter(field, get_action_1);
            app.RegisterCLRFieldSetter(field, set_action_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_action_1, AssignFromStack_action_1);


        }



        static object get_friend_0(ref object o)
        {
            return ((global::FriendPushMsg)o).friend;
        }
        static StackObject* CopyToStack_friend_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::FriendPushMsg)o).friend;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_friend_0(ref object o, object v)
        {
            ((global::FriendPushMsg)o).friend = (global::FriendDto)v;
        }
        static StackObject* AssignFromStack_friend_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
           ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // Unlike action, friend is fetched from the managed object list and type-checked
            // before it is stored.
            global::FriendDto @friend = (global::FriendDto)typeof(global::FriendDto).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::FriendPushMsg)o).friend = @friend;
            return ptr_of_this_method;
        }
        static object get_action_1(ref object o)
        {
            return ((global::FriendPushMsg)o).action;
        }
        static StackObject* CopyToStack_action_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::FriendPushMsg)o).action;
            // An int needs no managed object entry. The slot is tagged Integer and holds the
            // number itself, so an action of 3 becomes Value 3, and __ret + 1 marks one slot used.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        /// <summary>
        /// The boxed value must be an Int32; unboxing a boxed long or short here would throw.
        /// </summary>
        static void set_action_1(ref object o, object v)
        {
            ((global::FriendPushMsg)o).action = (System.Int32)v;
        }
        static StackObject* AssignFromStack_action_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
           ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // Value is read without checking ObjectType, so the slot must already hold an integer.
            System.Int32 @action = ptr_of_this_method->Value;
            ((global::FriendPushMsg)o).action = @action;
            return ptr_of_this_method;
        }



    }
}
