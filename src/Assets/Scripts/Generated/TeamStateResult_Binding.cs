/*
 * Lets interpreted code read and write TeamStateResult's teamId and members fields through
 * delegates registered with the ILRuntime AppDomain instead of reflection. Each field gets boxed
 * getter and setter delegates for general access. It also gets stack delegates that copy the value
 * onto the interpreter stack or assign it from there. Register needs to run before interpreted
 * code uses these fields.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class TeamStateResult_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Static is omitted because both fields are instance fields.
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(global::TeamStateResult);
            field = type.GetField("teamId", flag);
            app.RegisterCLRFieldGetter(field, get_teamId_0);
            app.RegisterCLRFieldSetter(field, set_teamId_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_teamId_0, AssignFromStack_teamId_0);
            field = type.GetField("members", flag);
            app.RegisterCLRFieldGetter(field, get_members_1);
            app.RegisterCLRFieldSetter(field, set_members_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_members_1, AssignFromStack_members_1);



        }


        static object get_teamId_0(ref object o)
        {
            return ((global::TeamStateResult)o).teamId;
        }

        static void set_teamId_0(ref object o, object v)
        {
            ((global::TeamStateResult)o).teamId = (System.Int64)v;
        }

        static object get_members_1(ref object o)
        {
            return ((global::TeamStateResult)o).members;
        }

        /// <summary>
        /// An array is a reference type, so it does not use an integer slot; it goes through
        /// PushObject, which returns the next free stack slot.
        /// </summary>
        static StackObject* CopyToStack_members_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TeamStateResult)o).members;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_members_1(ref object o, object v)
        {
            ((global::TeamStateResult)o).members = (global::TeamMemberDto[])v;
        }

        static StackObject* AssignFromStack_members_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The stack slot is first turned back into an object, then checked against
            // TeamMemberDto[] with CheckCLRTypes, and finally cast before assignment.
            global::TeamMemberDto[] @members = (global::TeamMemberDto[])typeof(global::TeamMemberDto[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TeamStateResult)o).members = @members;
            return ptr_of_this_method;
        }




    }
}
