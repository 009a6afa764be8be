/*
 * Lets interpreted code read and write the four public fields of WbSkinLotteryResult: tier, family
 * and name as strings, and num as an int. Register has to run against the AppDomain before scripts
 * touch these fields. For each field it finds the field by reflection, then attaches a boxed
 * getter and setter plus a pair of callbacks that copy the value onto, and assign it from, an
 * interpreter stack slot. String values are handed over as object references, while num is held
 * inline in the slot. Register also adds an array factory for this type, which is the element type
 * of WbSkinLotteryState.results.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    class TorsaVia_WorldBoss_WbSkinLotteryResult_Binding
    {
        public unsafe static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits the lookup to fields declared on this type itself, so inherited
            // fields are not found. Public combined with both Instance and Static matches either
            // kind of field.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WbSkinLotteryResult);
            args = new Type[]{};
            // No IgnoreCase flag is set, so each name must match the field's declared spelling
            // exactly. If no field matches, GetField returns null, and that null is what the
            // following calls receive.
            field = type.GetField("tier", flag);
            // The getter and setter work on boxed objects, for callers that pass the target and
            // the value as plain object references.
            app.RegisterCLRFieldGetter(field, get_tier_0);
            app.RegisterCLRFieldSetter(field, set_tier_0);
            // The copy and assign pair reads and writes the field directly through interpreter
            // stack slots, without going through the boxed getter and setter.
            app.RegisterCLRFieldBinding(field, CopyToStack_tier_0, AssignFromStack_tier_0);
            field = type.GetField("num", flag);
            app.RegisterCLRFieldGetter(field, get_num_1);
            app.RegisterCLRFieldSetter(field, set_num_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_num_1, AssignFromStack_num_1);
            field = type.GetField("family", flag);
            app.RegisterCLRFieldGetter(field, get_family_2);
            app.RegisterCLRFieldSetter(field, set_family_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_family_2, AssignFromStack_family_2);
            field = type.GetField("name", flag);
            app.RegisterCLRFieldGetter(field, get_name_3);
            app.RegisterCLRFieldSetter(field, set_name_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_name_3, AssignFromStack_name_3);

            // The lambda receives the requested length s, so s = 5 allocates a WbSkinLotteryResult
            // array with 5 elements.
            app.RegisterCLRCreateArrayInstance(type, s => new global::TorsaVia.WorldBoss.WbSkinLotteryResult[s]);
        }


        /// <summary>
        /// o is the target instance, passed by ref. If it is not a WbSkinLotteryResult, the cast
        /// throws InvalidCastException.
        /// </summary>
        static object get_tier_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).tier;
        }
        /// <summary>
        /// tier is a reference, so it goes through PushObject together with the managed object
        /// stack __mStack. The returned pointer is the next free slot after __ret.
        /// </summary>
        static unsafe StackObject* CopyToStack_tier_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).tier;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// A null v stores a null tier. A boxed non-string value makes the cast throw.
        /// </summary>
        static void set_tier_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).tier = (System.String)v;
        }
        /// <summary>
        /// Reads the slot at ptr_of_this_method, runs the value through String's CheckCLRTypes,
        /// casts it and assigns it. The pointer comes back unchanged, so the caller controls how
        /// the stack moves.
        /// </summary>
        static unsafe StackObject* AssignFromStack_tier_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @tier = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).tier = @tier;
            return ptr_of_this_method;
        }
        static object get_num_1(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).num;
        }
        static unsafe StackObject* CopyToStack_num_1(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).num;
            // num is an int, so it is stored inline in Value and tagged Integer rather than pushed
            // as an object. This takes exactly one slot, hence __ret + 1.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        /// <summary>
        /// Unboxing with (System.Int32) needs a boxed int exactly. For example, (object)5 works,
        /// but (object)5L throws InvalidCastException instead of being converted.
        /// </summary>
        static void set_num_1(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).num = (System.Int32)v;
        }
        static unsafe StackObject* AssignFromStack_num_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The int is read straight from the slot's Value, with no managed stack lookup and no
            // CheckCLRTypes call, because it is a primitive held inline.
            System.Int32 @num = (int)ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).num = @num;
            return ptr_of_this_method;
        }
        static object get_family_2(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).family;
        }
        static unsafe StackObject* CopyToStack_family_2(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).family;
            // Works like the tier copy: the family string is passed by reference through __mStack.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_family_2(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).family = (System.String)v;
        }
        static unsafe StackObject* AssignFromStack_family_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // If the slot refers to an object that is not a string, the cast after CheckCLRTypes
            // throws before the field is written.
            System.String @family = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).family = @family;
            return ptr_of_this_method;
        }
        static object get_name_3(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).name;
        }
        static unsafe StackObject* CopyToStack_name_3(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).name;
            // The name string is pushed by reference in the same way as tier and family.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_name_3(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).name = (System.String)v;
        }
        static unsafe StackObject* AssignFromStack_name_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // As with family, the cast fails on a non-string object, and the name field is then
            // left unchanged.
            System.String @name = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbSkinLotteryResult)o).name = @name;
            return ptr_of_this_method;
        }



    }
}
