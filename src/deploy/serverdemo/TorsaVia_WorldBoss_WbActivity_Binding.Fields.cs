// 绑定生成时漏掉的 long / float 字段的栈读写（CopyToStack_* / AssignFromStack_*），与同名绑定类合为一个类。
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class TorsaVia_WorldBoss_WbActivity_Binding
    {
        /// <summary>
        /// Reads the long field endTime from the WbActivity held in o and pushes it onto the
        /// interpreter stack at __ret as the result.
        /// </summary>
        static StackObject* CopyToStack_endTime_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((TorsaVia.WorldBoss.WbActivity)o).endTime;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Converts the stack value at ptr_of_this_method with CheckCLRTypes, unboxes it to long,
        /// and stores it in endTime. The unboxing cast throws if the converted value is not a long.
        /// The stack pointer is returned unchanged.
        /// </summary>
        static StackObject* AssignFromStack_endTime_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int64 @endTime = (System.Int64)typeof(System.Int64).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((TorsaVia.WorldBoss.WbActivity)o).endTime = @endTime;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Reads curHp in the same way as the endTime getter.
        /// </summary>
        static StackObject* CopyToStack_curHp_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((TorsaVia.WorldBoss.WbActivity)o).curHp;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Writes curHp from the stack in the same way as endTime, including the cast that throws
        /// on anything but a long.
        /// </summary>
        static StackObject* AssignFromStack_curHp_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int64 @curHp = (System.Int64)typeof(System.Int64).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((TorsaVia.WorldBoss.WbActivity)o).curHp = @curHp;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Reads maxHp in the same way as the endTime getter.
        /// </summary>
        static StackObject* CopyToStack_maxHp_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((TorsaVia.WorldBoss.WbActivity)o).maxHp;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Writes maxHp from the stack in the same way as endTime. The returned pointer is the
        /// input pointer.
        /// </summary>
        static StackObject* AssignFromStack_maxHp_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int64 @maxHp = (System.Int64)typeof(System.Int64).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((TorsaVia.WorldBoss.WbActivity)o).maxHp = @maxHp;
            return ptr_of_this_method;
        }
    }
}
