/*
 * Lets interpreted script code read and write the public data fields of EnemyConfig as native CLR
 * fields. Register looks up each field by name and attaches two access paths. The first is a
 * getter and setter pair that pass values as boxed objects. The second is a pair that moves values
 * straight between the field and an interpreter stack slot. The int fields hpMax, atk and def go
 * through the slot's Value directly. The string id and the item list go through the managed object
 * list. Register must run on the AppDomain before script code touches these fields.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;
using AutoList = ILRuntime.Other.UncheckedList<object>;

namespace ILRuntime.Runtime.Generated
{
    unsafe class EnemyConfig_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits the lookup to fields declared on EnemyConfig itself, not
            // inherited ones, while NonPublic lets a private field with the given name resolve as
            // well.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            Type[] args;
            Type type = typeof(global::EnemyConfig);

            FieldInfo field;
            Type[] Params;
            Type arg_ret;


            // Each field gets all three registrations against the same FieldInfo, so the boxed
            // path and the stack path both end up at one field.
            field = type.GetField("hpMax", flag);
            app.RegisterCLRFieldGetter(field, get_hpMax_0);
            app.RegisterCLRFieldSetter(field, set_hpMax_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_hpMax_0, AssignFromStack_hpMax_0);

            field = type.GetField("atk", flag);
            app.RegisterCLRFieldGetter(field, get_atk_1);
            app.RegisterCLRFieldSetter(field, set_atk_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_atk_1, AssignFromStack_atk_1);

            field = type.GetField("def", flag);
            app.RegisterCLRFieldGetter(field, get_def_2);
            app.RegisterCLRFieldSetter(field, set_def_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_def_2, AssignFromStack_def_2);

            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_3);
            app.RegisterCLRFieldSetter(field, set_id_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_3, AssignFromStack_id_3);

            field = type.GetField("getItemList", flag);
            app.RegisterCLRFieldGetter(field, get_getItemList_4);
            app.RegisterCLRFieldSetter(field, set_getItemList_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_getItemList_4, AssignFromStack_getItemList_4);


        }



        /// <summary>
        /// Returns the int boxed as object, for callers that use the object-based getter.
        /// </summary>
        static object get_hpMax_0(ref object o)
        {
            return ((global::EnemyConfig)o).hpMax;
        }

        /// <summary>
        /// Writes the int into the slot at __ret, tagged Integer, without boxing. It returns the
        /// next free slot, so if __ret is slot 5 the caller continues at slot 6.
        /// </summary>
        static StackObject* CopyToStack_hpMax_0(ref object o, ILIntepreter __intp, StackObject* __ret, AutoList __mStack)
        {
            var result_of_this_method = ((global::EnemyConfig)o).hpMax;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing needs exactly a boxed Int32: a boxed long, a short or null throws
        /// InvalidCastException here.
        /// </summary>
        static void set_hpMax_0(ref object o, object v)
        {
            ((global::EnemyConfig)o).hpMax = (System.Int32)v;
        }

        /// <summary>
        /// Reads the slot's Value as the int to store. The pointer comes back unchanged, so popping
        /// or freeing the slot is left to the caller.
        /// </summary>
        static StackObject* AssignFromStack_hpMax_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, AutoList __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            var @hpMax = ptr_of_this_method->Value;
            ((global::EnemyConfig)o).hpMax = @hpMax;
            return ptr_of_this_method;
        }

        static object get_atk_1(ref object o)
        {
            return ((global::EnemyConfig)o).atk;
        }

        /// <summary>
        /// Same Integer slot layout as hpMax, so any int-typed slot can feed atk.
        /// </summary>
        static StackObject* CopyToStack_atk_1(ref object o, ILIntepreter __intp, StackObject* __ret, AutoList __mStack)
        {
            var result_of_this_method = ((global::EnemyConfig)o).atk;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_atk_1(ref object o, object v)
        {
            ((global::EnemyConfig)o).atk = (System.Int32)v;
        }

        static StackObject* AssignFromStack_atk_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, AutoList __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            var @atk = ptr_of_this_method->Value;
            ((global::EnemyConfig)o).atk = @atk;
            return ptr_of_this_method;
        }

        static object get_def_2(ref object o)
        {
            return ((global::EnemyConfig)o).def;
        }

        /// <summary>
        /// def follows the hpMax layout: a value in Value, tag Integer, one slot used.
        /// </summary>
        static StackObject* CopyToStack_def_2(ref object o, ILIntepreter __intp, StackObject* __ret, AutoList __mStack)
        {
            var result_of_this_method = ((global::EnemyConfig)o).def;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_def_2(ref object o, object v)
        {
            ((global::EnemyConfig)o).def = (System.Int32)v;
        }

        static StackObject* AssignFromStack_def_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, AutoList __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            var @def = ptr_of_this_method->Value;
            ((global::EnemyConfig)o).def = @def;
            return ptr_of_this_method;
        }

        static object get_id_3(ref object o)
        {
            return ((global::EnemyConfig)o).id;
        }

        /// <summary>
        /// A string is a reference, so PushObject keeps it in __mStack and the slot only refers to
        /// it, unlike the int fields that sit in Value.
        /// </summary>
        static StackObject* CopyToStack_id_3(ref object o, ILIntepreter __intp, StackObject* __ret, AutoList __mStack)
        {
            var result_of_this_method = ((global::EnemyConfig)o).id;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A null v stays null through the cast, so this clears id. Any non-string object throws
        /// InvalidCastException.
        /// </summary>
        static void set_id_3(ref object o, object v)
        {
            ((global::EnemyConfig)o).id = (System.String)v;
        }

        static StackObject* AssignFromStack_id_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, AutoList __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // ToObject resolves the slot, including references held in __mStack, and CheckCLRTypes
            // adapts the result to String before the cast.
            var @id = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::EnemyConfig)o).id = @id;
            return ptr_of_this_method;
        }

        static object get_getItemList_4(ref object o)
        {
            return ((global::EnemyConfig)o).getItemList;
        }

        /// <summary>
        /// The list is pushed as an object reference, in the same way as id.
        /// </summary>
        static StackObject* CopyToStack_getItemList_4(ref object o, ILIntepreter __intp, StackObject* __ret, AutoList __mStack)
        {
            var result_of_this_method = ((global::EnemyConfig)o).getItemList;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_getItemList_4(ref object o, object v)
        {
            ((global::EnemyConfig)o).getItemList = (System.Collections.Generic.List<global::EnemyGetItem>)v;
        }

        /// <summary>
        /// The value on the stack must convert to List&lt;EnemyGetItem&gt;. A list of another
        /// element type fails the cast.
        /// </summary>
        static StackObject* AssignFromStack_getItemList_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, AutoList __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            var @getItemList = (System.Collections.Generic.List<global::EnemyGetItem>)typeof(System.Collections.Generic.List<global::EnemyGetItem>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::EnemyConfig)o).getItemList = @getItemList;
            return ptr_of_this_method;
        }


    }
}
