/*
 * Lets the ILRuntime interpreter read and write the instance fields of MarketItemDto without
 * general reflection, and create MarketItemDto arrays. Register looks up each field by name and
 * attaches delegates to the AppDomain: a getter and setter that exchange boxed objects, and a
 * CopyToStack/AssignFromStack pair that moves the value straight between the object and an
 * interpreter stack slot. Integer fields travel as raw values inside the slot, while string fields
 * go through the managed object list __mStack. Register has to run on the AppDomain before
 * interpreted code touches these fields for the bindings to take effect.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
namespace ILRuntime.Runtime.Generated
{
    unsafe partial class MarketItemDto_Binding
    {
        /// <summary>
        /// Run once per AppDomain. Each GetField call matches an exact name, so after a field is
        /// renamed on MarketItemDto, GetField returns null and the registrations after it receive a
        /// null FieldInfo.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits the lookup to fields declared on MarketItemDto itself, so an
            // inherited field would not be found. Instance without Static skips static fields, and
            // NonPublic lets private fields bind too.
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(global::MarketItemDto);

            // Each field gets the same three registrations: boxed getter, boxed setter, then the
            // stack-level copy/assign pair. The numeric suffix on the delegate names only keeps
            // the per-field methods apart.
            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_0);
            app.RegisterCLRFieldSetter(field, set_id_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_0, AssignFromStack_id_0);
            field = type.GetField("price", flag);
            app.RegisterCLRFieldGetter(field, get_price_1);
            app.RegisterCLRFieldSetter(field, set_price_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_price_1, AssignFromStack_price_1);
            field = type.GetField("currency", flag);
            app.RegisterCLRFieldGetter(field, get_currency_2);
            app.RegisterCLRFieldSetter(field, set_currency_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_currency_2, AssignFromStack_currency_2);
            field = type.GetField("itemJson", flag);
            app.RegisterCLRFieldGetter(field, get_itemJson_3);
            app.RegisterCLRFieldSetter(field, set_itemJson_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_itemJson_3, AssignFromStack_itemJson_3);
            field = type.GetField("itemName", flag);
            app.RegisterCLRFieldGetter(field, get_itemName_4);
            app.RegisterCLRFieldSetter(field, set_itemName_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_itemName_4, AssignFromStack_itemName_4);
            field = type.GetField("sellerName", flag);
            app.RegisterCLRFieldGetter(field, get_sellerName_5);
            app.RegisterCLRFieldSetter(field, set_sellerName_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_sellerName_5, AssignFromStack_sellerName_5);
            field = type.GetField("expireAt", flag);
            app.RegisterCLRFieldGetter(field, get_expireAt_6);
            app.RegisterCLRFieldSetter(field, set_expireAt_6);
            app.RegisterCLRFieldBinding(field, CopyToStack_expireAt_6, AssignFromStack_expireAt_6);
            field = type.GetField("itemColor", flag);
            app.RegisterCLRFieldGetter(field, get_itemColor_7);
            app.RegisterCLRFieldSetter(field, set_itemColor_7);
            app.RegisterCLRFieldBinding(field, CopyToStack_itemColor_7, AssignFromStack_itemColor_7);
            field = type.GetField("category", flag);
            app.RegisterCLRFieldGetter(field, get_category_8);
            app.RegisterCLRFieldSetter(field, set_category_8);
            app.RegisterCLRFieldBinding(field, CopyToStack_category_8, AssignFromStack_category_8);


            // Lets the interpreter allocate a MarketItemDto array of length s directly. For
            // example, s = 10 gives ten elements that all start null.
            app.RegisterCLRCreateArrayInstance(type, s => new global::MarketItemDto[s]);
        }

        /// <summary>
        /// Returns id boxed as a long, so each call yields a separate object rather than a live
        /// view of the field.
        /// </summary>
        static object get_id_0(ref object o)
        {
            return ((global::MarketItemDto)o).id;
        }


        /// <summary>
        /// v must be a boxed Int64 because unboxing is exact. A boxed int such as 5 rather than 5L
        /// throws InvalidCastException, and null throws NullReferenceException.
        /// </summary>
        static void set_id_0(ref object o, object v)
        {
            ((global::MarketItemDto)o).id = (System.Int64)v;
        }


        static object get_price_1(ref object o)
        {
            return ((global::MarketItemDto)o).price;
        }


        static void set_price_1(ref object o, object v)
        {
            ((global::MarketItemDto)o).price = (System.Int64)v;
        }


        static object get_currency_2(ref object o)
        {
            return ((global::MarketItemDto)o).currency;
        }

        /// <summary>
        /// Writes currency into the slot at __ret, tagged Integer so the interpreter reads Value as
        /// an int, and returns the next free slot. With __ret at slot k the result points at k + 1,
        /// which tells the caller one value was pushed.
        /// </summary>
        static StackObject* CopyToStack_currency_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketItemDto)o).currency;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// (int)v unboxes exactly, so v must be a boxed Int32; a boxed long or short throws
        /// InvalidCastException.
        /// </summary>
        static void set_currency_2(ref object o, object v)
        {
            ((global::MarketItemDto)o).currency = (int)v;
        }


        /// <summary>
        /// Stores the value already sitting at ptr_of_this_method into currency and returns that
        /// pointer unchanged, leaving the stack position to the caller.
        /// </summary>
        static StackObject* AssignFromStack_currency_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Integer slots keep the number in Value, so no conversion or boxing happens here.
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::MarketItemDto)o).currency = value;
            return ptr_of_this_method;
        }



        static object get_itemJson_3(ref object o)
        {
            return ((global::MarketItemDto)o).itemJson;
        }

        /// <summary>
        /// A string reference cannot sit inside the slot itself, so PushObject stores it in
        /// __mStack and returns the advanced pointer, just as the integer variants return __ret +
        /// 1.
        /// </summary>
        static StackObject* CopyToStack_itemJson_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketItemDto)o).itemJson;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// This is a reference cast, so null is accepted and clears itemJson, while a non-string
        /// object throws InvalidCastException.
        /// </summary>
        static void set_itemJson_3(ref object o, object v)
        {
            ((global::MarketItemDto)o).itemJson = (System.String)v;
        }


        static StackObject* AssignFromStack_itemJson_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // ToObject turns the slot back into an object through __mStack, and CheckCLRTypes
            // converts it to the CLR String type before the cast.
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MarketItemDto)o).itemJson = value;
            return ptr_of_this_method;
        }



        static object get_itemName_4(ref object o)
        {
            return ((global::MarketItemDto)o).itemName;
        }

        /// <summary>
        /// itemName follows the same string path as itemJson, with the reference going to __mStack
        /// rather than into the slot.
        /// </summary>
        static StackObject* CopyToStack_itemName_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketItemDto)o).itemName;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_itemName_4(ref object o, object v)
        {
            ((global::MarketItemDto)o).itemName = (System.String)v;
        }


        static StackObject* AssignFromStack_itemName_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MarketItemDto)o).itemName = value;
            return ptr_of_this_method;
        }



        static object get_sellerName_5(ref object o)
        {
            return ((global::MarketItemDto)o).sellerName;
        }

        static StackObject* CopyToStack_sellerName_5(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketItemDto)o).sellerName;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_sellerName_5(ref object o, object v)
        {
            ((global::MarketItemDto)o).sellerName = (System.String)v;
        }


        static StackObject* AssignFromStack_sellerName_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MarketItemDto)o).sellerName = value;
            return ptr_of_this_method;
        }



        static object get_expireAt_6(ref object o)
        {
            return ((global::MarketItemDto)o).expireAt;
        }

        /// <summary>
        /// expireAt is held as a string, not a date type, so it moves through __mStack like the
        /// other text fields and nothing here parses it.
        /// </summary>
        static StackObject* CopyToStack_expireAt_6(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketItemDto)o).expireAt;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_expireAt_6(ref object o, object v)
        {
            ((global::MarketItemDto)o).expireAt = (System.String)v;
        }


        static StackObject* AssignFromStack_expireAt_6(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MarketItemDto)o).expireAt = value;
            return ptr_of_this_method;
        }



        static object get_itemColor_7(ref object o)
        {
            return ((global::MarketItemDto)o).itemColor;
        }

        /// <summary>
        /// itemColor is an int and goes into the slot the same way as currency.
        /// </summary>
        static StackObject* CopyToStack_itemColor_7(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketItemDto)o).itemColor;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_itemColor_7(ref object o, object v)
        {
            ((global::MarketItemDto)o).itemColor = (int)v;
        }


        static StackObject* AssignFromStack_itemColor_7(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::MarketItemDto)o).itemColor = value;
            return ptr_of_this_method;
        }



        static object get_category_8(ref object o)
        {
            return ((global::MarketItemDto)o).category;
        }

        /// <summary>
        /// category follows the integer path: the value goes in the slot and the pointer advances
        /// by one.
        /// </summary>
        static StackObject* CopyToStack_category_8(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketItemDto)o).category;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Requires a boxed Int32, as with currency and itemColor.
        /// </summary>
        static void set_category_8(ref object o, object v)
        {
            ((global::MarketItemDto)o).category = (int)v;
        }


        static StackObject* AssignFromStack_category_8(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Reads the raw int from the slot. Unlike the string fields, no __mStack lookup is
            // needed.
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::MarketItemDto)o).category = value;
            return ptr_of_this_method;
        }


    }
}
