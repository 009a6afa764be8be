/*
 * Binds the instance field id of Battler, a string, for ILRuntime scripts. Register wires in a
 * boxed getter and setter and a CopyToStack/AssignFromStack pair, and each of these casts the ref
 * object argument to Battler before touching the field.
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
    unsafe class Battler_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = System.Reflection.BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(global::Battler);
            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_0);
            app.RegisterCLRFieldSetter(field, set_id_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_0, AssignFromStack_id_0);


        }



        static object get_id_0(ref object o)
        {
            // o must be a Battler: null throws NullReferenceException, and any other type throws
            // InvalidCastException.
            return ((global::Battler)o).id;
        }

        static StackObject* CopyToStack_id_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::Battler)o).id;
            // The string reference is stored in __mStack, and the pointer to the next free slot is
            // returned.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_id_0(ref object o, object v)
        {
            ((global::Battler)o).id = (System.String)v;
        }

        static StackObject* AssignFromStack_id_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
                    // Converts the slot's value to a CLR string; the returned pointer is the same
                    // one passed in.
                    var result_of_this_method = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));

            ((global::Battler)o).id = result_of_this_method;
            return ptr_of_this_method;
        }
    }
}
