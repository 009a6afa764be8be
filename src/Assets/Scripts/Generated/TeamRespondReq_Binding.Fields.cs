// 绑定生成时漏掉的 long / float 字段的栈读写（CopyToStack_* / AssignFromStack_*），与同名绑定类合为一个类。
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class TeamRespondReq_Binding
    {
        /// <summary>
        /// Reads teamId from the TeamRespondReq instance in o, pushes it through
        /// ILIntepreter.PushObject at __ret, and returns the stack pointer that PushObject hands
        /// back.
        /// </summary>
        static StackObject* CopyToStack_teamId_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TeamRespondReq)o).teamId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static StackObject* AssignFromStack_teamId_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Converts the stack slot at ptr_of_this_method into an object via the app domain,
            // passes it through CheckCLRTypes for Int64, then unboxes it and writes it into
            // teamId.
            System.Int64 @teamId = (System.Int64)typeof(System.Int64).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TeamRespondReq)o).teamId = @teamId;
            // Returns the same pointer it was given, so nothing is popped here.
            return ptr_of_this_method;
        }
    }
}
