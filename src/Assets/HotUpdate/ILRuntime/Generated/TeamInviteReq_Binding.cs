/*
 * Binds the TeamInviteReq message type for the interpreter. Register wires the instance string
 * field targetName to object-based and stack-based accessors. It also redirects the parameterless
 * constructor so that interpreted code can create instances directly. Each field handler casts the
 * received object to TeamInviteReq before it touches targetName.
 */
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    internal class TeamInviteReq_Binding
    {
        public static unsafe void Register(AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            MethodBase method;
            FieldInfo field;
            System.Type[] args;
            System.Type type = typeof(global::TeamInviteReq);

            field = type.GetField("targetName", flag);
            app.RegisterCLRFieldGetter(field, get_targetName_0);
            app.RegisterCLRFieldSetter(field, set_targetName_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_targetName_0, AssignFromStack_targetName_0);

            // An empty argument array passed to GetConstructor selects the public parameterless
            // constructor.
            args = new System.Type[0];
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }

        private static object get_targetName_0(ref object o)
        {
            // o is cast to TeamInviteReq, so a reference of another type throws
            // InvalidCastException.
            return ((global::TeamInviteReq)o).targetName;
        }

        private static unsafe StackObject* CopyToStack_targetName_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            string value = ((global::TeamInviteReq)o).targetName;
            return ILIntepreter.PushObject(__ret, __mStack, value, false);
        }

        private static void set_targetName_0(ref object o, object v)
        {
            ((global::TeamInviteReq)o).targetName = (string)v;
        }

        /// <summary>
        /// Converts the stack slot to a CLR object, passes it through CheckCLRTypes for string, and
        /// writes it into the instance held by o. The unchanged pointer leaves the stack where it
        /// was.
        /// </summary>
        private static unsafe StackObject* AssignFromStack_targetName_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            AppDomain domain = __intp.AppDomain;
            object raw = StackObject.ToObject(ptr_of_this_method, domain, __mStack);
            string value = (string)typeof(string).CheckCLRTypes(raw, ILRuntime.CLR.Utils.Extensions.TypeFlags.Default);
            ((global::TeamInviteReq)o).targetName = value;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Constructor redirect. Minus(__esp, 0) keeps the write position at __esp because the
        /// constructor takes no arguments. The new instance is pushed there as a reference, which
        /// leaves the stack one slot higher. isNewObj is not consulted.
        /// </summary>
        private static unsafe StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            StackObject* ret = ILIntepreter.Minus(__esp, 0);
            var instance = new global::TeamInviteReq();
            return ILIntepreter.PushObject(ret, __mStack, instance, false);
        }
    }
}
