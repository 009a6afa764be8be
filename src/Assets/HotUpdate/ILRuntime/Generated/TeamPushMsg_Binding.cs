/*
 * Binds three public instance fields of TeamPushMsg for the interpreter: the int action, the
 * string text and the long teamId. Register attaches an object getter and setter to each field. It
 * also registers copy and assign handlers that move values between the field and the interpreter
 * stack. action is written and read as a raw Integer slot, while text goes through the managed
 * object stack and CheckCLRTypes.
 */
using System.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    internal partial class TeamPushMsg_Binding
    {
        public static unsafe void Register(AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            System.Type type = typeof(global::TeamPushMsg);

            // The lookup uses the same DeclaredOnly flags, so each field must be declared on
            // TeamPushMsg itself.
            FieldInfo field = type.GetField("action", flag);
            app.RegisterCLRFieldGetter(field, get_action_0);
            app.RegisterCLRFieldSetter(field, set_action_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_action_0, AssignFromStack_action_0);

            field = type.GetField("text", flag);
            app.RegisterCLRFieldGetter(field, get_text_1);
            app.RegisterCLRFieldSetter(field, set_text_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_text_1, AssignFromStack_text_1);

            field = type.GetField("teamId", flag);
            app.RegisterCLRFieldGetter(field, get_teamId_2);
            app.RegisterCLRFieldSetter(field, set_teamId_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_teamId_2, AssignFromStack_teamId_2);
        }

        private static object get_action_0(ref object o)
        {
            return ((global::TeamPushMsg)o).action;
        }

        /// <summary>
        /// Writes action inline: the slot is marked Integer, given the int value, and the next slot
        /// is returned as the new top. For example, action 2 leaves an Integer slot with Value 2.
        /// </summary>
        private static unsafe StackObject* CopyToStack_action_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = ((global::TeamPushMsg)o).action;
            return __ret + 1;
        }

        /// <summary>
        /// (int)v unboxes, so only a boxed int is accepted.
        /// </summary>
        private static void set_action_0(ref object o, object v)
        {
            ((global::TeamPushMsg)o).action = (int)v;
        }

        /// <summary>
        /// Takes Value from the slot as it stands, relying on the slot to hold an Integer. The
        /// unchanged pointer means the stack is not moved here.
        /// </summary>
        private static unsafe StackObject* AssignFromStack_action_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ((global::TeamPushMsg)o).action = ptr_of_this_method->Value;
            return ptr_of_this_method;
        }

        private static object get_text_1(ref object o)
        {
            return ((global::TeamPushMsg)o).text;
        }

        private static unsafe StackObject* CopyToStack_text_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            string value = ((global::TeamPushMsg)o).text;
            return ILIntepreter.PushObject(__ret, __mStack, value, false);
        }

        private static void set_text_1(ref object o, object v)
        {
            ((global::TeamPushMsg)o).text = (string)v;
        }

        /// <summary>
        /// Converts the slot through ToObject and CheckCLRTypes to a string before storing it in
        /// text on the TeamPushMsg held by o.
        /// </summary>
        private static unsafe StackObject* AssignFromStack_text_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            AppDomain domain = __intp.AppDomain;
            object raw = StackObject.ToObject(ptr_of_this_method, domain, __mStack);
            string value = (string)typeof(string).CheckCLRTypes(raw, ILRuntime.CLR.Utils.Extensions.TypeFlags.Default);
            ((global::TeamPushMsg)o).text = value;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Returns teamId boxed as a long.
        /// </summary>
        private static object get_teamId_2(ref object o)
        {
            return ((global::TeamPushMsg)o).teamId;
        }

        /// <summary>
        /// (long)v unboxes, so v must be a boxed long. A boxed int throws InvalidCastException.
        /// </summary>
        private static void set_teamId_2(ref object o, object v)
        {
            ((global::TeamPushMsg)o).teamId = (long)v;
        }
    }
}
