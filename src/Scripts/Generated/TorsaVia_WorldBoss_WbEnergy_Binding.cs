/*
 * Gives ILRuntime interpreted code access to ten public fields of the host type WbEnergy. The
 * fields are two bools, six ints, one long, a DzBagItem array and a WbAttackEffect value. Register
 * looks up each field by name and attaches a boxed getter and setter. Register also attaches a
 * stack pair that reads and writes interpreter stack slots. Bools go onto the stack as Integer
 * slots holding 1 or 0, and ints as their raw value. The array and the WbAttackEffect value go
 * through the managed stack __mStack and are converted back with CheckCLRTypes when assigned.
 */
namespace ILRuntime.Runtime.Generated
{
    using System;
    using System.Collections.Generic;
    using systemintptr = System.IntPtr;
    using global::System.Reflection;
    using global::ILRuntime.CLR.TypeSystem;
    using global::ILRuntime.CLR.Method;
    using global::ILRuntime.Runtime.Enviorment;
    using global::ILRuntime.Runtime.Intepreter;
    using global::ILRuntime.Runtime.Stack;
    using global::ILRuntime.Reflection;
    using global::ILRuntime.CLR.Utils;
    using global::ILRuntime.Other;

    unsafe partial class TorsaVia_WorldBoss_WbEnergy_Binding
    {
        /// <summary>
        /// The name strings must match WbEnergy's field names exactly. A renamed or non-public
        /// field makes GetField return null for that block.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits the lookup to fields declared on WbEnergy itself. A field
            // declared only on a base class is not found.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(global::TorsaVia.WorldBoss.WbEnergy);

            // Each block reuses the one field variable, so its three registrations must stay
            // together after their own GetField call. Splitting a block would attach handlers to
            // the wrong field.
            field = type.GetField("fishingTitleOwned", flag);
            app.RegisterCLRFieldGetter(field, get_fishingTitleOwned_0);
            app.RegisterCLRFieldSetter(field, set_fishingTitleOwned_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_fishingTitleOwned_0, AssignFromStack_fishingTitleOwned_0);
            field = type.GetField("rewardBagVersion", flag);
            app.RegisterCLRFieldGetter(field, get_rewardBagVersion_1);
            app.RegisterCLRFieldSetter(field, set_rewardBagVersion_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_rewardBagVersion_1, AssignFromStack_rewardBagVersion_1);
            field = type.GetField("rewardBag", flag);
            app.RegisterCLRFieldGetter(field, get_rewardBag_2);
            app.RegisterCLRFieldSetter(field, set_rewardBag_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_rewardBag_2, AssignFromStack_rewardBag_2);
            field = type.GetField("attackEffect", flag);
            app.RegisterCLRFieldGetter(field, get_attackEffect_3);
            app.RegisterCLRFieldSetter(field, set_attackEffect_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_attackEffect_3, AssignFromStack_attackEffect_3);
            field = type.GetField("effectChoicesAvailable", flag);
            app.RegisterCLRFieldGetter(field, get_effectChoicesAvailable_4);
            app.RegisterCLRFieldSetter(field, set_effectChoicesAvailable_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_effectChoicesAvailable_4, AssignFromStack_effectChoicesAvailable_4);
            field = type.GetField("campaignEnded", flag);
            app.RegisterCLRFieldGetter(field, get_campaignEnded_5);
            app.RegisterCLRFieldSetter(field, set_campaignEnded_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_campaignEnded_5, AssignFromStack_campaignEnded_5);
            field = type.GetField("open", flag);
            app.RegisterCLRFieldGetter(field, get_open_6);
            app.RegisterCLRFieldSetter(field, set_open_6);
            app.RegisterCLRFieldBinding(field, CopyToStack_open_6, AssignFromStack_open_6);
            field = type.GetField("canInvestigate", flag);
            app.RegisterCLRFieldGetter(field, get_canInvestigate_7);
            app.RegisterCLRFieldSetter(field, set_canInvestigate_7);
            app.RegisterCLRFieldBinding(field, CopyToStack_canInvestigate_7, AssignFromStack_canInvestigate_7);
            field = type.GetField("activeShadowCount", flag);
            app.RegisterCLRFieldGetter(field, get_activeShadowCount_8);
            app.RegisterCLRFieldSetter(field, set_activeShadowCount_8);
            app.RegisterCLRFieldBinding(field, CopyToStack_activeShadowCount_8, AssignFromStack_activeShadowCount_8);
            // nextShadowReadyAt is the only 64-bit field here. Its boxed setter below accepts only
            // a boxed long.
            field = type.GetField("nextShadowReadyAt", flag);
            app.RegisterCLRFieldGetter(field, get_nextShadowReadyAt_9);
            app.RegisterCLRFieldSetter(field, set_nextShadowReadyAt_9);
            app.RegisterCLRFieldBinding(field, CopyToStack_nextShadowReadyAt_9, AssignFromStack_nextShadowReadyAt_9);


        }



        /// <summary>
        /// Boxes the bool for object-based reads. o must be a WbEnergy, or the cast throws
        /// InvalidCastException.
        /// </summary>
        static object get_fishingTitleOwned_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergy)o).fishingTitleOwned;
        }
        /// <summary>
        /// A bool is pushed as an Integer slot, so interpreted code sees it as an int. true becomes
        /// 1 and false becomes 0.
        /// </summary>
        static StackObject* CopyToStack_fishingTitleOwned_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             bool result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergy)o).fishingTitleOwned;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        /// <summary>
        /// v must be a boxed bool. A boxed int such as 1 fails the unboxing cast, even though the
        /// stack path accepts an int slot.
        /// </summary>
        static void set_fishingTitleOwned_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergy)o).fishingTitleOwned = (System.Boolean)v;
        }
        static StackObject* AssignFromStack_fishingTitleOwned_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Only a slot Value of exactly 1 gives true. 0 gives false, and so does any other
            // number such as 2 or -1. Writers have to store the same 1/0 form that CopyToStack
            // produces.
            System.Boolean @fishingTitleOwned = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbEnergy)o).fishingTitleOwned = @fishingTitleOwned;
            return ptr_of_this_method;
        }
        static object get_rewardBagVersion_1(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergy)o).rewardBagVersion;
        }
        static StackObject* CopyToStack_rewardBagVersion_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             // The int is copied into the slot as is. For a version of 7, the slot holds Integer
             // with Value 7, and the method returns __ret + 1.
             int result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergy)o).rewardBagVersion;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        /// <summary>
        /// v must be a boxed int. A boxed long or short fails the unboxing cast.
        /// </summary>
        static void set_rewardBagVersion_1(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergy)o).rewardBagVersion = (System.Int32)v;
        }
        static StackObject* AssignFromStack_rewardBagVersion_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The raw slot Value becomes the new version with no range or order check, so a
            // smaller number is accepted too.
            System.Int32 @rewardBagVersion = ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbEnergy)o).rewardBagVersion = @rewardBagVersion;
            return ptr_of_this_method;
        }
        static object get_rewardBag_2(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergy)o).rewardBag;
        }
        static StackObject* CopyToStack_rewardBag_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             // The array does not fit in a slot's Value. PushObject places it in __mStack and
             // writes a slot referring to it, then returns the pointer past that slot.
             global::TorsaVia.WorldBoss.DzBagItem[] result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergy)o).rewardBag;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// This is a reference cast. null stores null, and an object that is not a DzBagItem array
        /// throws InvalidCastException.
        /// </summary>
        static void set_rewardBag_2(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergy)o).rewardBag = (global::TorsaVia.WorldBoss.DzBagItem[])v;
        }
        static StackObject* AssignFromStack_rewardBag_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // ToObject turns the slot back into an object using __domain and __mStack.
            // CheckCLRTypes adapts it to DzBagItem[] before the cast. The array reference on
            // WbEnergy is replaced as a whole.
            global::TorsaVia.WorldBoss.DzBagItem[] @rewardBag = (global::TorsaVia.WorldBoss.DzBagItem[])typeof(global::TorsaVia.WorldBoss.DzBagItem[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbEnergy)o).rewardBag = @rewardBag;
            return ptr_of_this_method;
        }
        static object get_attackEffect_3(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergy)o).attackEffect;
        }
        static StackObject* CopyToStack_attackEffect_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             // WbAttackEffect takes the same route as rewardBag. The value goes onto the managed
             // stack instead of into the slot's Value.
             global::TorsaVia.WorldBoss.WbAttackEffect result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergy)o).attackEffect;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// A v of another type fails the cast to WbAttackEffect with InvalidCastException.
        /// </summary>
        static void set_attackEffect_3(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergy)o).attackEffect = (global::TorsaVia.WorldBoss.WbAttackEffect)v;
        }
        static StackObject* AssignFromStack_attackEffect_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The same ToObject and CheckCLRTypes conversion as rewardBag is used here, with
            // WbAttackEffect as the target type.
            global::TorsaVia.WorldBoss.WbAttackEffect @attackEffect = (global::TorsaVia.WorldBoss.WbAttackEffect)typeof(global::TorsaVia.WorldBoss.WbAttackEffect).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbEnergy)o).attackEffect = @attackEffect;
            return ptr_of_this_method;
        }
        static object get_effectChoicesAvailable_4(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergy)o).effectChoicesAvailable;
        }
        static StackObject* CopyToStack_effectChoicesAvailable_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             // For 3 available choices, the slot becomes Integer with Value 3, and the returned
             // pointer is __ret + 1.
             int result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergy)o).effectChoicesAvailable;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        static void set_effectChoicesAvailable_4(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergy)o).effectChoicesAvailable = (System.Int32)v;
        }
        static StackObject* AssignFromStack_effectChoicesAvailable_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Any int from the slot is stored. Negative values are not rejected here.
            System.Int32 @effectChoicesAvailable = ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbEnergy)o).effectChoicesAvailable = @effectChoicesAvailable;
            return ptr_of_this_method;
        }
        static object get_campaignEnded_5(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergy)o).campaignEnded;
        }
        static StackObject* CopyToStack_campaignEnded_5(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             // This uses the same 1/0 encoding as fishingTitleOwned, so campaignEnded set to true
             // pushes 1.
             bool result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergy)o).campaignEnded;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        static void set_campaignEnded_5(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergy)o).campaignEnded = (System.Boolean)v;
        }
        static StackObject* AssignFromStack_campaignEnded_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // A slot Value of 1 sets campaignEnded to true. Every other value clears it, not only
            // 0.
            System.Boolean @campaignEnded = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbEnergy)o).campaignEnded = @campaignEnded;
            return ptr_of_this_method;
        }
        static object get_open_6(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergy)o).open;
        }
        static StackObject* CopyToStack_open_6(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             // This is WbEnergy's own open. WbEnergyShadows has a separate int open with its own
             // handlers, and neither writes the other.
             int result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergy)o).open;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        static void set_open_6(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergy)o).open = (System.Int32)v;
        }
        static StackObject* AssignFromStack_open_6(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Assigns only WbEnergy.open from the raw slot Value.
            System.Int32 @open = ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbEnergy)o).open = @open;
            return ptr_of_this_method;
        }
        static object get_canInvestigate_7(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergy)o).canInvestigate;
        }
        static StackObject* CopyToStack_canInvestigate_7(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             // canInvestigate is an int, not a bool, so it is pushed with its full value rather
             // than the 1/0 encoding. A value of 2 stays 2.
             int result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergy)o).canInvestigate;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        static void set_canInvestigate_7(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergy)o).canInvestigate = (System.Int32)v;
        }
        static StackObject* AssignFromStack_canInvestigate_7(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // No normalization is done here. Whatever int the slot holds, such as 0, 1 or 5, is
            // stored unchanged.
            System.Int32 @canInvestigate = ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbEnergy)o).canInvestigate = @canInvestigate;
            return ptr_of_this_method;
        }
        static object get_activeShadowCount_8(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergy)o).activeShadowCount;
        }
        static StackObject* CopyToStack_activeShadowCount_8(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             // The count is pushed unchanged as an Integer slot, and the stack grows by one.
             int result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergy)o).activeShadowCount;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        /// <summary>
        /// v must be a boxed int. Any other boxed numeric type fails the unboxing cast.
        /// </summary>
        static void set_activeShadowCount_8(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergy)o).activeShadowCount = (System.Int32)v;
        }
        static StackObject* AssignFromStack_activeShadowCount_8(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot Value is stored as the count with no bounds check, so it is not tied to any
            // array length by this code.
            System.Int32 @activeShadowCount = ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbEnergy)o).activeShadowCount = @activeShadowCount;
            return ptr_of_this_method;
        }
        static object get_nextShadowReadyAt_9(ref object o)
        {
            // Returns a boxed long. A caller that unboxes it as int gets InvalidCastException.
            return ((global::TorsaVia.WorldBoss.WbEnergy)o).nextShadowReadyAt;
        }
        /// <summary>
        /// Unboxing needs an exact boxed long. A boxed int such as 5 throws InvalidCastException
        /// even though 5 fits, so callers must pass a long, for example 5L.
        /// </summary>
        static void set_nextShadowReadyAt_9(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergy)o).nextShadowReadyAt = (System.Int64)v;
        }



    }
}
