/*
 * Makes the host type SetDisplayNameReq usable from interpreted code by binding its string field
 * name and its parameterless constructor. The field gets two access paths: a getter and setter
 * that pass the value as object, and a stack pair that moves it directly between the instance and
 * an interpreter stack slot. The constructor stub creates the instance and pushes it as the new
 * object.
 */
namespace ILRuntime.Runtime.Generated {
    using System;
    using System.Reflection;
    using ILRuntime.CLR.Method;
    using ILRuntime.CLR.Utils;
    using ILRuntime.Runtime.Enviorment;
    using ILRuntime.Runtime.Intepreter;
    using ILRuntime.Runtime.Stack;
    using TorsaVia;
    using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

    internal class TorsaVia_SetDisplayNameReq_Binding {
        public static unsafe void Register(AppDomain app) {
            BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(TorsaVia.SetDisplayNameReq);
            field = type.GetField("name", flag);
            app.RegisterCLRFieldGetter(field, get_name_0);
            app.RegisterCLRFieldSetter(field, set_name_0);
            // The stack pair lets the interpreter read and write name straight from its stack
            // slots, without going through the object-typed getter and setter registered above.
            app.RegisterCLRFieldBinding(field, CopyToStack_name_0, AssignFromStack_name_0);
            args = new Type[]{};
            // An empty args array selects the constructor with no parameters.
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }


        static object get_name_0(ref object o) {
            return ((TorsaVia.SetDisplayNameReq)o).name;
        }

        static unsafe StackObject* CopyToStack_name_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack) {
            var result_of_this_method = ((TorsaVia.SetDisplayNameReq)o).name;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_name_0(ref object o, object v) {
            ((TorsaVia.SetDisplayNameReq)o).name = (System.String)v;
        }

        static unsafe StackObject* AssignFromStack_name_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack) {
            AppDomain __domain = __intp.AppDomain;
            // Reads the slot as a CLR object and casts it to string before storing it on the
            // instance; the slot pointer is returned unchanged.
            string @name = (string)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((TorsaVia.SetDisplayNameReq)o).name = @name;
            return ptr_of_this_method;
        }

        static unsafe StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj) {
            AppDomain __domain = __intp.AppDomain;
            // No arguments are consumed, so Minus(__esp, 0) is the stack top itself and the new
            // instance is pushed there.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);
            var result_of_this_method = new TorsaVia.SetDisplayNameReq();
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }
}
