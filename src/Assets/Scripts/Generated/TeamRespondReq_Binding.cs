/*
 * Exposes TeamRespondReq's teamId and accept fields and its parameterless constructor to
 * ILRuntime-interpreted code through direct delegates rather than reflection. Register must run
 * against the AppDomain before interpreted code touches these members. It pairs each field with
 * boxed getter and setter delegates, and with stack-level copy and assign delegates that move
 * values straight between the object and the interpreter stack.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.Other;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class TeamRespondReq_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // These flags match only instance members, and DeclaredOnly keeps inherited fields
            // from matching; the fields and the constructor are both looked up with them.
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::TeamRespondReq);

            field = type.GetField("teamId", flag);
            app.RegisterCLRFieldGetter(field, get_teamId_0);
            app.RegisterCLRFieldSetter(field, set_teamId_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_teamId_0, AssignFromStack_teamId_0);
            field = type.GetField("accept", flag);
            app.RegisterCLRFieldGetter(field, get_accept_1);
            app.RegisterCLRFieldSetter(field, set_accept_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_accept_1, AssignFromStack_accept_1);


            // An empty argument array selects the parameterless constructor.
            args = new Type[]{};
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }


        static object get_teamId_0(ref object o)
        {
            return ((global::TeamRespondReq)o).teamId;
        }

        static void set_teamId_0(ref object o, object v)
        {
            ((global::TeamRespondReq)o).teamId = (System.Int64)v;
        }

        static object get_accept_1(ref object o)
        {
            return ((global::TeamRespondReq)o).accept;
        }

        /// <summary>
        /// Booleans travel on the interpreter stack as integers, with true written as 1 and false
        /// as 0; the returned pointer is one slot past the written value.
        /// </summary>
        static StackObject* CopyToStack_accept_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TeamRespondReq)o).accept;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        static void set_accept_1(ref object o, object v)
        {
            ((global::TeamRespondReq)o).accept = (System.Boolean)v;
        }

        static StackObject* AssignFromStack_accept_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Only the exact value 1 reads back as true; any other integer, such as 2, yields
            // false.
            System.Boolean @accept = ptr_of_this_method->Value == 1;
            ((global::TeamRespondReq)o).accept = accept;
            return ptr_of_this_method;
        }




        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The constructor takes no arguments, so subtracting zero makes the return slot the
            // current stack top.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = new global::TeamRespondReq();

            // PushObject puts the new instance into the return slot and yields the next free slot.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }





    }
}
