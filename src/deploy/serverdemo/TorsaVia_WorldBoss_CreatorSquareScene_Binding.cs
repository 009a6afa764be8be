/*
 * Exposes the string field kind of CreatorSquareScene to interpreted code. Register adds a getter
 * and setter that exchange the value as a plain object. It also adds a copy and assign pair that
 * move the value between the instance and an interpreter stack slot, where strings travel as
 * references on the managed object stack.
 */
namespace ILRuntime.Runtime.Generated {
    using System;
    using System.Reflection;
    using ILRuntime.CLR.Method;
    using ILRuntime.CLR.Utils;
    using ILRuntime.Runtime.Enviorment;
    using ILRuntime.Runtime.Intepreter;
    using ILRuntime.Runtime.Stack;
    using TorsaVia.WorldBoss;
    using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

    internal class TorsaVia_WorldBoss_CreatorSquareScene_Binding {
        public static unsafe void Register(AppDomain app) {
            BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            FieldInfo field;
            // With DeclaredOnly, GetField finds kind only if CreatorSquareScene itself declares
            // it; a field inherited from a base type would not be found.
            field = typeof(TorsaVia.WorldBoss.CreatorSquareScene).GetField("kind", flag);
            app.RegisterCLRFieldGetter(field, get_kind_0);
            app.RegisterCLRFieldSetter(field, set_kind_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_kind_0, AssignFromStack_kind_0);
        }


        static object get_kind_0(ref object o) {
            return ((TorsaVia.WorldBoss.CreatorSquareScene)o).kind;
        }

        static unsafe StackObject* CopyToStack_kind_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack) {
            // A string cannot fit in the slot's integer Value, so PushObject keeps the reference
            // on the managed stack and returns the pointer just above __ret.
            var result_of_this_method = ((TorsaVia.WorldBoss.CreatorSquareScene)o).kind;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_kind_0(ref object o, object v) {
            ((TorsaVia.WorldBoss.CreatorSquareScene)o).kind = (System.String)v;
        }

        static unsafe StackObject* AssignFromStack_kind_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack) {
            AppDomain __domain = __intp.AppDomain;
            string @kind = (string)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((TorsaVia.WorldBoss.CreatorSquareScene)o).kind = @kind;
            return ptr_of_this_method;
        }
    }
}
