/*
 * Binds four instance fields of BattlePushMsg for ILRuntime scripts. Each routine casts its ref
 * object argument to BattlePushMsg and reads or writes the field on that instance. The boxed
 * getter/setter pair serves generic access, and the CopyToStack/AssignFromStack pair moves the
 * value straight between the interpreter stack and the field. The int field action travels as a
 * raw Integer slot and never touches the managed object list, while the reference-typed fields go
 * through that list.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class BattlePushMsg_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // The four GetField calls below all share these lookup flags.
            BindingFlags flag = System.Reflection.BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            Type type = typeof(global::BattlePushMsg);
            FieldInfo field;
            field = type.GetField("action", flag);
            app.RegisterCLRFieldGetter(field, get_action_0);
            app.RegisterCLRFieldSetter(field, set_action_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_action_0, AssignFromStack_action_0);
            field = type.GetField("roomId", flag);
            app.RegisterCLRFieldGetter(field, get_roomId_1);
            app.RegisterCLRFieldSetter(field, set_roomId_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_roomId_1, AssignFromStack_roomId_1);
            field = type.GetField("member", flag);
            app.RegisterCLRFieldGetter(field, get_member_2);
            app.RegisterCLRFieldSetter(field, set_member_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_member_2, AssignFromStack_member_2);
            field = type.GetField("text", flag);
            app.RegisterCLRFieldGetter(field, get_text_3);
            app.RegisterCLRFieldSetter(field, set_text_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_text_3, AssignFromStack_text_3);


        }



        static object get_action_0(ref object o)
        {
            // o must hold a BattlePushMsg: null throws NullReferenceException, and any other type
            // throws InvalidCastException.
            return ((global::BattlePushMsg)o).action;
        }

        static StackObject* CopyToStack_action_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::BattlePushMsg)o).action;
                        // The int is written inline: ObjectType tags the slot as Integer and Value
                        // holds the number, so no boxing or __mStack entry is needed. Returning
                        // __ret + 1 moves past the single slot that was used.
                        __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing needs an exact Int32: a boxed 5 works, while a boxed 5L throws
        /// InvalidCastException.
        /// </summary>
        static void set_action_0(ref object o, object v)
        {
            ((global::BattlePushMsg)o).action = (System.Int32)v;
        }

        static StackObject* AssignFromStack_action_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
                    // Takes the raw Value of the slot, which assumes the caller pushed an
                    // Integer-typed value there; __domain is not used on this path.
                    var result_of_this_method = ptr_of_this_method->Value;

            ((global::BattlePushMsg)o).action = result_of_this_method;
            return ptr_of_this_method;
        }

        static object get_roomId_1(ref object o)
        {
            return ((global::BattlePushMsg)o).roomId;
        }

        /// <summary>
        /// roomId is Int64, so v must be a boxed long: 5L works, while a boxed int 5 throws
        /// InvalidCastException.
        /// </summary>
        static void set_roomId_1(ref object o, object v)
        {
            ((global::BattlePushMsg)o).roomId = (System.Int64)v;
        }

        static object get_member_2(ref object o)
        {
            return ((global::BattlePushMsg)o).member;
        }

        static StackObject* CopyToStack_member_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::BattlePushMsg)o).member;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_member_2(ref object o, object v)
        {
            ((global::BattlePushMsg)o).member = (global::RoomMemberDto)v;
        }

        static StackObject* AssignFromStack_member_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
                    // ToObject fetches the reference from __mStack, and CheckCLRTypes turns it
                    // into a CLR RoomMemberDto; null stays null.
                    var result_of_this_method = (global::RoomMemberDto)typeof(global::RoomMemberDto).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));

            ((global::BattlePushMsg)o).member = result_of_this_method;
            return ptr_of_this_method;
        }

        static object get_text_3(ref object o)
        {
            return ((global::BattlePushMsg)o).text;
        }

        static StackObject* CopyToStack_text_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::BattlePushMsg)o).text;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_text_3(ref object o, object v)
        {
            ((global::BattlePushMsg)o).text = (System.String)v;
        }

        static StackObject* AssignFromStack_text_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
                    // Same conversion as member, with string as the target type.
                    var result_of_this_method = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));

            ((global::BattlePushMsg)o).text = result_of_this_method;
            return ptr_of_this_method;
        }


    }
}
