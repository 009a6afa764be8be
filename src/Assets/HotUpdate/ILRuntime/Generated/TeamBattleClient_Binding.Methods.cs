/*
 * Each redirect pulls its arguments off the ILRuntime interpreter stack and calls the matching
 * static TeamBattleClient method directly, so hot-update code reaches these methods without
 * reflection. Arguments sit in push order: the last parameter is at __esp-1 and the first at __esp
 * minus the argument count. Strings come from the managed object list and their slot is freed;
 * long and int values are read straight from the slot. Each method returns __esp minus its
 * argument count and pushes no result.
 */
using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    // TeamBattleClient_Binding 里登记的带参数方法的重定向（热更层调 RequestAbort / OnInvitedToBattle / LeaveRoom / OnFrame）。
    internal partial class TeamBattleClient_Binding
    {
        private static unsafe StackObject* RequestAbort_6(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // With two arguments, the returned pointer lands on the first argument's slot, which
            // pops both.
            StackObject* __ret = ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            System.String @reason = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            // The 64-bit id is read as eight bytes starting at the slot's value field, with no
            // managed object to free.
            System.Int64 @roomId = *(long*)&ptr_of_this_method->Value;

            global::TeamBattleClient.RequestAbort(@roomId, @reason);
            return __ret;
        }

        private static unsafe StackObject* OnInvitedToBattle_7(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 3);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            System.String @text = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            System.Int64 @hostId = *(long*)&ptr_of_this_method->Value;

            ptr_of_this_method = ILIntepreter.Minus(__esp, 3);
            System.Int64 @roomId = *(long*)&ptr_of_this_method->Value;

            global::TeamBattleClient.OnInvitedToBattle(@roomId, @hostId, @text);
            return __ret;
        }

        private static unsafe StackObject* LeaveRoom_8(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            StackObject* ptr_of_this_method;
            // A single long argument needs no domain lookup and no freed object, so the return
            // slot is just __esp-1.
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            System.Int64 @roomId = *(long*)&ptr_of_this_method->Value;

            global::TeamBattleClient.LeaveRoom(@roomId);
            return __ret;
        }

        private static unsafe StackObject* OnFrame_10(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 3);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            System.String @data = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            System.Int64 @from = *(long*)&ptr_of_this_method->Value;

            ptr_of_this_method = ILIntepreter.Minus(__esp, 3);
            // An int fits in the slot's value field, so type is read without a pointer cast.
            System.Int32 @type = ptr_of_this_method->Value;

            global::TeamBattleClient.OnFrame(@type, @from, @data);
            return __ret;
        }
    }
}
