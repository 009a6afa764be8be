/*
 * Lets interpreted hot-update code reach static members of TeamBattleClient through direct stack
 * handlers instead of reflective invocation. Register finds each member by exact name and
 * parameter types, then gives the AppDomain a handler for each one: seven bool property getters,
 * four methods with fixed signatures, and the string field EncounterRejectTip. The getter handlers
 * share PushBool, which writes the result into the interpreter's value stack. The field handlers
 * read and write the static field directly, so they do not use the object reference they receive.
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
    internal partial class TeamBattleClient_Binding
    {
        public static unsafe void Register(AppDomain app)
        {
            // DeclaredOnly limits lookup to members declared on TeamBattleClient itself, so
            // inherited members are not matched. Instance and Static are both set so that one flag
            // set serves every lookup below.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            MethodBase method;
            FieldInfo field;
            System.Type[] args;
            System.Type type = typeof(global::TeamBattleClient);

            // An empty type array selects the parameterless overload, which for a get_ name is the
            // property getter.
            args = new System.Type[0];
            method = type.GetMethod("get_HasRemoteMate", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_HasRemoteMate_0);

            args = new System.Type[0];
            method = type.GetMethod("get_WorldMoveLocked", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_WorldMoveLocked_1);

            args = new System.Type[0];
            method = type.GetMethod("get_InBattleNow", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_InBattleNow_2);

            args = new System.Type[0];
            method = type.GetMethod("get_RemoteSyncMode", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_RemoteSyncMode_3);

            args = new System.Type[0];
            method = type.GetMethod("get_RoomConfirmed", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_RoomConfirmed_4);

            args = new System.Type[0];
            method = type.GetMethod("get_RejoinPending", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_RejoinPending_5);

            // The argument array fixes the exact overload, here RequestAbort(long, string). An
            // overload with other parameter types or another parameter order is not chosen.
            args = new System.Type[] { typeof(long), typeof(string) };
            method = type.GetMethod("RequestAbort", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, RequestAbort_6);

            args = new System.Type[] { typeof(long), typeof(long), typeof(string) };
            method = type.GetMethod("OnInvitedToBattle", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, OnInvitedToBattle_7);

            args = new System.Type[] { typeof(long) };
            method = type.GetMethod("LeaveRoom", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, LeaveRoom_8);

            args = new System.Type[0];
            method = type.GetMethod("get_IsHostMode", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_IsHostMode_9);

            // OnFrame is matched on (int, long, string) in that order, so a reordered signature
            // would not resolve.
            args = new System.Type[] { typeof(int), typeof(long), typeof(string) };
            method = type.GetMethod("OnFrame", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, OnFrame_10);

            // Two registrations are made for the field: an object-based getter and setter, and a
            // stack-based copy and assign pair.
            field = type.GetField("EncounterRejectTip", flag);
            app.RegisterCLRFieldGetter(field, get_EncounterRejectTip_0);
            app.RegisterCLRFieldSetter(field, set_EncounterRejectTip_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_EncounterRejectTip_0, AssignFromStack_EncounterRejectTip_0);
        }

        /// <summary>
        /// Writes a bool result for a call that takes no arguments. Minus(__esp, 0) leaves the
        /// write position at __esp because nothing is popped. The value is stored as an Integer
        /// slot holding 1 for true or 0 for false, and the returned pointer is one slot past it,
        /// which becomes the new stack top.
        /// </summary>
        private static unsafe StackObject* PushBool(StackObject* __esp, bool value)
        {
            StackObject* ret = ILIntepreter.Minus(__esp, 0);
            ret->ObjectType = ObjectTypes.Integer;
            ret->Value = value ? 1 : 0;
            return ret + 1;
        }

        /// <summary>
        /// Redirect for the static HasRemoteMate getter. There is no instance or argument on the
        /// stack, so the result goes straight into the slot at __esp.
        /// </summary>
        private static unsafe StackObject* get_HasRemoteMate_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            return PushBool(__esp, global::TeamBattleClient.HasRemoteMate);
        }

        private static unsafe StackObject* get_WorldMoveLocked_1(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            return PushBool(__esp, global::TeamBattleClient.WorldMoveLocked);
        }

        private static unsafe StackObject* get_InBattleNow_2(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            return PushBool(__esp, global::TeamBattleClient.InBattleNow);
        }

        private static unsafe StackObject* get_RemoteSyncMode_3(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            return PushBool(__esp, global::TeamBattleClient.RemoteSyncMode);
        }

        private static unsafe StackObject* get_RoomConfirmed_4(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            return PushBool(__esp, global::TeamBattleClient.RoomConfirmed);
        }

        private static unsafe StackObject* get_RejoinPending_5(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            return PushBool(__esp, global::TeamBattleClient.RejoinPending);
        }

        /// <summary>
        /// Same pattern as the other bool getters: it reads the static IsHostMode and pushes it as
        /// 1 or 0.
        /// </summary>
        private static unsafe StackObject* get_IsHostMode_9(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            return PushBool(__esp, global::TeamBattleClient.IsHostMode);
        }

        /// <summary>
        /// EncounterRejectTip is static, so the o reference passed in is ignored and the string is
        /// returned as it stands.
        /// </summary>
        private static object get_EncounterRejectTip_0(ref object o)
        {
            return global::TeamBattleClient.EncounterRejectTip;
        }

        /// <summary>
        /// Pushes the field's string onto the managed object stack through PushObject. The final
        /// argument is false because a string is a reference type and needs no boxing.
        /// </summary>
        private static unsafe StackObject* CopyToStack_EncounterRejectTip_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            string value = global::TeamBattleClient.EncounterRejectTip;
            return ILIntepreter.PushObject(__ret, __mStack, value, false);
        }

        /// <summary>
        /// v is cast to string directly, so an object of any other type throws
        /// InvalidCastException.
        /// </summary>
        private static void set_EncounterRejectTip_0(ref object o, object v)
        {
            global::TeamBattleClient.EncounterRejectTip = (string)v;
        }

        /// <summary>
        /// Turns the value slot at ptr_of_this_method into a CLR object with ToObject, and lets
        /// CheckCLRTypes adapt it to string before the cast. The pointer comes back unchanged, so
        /// this handler does not move the stack.
        /// </summary>
        private static unsafe StackObject* AssignFromStack_EncounterRejectTip_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            AppDomain domain = __intp.AppDomain;
            object raw = StackObject.ToObject(ptr_of_this_method, domain, __mStack);
            global::TeamBattleClient.EncounterRejectTip = (string)typeof(string).CheckCLRTypes(raw, ILRuntime.CLR.Utils.Extensions.TypeFlags.Default);
            return ptr_of_this_method;
        }
    }
}
