/*
 * Exposes six public instance fields of TeamMemberDto to interpreted code, and registers an array
 * factory so the interpreter can allocate TeamMemberDto[] directly. Register pairs each field with
 * an object-based getter and setter plus stack-based copy and assign handlers. The int fields
 * inRange and isLeader travel as raw Integer slots, through PushInt on the way out and direct
 * reads of Value on the way in. The string fields locId and name go through the managed object
 * stack, and ReadString converts them on the way in. Every handler casts o to TeamMemberDto first,
 * so an object of another type throws.
 */
using System.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    internal partial class TeamMemberDto_Binding
    {
        public static unsafe void Register(AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo field;
            System.Type type = typeof(global::TeamMemberDto);

            field = type.GetField("accountId", flag);
            app.RegisterCLRFieldGetter(field, get_accountId_0);
            app.RegisterCLRFieldSetter(field, set_accountId_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_accountId_0, AssignFromStack_accountId_0);

            field = type.GetField("inRange", flag);
            app.RegisterCLRFieldGetter(field, get_inRange_1);
            app.RegisterCLRFieldSetter(field, set_inRange_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_inRange_1, AssignFromStack_inRange_1);

            field = type.GetField("locId", flag);
            app.RegisterCLRFieldGetter(field, get_locId_2);
            app.RegisterCLRFieldSetter(field, set_locId_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_locId_2, AssignFromStack_locId_2);

            field = type.GetField("name", flag);
            app.RegisterCLRFieldGetter(field, get_name_3);
            app.RegisterCLRFieldSetter(field, set_name_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_name_3, AssignFromStack_name_3);

            field = type.GetField("isLeader", flag);
            app.RegisterCLRFieldGetter(field, get_isLeader_4);
            app.RegisterCLRFieldSetter(field, set_isLeader_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_isLeader_4, AssignFromStack_isLeader_4);

            field = type.GetField("distance", flag);
            app.RegisterCLRFieldGetter(field, get_distance_5);
            app.RegisterCLRFieldSetter(field, set_distance_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_distance_5, AssignFromStack_distance_5);

            // The factory builds an array of whatever length the interpreter requests. A negative
            // size makes the array creation throw OverflowException.
            app.RegisterCLRCreateArrayInstance(type, size => new global::TeamMemberDto[size]);
        }

        /// <summary>
        /// Writes an int into the slot at __ret as an Integer and returns the next slot, which the
        /// interpreter takes as the new top. For example, isLeader = 1 leaves a slot with
        /// ObjectType Integer and Value 1.
        /// </summary>
        private static unsafe StackObject* PushInt(StackObject* __ret, int value)
        {
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = value;
            return __ret + 1;
        }

        /// <summary>
        /// Shared by the string assign handlers. ToObject resolves the slot to a CLR object, and
        /// CheckCLRTypes adapts it to string before the cast.
        /// </summary>
        private static unsafe string ReadString(ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            AppDomain domain = __intp.AppDomain;
            object raw = StackObject.ToObject(ptr_of_this_method, domain, __mStack);
            return (string)typeof(string).CheckCLRTypes(raw, ILRuntime.CLR.Utils.Extensions.TypeFlags.Default);
        }

        /// <summary>
        /// Returns accountId boxed as a long for object-based reads.
        /// </summary>
        private static object get_accountId_0(ref object o)
        {
            return ((global::TeamMemberDto)o).accountId;
        }

        /// <summary>
        /// (long)v unboxes, so v must be a boxed long. A boxed int here throws
        /// InvalidCastException.
        /// </summary>
        private static void set_accountId_0(ref object o, object v)
        {
            ((global::TeamMemberDto)o).accountId = (long)v;
        }

        private static object get_inRange_1(ref object o)
        {
            return ((global::TeamMemberDto)o).inRange;
        }

        private static unsafe StackObject* CopyToStack_inRange_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            return PushInt(__ret, ((global::TeamMemberDto)o).inRange);
        }

        /// <summary>
        /// (int)v needs a boxed int exactly. A boxed long or short throws InvalidCastException.
        /// </summary>
        private static void set_inRange_1(ref object o, object v)
        {
            ((global::TeamMemberDto)o).inRange = (int)v;
        }

        /// <summary>
        /// Reads the 32-bit Value of the slot without checking ObjectType, so the slot has to hold
        /// an Integer. The pointer is returned unchanged.
        /// </summary>
        private static unsafe StackObject* AssignFromStack_inRange_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ((global::TeamMemberDto)o).inRange = ptr_of_this_method->Value;
            return ptr_of_this_method;
        }

        private static object get_locId_2(ref object o)
        {
            return ((global::TeamMemberDto)o).locId;
        }

        private static unsafe StackObject* CopyToStack_locId_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            string value = ((global::TeamMemberDto)o).locId;
            return ILIntepreter.PushObject(__ret, __mStack, value, false);
        }

        private static void set_locId_2(ref object o, object v)
        {
            ((global::TeamMemberDto)o).locId = (string)v;
        }

        /// <summary>
        /// Uses ReadString, so locId receives whatever string CheckCLRTypes yields for the slot.
        /// </summary>
        private static unsafe StackObject* AssignFromStack_locId_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ((global::TeamMemberDto)o).locId = ReadString(__intp, ptr_of_this_method, __mStack);
            return ptr_of_this_method;
        }

        private static object get_name_3(ref object o)
        {
            return ((global::TeamMemberDto)o).name;
        }

        private static unsafe StackObject* CopyToStack_name_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            string value = ((global::TeamMemberDto)o).name;
            return ILIntepreter.PushObject(__ret, __mStack, value, false);
        }

        private static void set_name_3(ref object o, object v)
        {
            ((global::TeamMemberDto)o).name = (string)v;
        }

        private static unsafe StackObject* AssignFromStack_name_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ((global::TeamMemberDto)o).name = ReadString(__intp, ptr_of_this_method, __mStack);
            return ptr_of_this_method;
        }

        private static object get_isLeader_4(ref object o)
        {
            return ((global::TeamMemberDto)o).isLeader;
        }

        private static unsafe StackObject* CopyToStack_isLeader_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            return PushInt(__ret, ((global::TeamMemberDto)o).isLeader);
        }

        private static void set_isLeader_4(ref object o, object v)
        {
            ((global::TeamMemberDto)o).isLeader = (int)v;
        }

        /// <summary>
        /// isLeader is an int, not a bool, and takes the slot's Value verbatim. Any non-zero
        /// number, for example 5, is stored as 5 rather than being normalised to 1.
        /// </summary>
        private static unsafe StackObject* AssignFromStack_isLeader_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ((global::TeamMemberDto)o).isLeader = ptr_of_this_method->Value;
            return ptr_of_this_method;
        }

        private static object get_distance_5(ref object o)
        {
            return ((global::TeamMemberDto)o).distance;
        }

        /// <summary>
        /// (float)v requires a boxed float. A boxed double such as 2.5 throws InvalidCastException
        /// even though the number would fit.
        /// </summary>
        private static void set_distance_5(ref object o, object v)
        {
            ((global::TeamMemberDto)o).distance = (float)v;
        }
    }
}
