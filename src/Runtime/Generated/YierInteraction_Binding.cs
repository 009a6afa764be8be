/*
 * Lets ILRuntime interpreted code read and write the two public fields of YierInteraction, portal
 * and kind, through delegates that Register hands to the app domain in place of reflection. Both
 * fields are references, so their stack delegates pass values through the interpreter's managed
 * object list rather than as primitive slots.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using System.Runtime.CompilerServices;
using ILRuntime.Runtime;
namespace ILRuntime.Runtime.Generated
{
    unsafe class YierInteraction_Binding
    {
        /// <summary>
        /// Registers a getter, a setter and a stack copy/assign pair for each field. If a field is
        /// renamed, GetField returns null, so the name strings must follow the declarations.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(global::YierInteraction);
            field = type.GetField("portal", flag);
            app.RegisterCLRFieldGetter(field, get_portal_0);
            app.RegisterCLRFieldSetter(field, set_portal_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_portal_0, AssignFromStack_portal_0);
            field = type.GetField("kind", flag);
            app.RegisterCLRFieldGetter(field, get_kind_1);
            app.RegisterCLRFieldSetter(field, set_kind_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_kind_1, AssignFromStack_kind_1);

        }

        static object get_portal_0(ref object o)
        {
            return ((global::YierInteraction)o).portal;
        }

        static unsafe StackObject* CopyToStack_portal_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            // Pushes the portal by reference; interpreted code then works on the same YierPortal
            // instance that the interaction holds.
            var result_of_this_method = ((global::YierInteraction)o).portal;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// The cast accepts null or any YierPortal; any other type throws InvalidCastException.
        /// </summary>
        static void set_portal_0(ref object o, object v)
        {
            ((global::YierInteraction)o).portal = (global::YierPortal)v;
        }

        static unsafe StackObject* AssignFromStack_portal_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // CheckCLRTypes is given typeof(YierPortal), so the stack value is checked and
            // converted against the field's CLR type before it is stored.
            global::YierPortal @value = (global::YierPortal)typeof(global::YierPortal).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::YierInteraction)o).portal = (global::YierPortal)@value;
            // Returned unchanged; the caller adjusts the stack after the assignment.
            return ptr_of_this_method;
        }

        static object get_kind_1(ref object o)
        {
            return ((global::YierInteraction)o).kind;
        }

        static unsafe StackObject* CopyToStack_kind_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierInteraction)o).kind;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_kind_1(ref object o, object v)
        {
            ((global::YierInteraction)o).kind = (System.String)v;
        }

        static unsafe StackObject* AssignFromStack_kind_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // kind is handled like portal, but it is checked against System.String.
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::YierInteraction)o).kind = (System.String)@value;
            return ptr_of_this_method;
        }


    }
}
