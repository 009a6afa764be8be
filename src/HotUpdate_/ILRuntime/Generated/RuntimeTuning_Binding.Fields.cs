// 绑定生成时漏掉的 long / float 字段的栈读写（CopyToStack_* / AssignFromStack_*），与同名绑定类合为一个类。
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class RuntimeTuning_Binding
    {
        /// <summary>
        /// Getter used when interpreted code reads the static
        /// RuntimeTuning.BattleCommandTimeoutSec. The current value is pushed at __ret, and the
        /// pointer PushObject returns becomes the new stack top. The object parameter is unused
        /// because the field is static.
        /// </summary>
        static StackObject* CopyToStack_BattleCommandTimeoutSec_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.BattleCommandTimeoutSec;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Setter counterpart: the stack value is converted through CheckCLRTypes, cast to float
        /// and stored in the static field. The incoming pointer is returned unchanged.
        /// </summary>
        static StackObject* AssignFromStack_BattleCommandTimeoutSec_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The cast expects the stack to hold a float value; a value of another type fails here
            // before the field is touched.
            float @BattleCommandTimeoutSec = (float)typeof(float).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            global::RuntimeTuning.BattleCommandTimeoutSec = @BattleCommandTimeoutSec;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Same read pattern for CatchUpSpeed. Interpreted and native code share the one static
        /// field, so a write from either side is seen by the other.
        /// </summary>
        static StackObject* CopyToStack_CatchUpSpeed_10(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.CatchUpSpeed;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Same write pattern for CatchUpSpeed: it converts to float and then assigns the static
        /// field.
        /// </summary>
        static StackObject* AssignFromStack_CatchUpSpeed_10(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            float @CatchUpSpeed = (float)typeof(float).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            global::RuntimeTuning.CatchUpSpeed = @CatchUpSpeed;
            return ptr_of_this_method;
        }

        /// <summary>
        /// EncounterRateScale uses the same getter and setter pair as the two fields above.
        /// </summary>
        static StackObject* CopyToStack_EncounterRateScale_13(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.EncounterRateScale;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static StackObject* AssignFromStack_EncounterRateScale_13(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            float @EncounterRateScale = (float)typeof(float).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            global::RuntimeTuning.EncounterRateScale = @EncounterRateScale;
            return ptr_of_this_method;
        }
    }
}
