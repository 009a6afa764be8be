/*
 * Lets interpreted ILRuntime code read and write the nine public fields of ItemInstance, and call
 * its five-argument constructor, through direct typed accessors instead of per-access reflection.
 * Register looks each member up once. For every field it hands the AppDomain four delegates: an
 * object-based getter and setter, plus a stack pair that copies the field onto the interpreter's
 * evaluation stack or assigns it from a stack slot. Int fields are written inline into a stack
 * slot. Strings and the ItemType enum go through the object paths that use the managed list
 * __mStack. Ctor_0 stands in for the constructor call by reading its five arguments off the stack
 * and pushing the new instance.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Holds only static members; it is marked unsafe because the stack delegates take and return
    /// raw StackObject pointers.
    /// </summary>
    unsafe class ItemInstance_Binding
    {
        /// <summary>
        /// Each field gets the same three registrations, all keyed by the FieldInfo that GetField
        /// returns, so the name strings must match ItemInstance's declarations exactly.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits every lookup to members declared on ItemInstance itself, so a
            // field inherited from a base type would not be found by these calls.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::ItemInstance);
            // GetField returns null when no declared field matches the name and flags, and that
            // null is passed straight to the three registration calls below.
            field = type.GetField("instanceId", flag);
            app.RegisterCLRFieldGetter(field, get_instanceId_0);
            app.RegisterCLRFieldSetter(field, set_instanceId_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_instanceId_0, AssignFromStack_instanceId_0);
            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_1);
            app.RegisterCLRFieldSetter(field, set_id_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_1, AssignFromStack_id_1);
            field = type.GetField("affixStar", flag);
            app.RegisterCLRFieldGetter(field, get_affixStar_2);
            app.RegisterCLRFieldSetter(field, set_affixStar_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_affixStar_2, AssignFromStack_affixStar_2);
            field = type.GetField("affixId", flag);
            app.RegisterCLRFieldGetter(field, get_affixId_3);
            app.RegisterCLRFieldSetter(field, set_affixId_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_affixId_3, AssignFromStack_affixId_3);
            field = type.GetField("num", flag);
            app.RegisterCLRFieldGetter(field, get_num_4);
            app.RegisterCLRFieldSetter(field, set_num_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_num_4, AssignFromStack_num_4);
            field = type.GetField("itemType", flag);
            app.RegisterCLRFieldGetter(field, get_itemType_5);
            app.RegisterCLRFieldSetter(field, set_itemType_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_itemType_5, AssignFromStack_itemType_5);
            field = type.GetField("ammoNum", flag);
            app.RegisterCLRFieldGetter(field, get_ammoNum_6);
            app.RegisterCLRFieldSetter(field, set_ammoNum_6);
            app.RegisterCLRFieldBinding(field, CopyToStack_ammoNum_6, AssignFromStack_ammoNum_6);
            field = type.GetField("engineLevel", flag);
            app.RegisterCLRFieldGetter(field, get_engineLevel_7);
            app.RegisterCLRFieldSetter(field, set_engineLevel_7);
            app.RegisterCLRFieldBinding(field, CopyToStack_engineLevel_7, AssignFromStack_engineLevel_7);
            field = type.GetField("dropToken", flag);
            app.RegisterCLRFieldGetter(field, get_dropToken_8);
            app.RegisterCLRFieldSetter(field, set_dropToken_8);
            app.RegisterCLRFieldBinding(field, CopyToStack_dropToken_8, AssignFromStack_dropToken_8);


            // The types must match the constructor's parameters in order, string first; Ctor_0
            // reads the stack slots in this same order.
            args = new Type[]{typeof(System.String), typeof(System.Int32), typeof(System.Boolean), typeof(System.Int32), typeof(System.Int32)};
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);


        }


        /// <summary>
        /// Object-based getter: the field comes back as object, so int fields are boxed on each
        /// call, and an o that is not an ItemInstance throws InvalidCastException.
        /// </summary>
        static object get_instanceId_0(ref object o)
        {
            return ((global::ItemInstance)o).instanceId;
        }

        /// <summary>
        /// Pushes the string field into slot __ret by way of PushObject and __mStack, then returns
        /// the stack pointer that PushObject gives back.
        /// </summary>
        static StackObject* CopyToStack_instanceId_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ItemInstance)o).instanceId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// The cast leaves a null v as a null string and throws InvalidCastException for any value
        /// that is not a string.
        /// </summary>
        static void set_instanceId_0(ref object o, object v)
        {
            ((global::ItemInstance)o).instanceId = (System.String)v;
        }

        /// <summary>
        /// Turns the slot at ptr_of_this_method back into an object through __mStack, checks it
        /// against string with CheckCLRTypes, then stores it. The pointer is returned unchanged, so
        /// this method does not move the stack.
        /// </summary>
        static StackObject* AssignFromStack_instanceId_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @instanceId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::ItemInstance)o).instanceId = @instanceId;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Same object-based getter as instanceId, here for id.
        /// </summary>
        static object get_id_1(ref object o)
        {
            return ((global::ItemInstance)o).id;
        }

        /// <summary>
        /// Same reference push as instanceId, here for id.
        /// </summary>
        static StackObject* CopyToStack_id_1(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ItemInstance)o).id;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A null v stores null; any value that is not a string throws InvalidCastException.
        /// </summary>
        static void set_id_1(ref object o, object v)
        {
            ((global::ItemInstance)o).id = (System.String)v;
        }

        /// <summary>
        /// Same read-check-store sequence as instanceId; the returned pointer is the one passed in.
        /// </summary>
        static StackObject* AssignFromStack_id_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @id = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::ItemInstance)o).id = @id;
            return ptr_of_this_method;
        }

        /// <summary>
        /// The int is boxed into the returned object.
        /// </summary>
        static object get_affixStar_2(ref object o)
        {
            return ((global::ItemInstance)o).affixStar;
        }

        /// <summary>
        /// Int fields bypass __mStack: the slot is tagged Integer and the value is written inline.
        /// __ret + 1 is returned because an int fills exactly one StackObject; for affixStar = 3,
        /// slot __ret holds (Integer, 3) and the next free slot is __ret + 1.
        /// </summary>
        static StackObject* CopyToStack_affixStar_2(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ItemInstance)o).affixStar;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing cast: v must be a boxed Int32. A null throws NullReferenceException, and a
        /// boxed long or short throws InvalidCastException.
        /// </summary>
        static void set_affixStar_2(ref object o, object v)
        {
            ((global::ItemInstance)o).affixStar = (System.Int32)v;
        }

        /// <summary>
        /// The integer is read straight from the slot's Value without checking ObjectType, so the
        /// caller must have put an Int32 there.
        /// </summary>
        static StackObject* AssignFromStack_affixStar_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @affixStar = ptr_of_this_method->Value;
            ((global::ItemInstance)o).affixStar = @affixStar;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Boxed-object getter for the string field affixId.
        /// </summary>
        static object get_affixId_3(ref object o)
        {
            return ((global::ItemInstance)o).affixId;
        }

        /// <summary>
        /// affixId is a string, so it takes the PushObject path rather than the inline integer
        /// write used for affixStar.
        /// </summary>
        static StackObject* CopyToStack_affixId_3(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ItemInstance)o).affixId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A null v stores null; a value that is not a string throws InvalidCastException.
        /// </summary>
        static void set_affixId_3(ref object o, object v)
        {
            ((global::ItemInstance)o).affixId = (System.String)v;
        }

        /// <summary>
        /// Same read-check-store sequence as the other string fields, leaving the stack pointer
        /// where it was.
        /// </summary>
        static StackObject* AssignFromStack_affixId_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @affixId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::ItemInstance)o).affixId = @affixId;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Boxes num into an object.
        /// </summary>
        static object get_num_4(ref object o)
        {
            return ((global::ItemInstance)o).num;
        }

        /// <summary>
        /// Same inline integer write as affixStar: the slot is tagged Integer, takes num's value,
        /// and one slot is consumed.
        /// </summary>
        static StackObject* CopyToStack_num_4(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ItemInstance)o).num;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// v must be a boxed Int32 or the unboxing throws.
        /// </summary>
        static void set_num_4(ref object o, object v)
        {
            ((global::ItemInstance)o).num = (System.Int32)v;
        }

        /// <summary>
        /// Reads num directly from the slot's Value, with no type check on the slot.
        /// </summary>
        static StackObject* AssignFromStack_num_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @num = ptr_of_this_method->Value;
            ((global::ItemInstance)o).num = @num;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Returns the enum boxed as ItemType.
        /// </summary>
        static object get_itemType_5(ref object o)
        {
            return ((global::ItemInstance)o).itemType;
        }

        /// <summary>
        /// Although ItemType is an enum, it goes through the general PushObject path instead of the
        /// inline integer write used for the int fields.
        /// </summary>
        static StackObject* CopyToStack_itemType_5(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ItemInstance)o).itemType;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// v must be a boxed ItemType, or a boxed value that unboxes to it, or the cast throws.
        /// </summary>
        static void set_itemType_5(ref object o, object v)
        {
            ((global::ItemInstance)o).itemType = (global::ItemType)v;
        }

        /// <summary>
        /// ToObject turns the slot back into an object. CheckCLRTypes then converts it to ItemType,
        /// given the extra type-flags argument passed for this enum, before the cast.
        /// </summary>
        static StackObject* AssignFromStack_itemType_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ItemType @itemType = (global::ItemType)typeof(global::ItemType).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack), (ILRuntime.CLR.Utils.Extensions.TypeFlags)20);
            ((global::ItemInstance)o).itemType = @itemType;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Boxes ammoNum into an object.
        /// </summary>
        static object get_ammoNum_6(ref object o)
        {
            return ((global::ItemInstance)o).ammoNum;
        }

        /// <summary>
        /// Inline integer write: the slot is tagged Integer, holds ammoNum, and __ret + 1 is the
        /// next free slot.
        /// </summary>
        static StackObject* CopyToStack_ammoNum_6(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ItemInstance)o).ammoNum;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing cast; only a boxed Int32 succeeds.
        /// </summary>
        static void set_ammoNum_6(ref object o, object v)
        {
            ((global::ItemInstance)o).ammoNum = (System.Int32)v;
        }

        /// <summary>
        /// Reads ammoNum straight from the slot's Value.
        /// </summary>
        static StackObject* AssignFromStack_ammoNum_6(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @ammoNum = ptr_of_this_method->Value;
            ((global::ItemInstance)o).ammoNum = @ammoNum;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Boxes engineLevel into an object.
        /// </summary>
        static object get_engineLevel_7(ref object o)
        {
            return ((global::ItemInstance)o).engineLevel;
        }

        /// <summary>
        /// Same one-slot inline integer write as the other int fields.
        /// </summary>
        static StackObject* CopyToStack_engineLevel_7(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ItemInstance)o).engineLevel;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing cast; null or another boxed type throws.
        /// </summary>
        static void set_engineLevel_7(ref object o, object v)
        {
            ((global::ItemInstance)o).engineLevel = (System.Int32)v;
        }

        /// <summary>
        /// Reads engineLevel directly from the slot, with no type check.
        /// </summary>
        static StackObject* AssignFromStack_engineLevel_7(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @engineLevel = ptr_of_this_method->Value;
            ((global::ItemInstance)o).engineLevel = @engineLevel;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Returns the string field dropToken as object.
        /// </summary>
        static object get_dropToken_8(ref object o)
        {
            return ((global::ItemInstance)o).dropToken;
        }

        /// <summary>
        /// dropToken is a string field, so it is pushed through PushObject.
        /// </summary>
        static StackObject* CopyToStack_dropToken_8(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ItemInstance)o).dropToken;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A null v stores null; a value that is not a string throws InvalidCastException.
        /// </summary>
        static void set_dropToken_8(ref object o, object v)
        {
            ((global::ItemInstance)o).dropToken = (System.String)v;
        }

        /// <summary>
        /// Same read-check-store sequence as the other string fields; the pointer comes back
        /// unchanged.
        /// </summary>
        static StackObject* AssignFromStack_dropToken_8(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @dropToken = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::ItemInstance)o).dropToken = @dropToken;
            return ptr_of_this_method;
        }



        /// <summary>
        /// Stands in for new ItemInstance(string, int, bool, int, int). Arguments sit on the stack
        /// in call order, so the last is at __esp - 1 and the first at __esp - 5. For ("a", 3,
        /// true, 10, 7), the slots from __esp - 5 upward hold "a", 3, 1, 10, 7.
        /// </summary>
        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The result is written where the first argument was, so the five argument slots
            // collapse into one result slot.
            StackObject* __ret = ILIntepreter.Minus(__esp, 5);
            StackObject* ptr_of_this_method;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            // The fifth argument is read as a plain int from the slot's Value.
            System.Int32 _dropToken = ptr_of_this_method->Value;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            System.Int32 _ammoNum = ptr_of_this_method->Value;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 3);
            // A bool is stored as an integer; only exactly 1 reads as true, and any other value, 0
            // or 2 alike, gives false.
            System.Boolean _isEngine = ptr_of_this_method->Value == 1;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 4);
            System.Int32 _num = ptr_of_this_method->Value;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 5);
            // The string argument is the only one resolved through __mStack and checked with
            // CheckCLRTypes.
            System.String @_instanceId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // Free is called only on the string argument's slot, after its value has been read;
            // the four value slots above it are read without freeing.
            __intp.Free(ptr_of_this_method);
            global::ItemInstance obj_result_of_this_method = new global::ItemInstance(@_instanceId, _num, _isEngine, _ammoNum, _dropToken);
            // PushObject writes the new instance at __ret, the former first-argument slot, and
            // returns the stack top just above it.
            return ILIntepreter.PushObject(__ret, __mStack, obj_result_of_this_method);
        }

    }
}
