// 绑定生成时漏掉的 long / float 字段的栈读写（CopyToStack_* / AssignFromStack_*），与同名绑定类合为一个类。
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class BattleParam_Binding
    {
        /// <summary>
        /// Pushes the current static BattleParam.locX onto the interpreter stack at __ret; no
        /// instance is read because the field is static.
        /// </summary>
        static StackObject* CopyToStack_locX_5(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::BattleParam.locX;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Reads the value at ptr_of_this_method, converts it to float through CheckCLRTypes and
        /// writes it to BattleParam.locX. It returns the same pointer, so the caller's stack
        /// position is unchanged.
        /// </summary>
        static StackObject* AssignFromStack_locX_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Single @locX = (System.Single)typeof(System.Single).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            global::BattleParam.locX = @locX;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Same as the locX getter, for BattleParam.locY.
        /// </summary>
        static StackObject* CopyToStack_locY_6(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::BattleParam.locY;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Same as the locX setter, converting to float and storing into BattleParam.locY.
        /// </summary>
        static StackObject* AssignFromStack_locY_6(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Single @locY = (System.Single)typeof(System.Single).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            global::BattleParam.locY = @locY;
            return ptr_of_this_method;
        }
    }
}
