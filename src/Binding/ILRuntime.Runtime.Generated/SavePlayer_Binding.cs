/*
 * Exposes eleven public fields of SavePlayer to ILRuntime-interpreted code: four item, tank and
 * actor lists, three integer counters, the locId string and three dictionaries. Register looks up
 * each field by name and gives the AppDomain two pairs of callbacks for it. One pair is a getter
 * and setter that work on plain boxed objects. The other, CopyToStack and AssignFromStack, reads
 * and writes interpreter stack slots through raw StackObject pointers. Integer fields are copied
 * straight into a slot's Value, while the lists, dictionaries and string go through the managed
 * object list __mStack. The class holds no state, and every callback receives the target
 * SavePlayer as o.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Marked unsafe because the stack callbacks take and return raw StackObject pointers.
    /// </summary>
    unsafe class SavePlayer_Binding
    {
        /// <summary>
        /// Each field gets the same three registrations in turn: getter, setter, then the
        /// stack-level copy/assign pair. The numeric suffix on each callback name only keeps the
        /// eleven sets apart.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits the lookup to members declared on SavePlayer itself, so a field
            // inherited from a base class would not be found and GetField would return null.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::SavePlayer);

            // Fields are found by their string name. Renaming a field on SavePlayer without
            // changing the matching string here makes GetField return null for it.
            field = type.GetField("items", flag);
            app.RegisterCLRFieldGetter(field, get_items_0);
            app.RegisterCLRFieldSetter(field, set_items_0);
            // This pair is separate from the getter and setter above and works on interpreter
            // stack slots rather than boxed objects.
            app.RegisterCLRFieldBinding(field, CopyToStack_items_0, AssignFromStack_items_0);
            field = type.GetField("warehouseList", flag);
            app.RegisterCLRFieldGetter(field, get_warehouseList_1);
            app.RegisterCLRFieldSetter(field, set_warehouseList_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_warehouseList_1, AssignFromStack_warehouseList_1);
            // gold is an int, so its stack callbacks below store the number inline in the slot
            // instead of pushing an object.
            field = type.GetField("gold", flag);
            app.RegisterCLRFieldGetter(field, get_gold_2);
            app.RegisterCLRFieldSetter(field, set_gold_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_gold_2, AssignFromStack_gold_2);
            field = type.GetField("legend", flag);
            app.RegisterCLRFieldGetter(field, get_legend_3);
            app.RegisterCLRFieldSetter(field, set_legend_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_legend_3, AssignFromStack_legend_3);
            field = type.GetField("tanks", flag);
            app.RegisterCLRFieldGetter(field, get_tanks_4);
            app.RegisterCLRFieldSetter(field, set_tanks_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_tanks_4, AssignFromStack_tanks_4);
            field = type.GetField("actors", flag);
            app.RegisterCLRFieldGetter(field, get_actors_5);
            app.RegisterCLRFieldSetter(field, set_actors_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_actors_5, AssignFromStack_actors_5);
            field = type.GetField("locId", flag);
            app.RegisterCLRFieldGetter(field, get_locId_6);
            app.RegisterCLRFieldSetter(field, set_locId_6);
            app.RegisterCLRFieldBinding(field, CopyToStack_locId_6, AssignFromStack_locId_6);
            field = type.GetField("gameZhoumu", flag);
            app.RegisterCLRFieldGetter(field, get_gameZhoumu_7);
            app.RegisterCLRFieldSetter(field, set_gameZhoumu_7);
            app.RegisterCLRFieldBinding(field, CopyToStack_gameZhoumu_7, AssignFromStack_gameZhoumu_7);
            field = type.GetField("eventDic", flag);
            app.RegisterCLRFieldGetter(field, get_eventDic_8);
            app.RegisterCLRFieldSetter(field, set_eventDic_8);
            app.RegisterCLRFieldBinding(field, CopyToStack_eventDic_8, AssignFromStack_eventDic_8);
            field = type.GetField("nameDic", flag);
            app.RegisterCLRFieldGetter(field, get_nameDic_9);
            app.RegisterCLRFieldSetter(field, set_nameDic_9);
            app.RegisterCLRFieldBinding(field, CopyToStack_nameDic_9, AssignFromStack_nameDic_9);
            field = type.GetField("initActorStatDic", flag);
            app.RegisterCLRFieldGetter(field, get_initActorStatDic_10);
            app.RegisterCLRFieldSetter(field, set_initActorStatDic_10);
            app.RegisterCLRFieldBinding(field, CopyToStack_initActorStatDic_10, AssignFromStack_initActorStatDic_10);

        }


        /// <summary>
        /// Returns the field's reference unchanged, so code that changes the returned list is
        /// changing the list held by this SavePlayer.
        /// </summary>
        static object get_items_0(ref object o)
        {
            return ((global::SavePlayer)o).items;
        }

        /// <summary>
        /// Hands the list reference to PushObject together with __mStack. The pointer it returns is
        /// passed back to the caller as the slot after the one just written.
        /// </summary>
        static StackObject* CopyToStack_items_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::SavePlayer)o).items;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// The cast accepts null and any List&lt;ItemInstance&gt;, and throws InvalidCastException
        /// for any other type.
        /// </summary>
        static void set_items_0(ref object o, object v)
        {
            ((global::SavePlayer)o).items = (System.Collections.Generic.List<global::ItemInstance>)v;
        }

        /// <summary>
        /// Reads the value in the slot at ptr_of_this_method and stores it in the field. It returns
        /// the same pointer, so it neither advances nor frees the slot.
        /// </summary>
        static StackObject* AssignFromStack_items_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // ToObject turns the slot back into an object using the domain and __mStack, and
            // CheckCLRTypes adapts it to the CLR list type before the explicit cast.
            System.Collections.Generic.List<global::ItemInstance> @items = (System.Collections.Generic.List<global::ItemInstance>)typeof(System.Collections.Generic.List<global::ItemInstance>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::SavePlayer)o).items = @items;
            return ptr_of_this_method;
        }

        /// <summary>
        /// warehouseList uses the same element type as items, and its four callbacks work the same
        /// way.
        /// </summary>
        static object get_warehouseList_1(ref object o)
        {
            return ((global::SavePlayer)o).warehouseList;
        }

        static StackObject* CopyToStack_warehouseList_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::SavePlayer)o).warehouseList;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_warehouseList_1(ref object o, object v)
        {
            ((global::SavePlayer)o).warehouseList = (System.Collections.Generic.List<global::ItemInstance>)v;
        }

        static StackObject* AssignFromStack_warehouseList_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Collections.Generic.List<global::ItemInstance> @warehouseList = (System.Collections.Generic.List<global::ItemInstance>)typeof(System.Collections.Generic.List<global::ItemInstance>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::SavePlayer)o).warehouseList = @warehouseList;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Boxes the int, for example gold 250 comes back as a boxed Int32 holding 250.
        /// </summary>
        static object get_gold_2(ref object o)
        {
            return ((global::SavePlayer)o).gold;
        }

        /// <summary>
        /// Writes the int inline. For example, gold 250 turns the slot into {ObjectType Integer,
        /// Value 250}, and returning __ret + 1 makes the next push land in the following slot.
        /// </summary>
        static StackObject* CopyToStack_gold_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::SavePlayer)o).gold;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing needs a boxed Int32 exactly, so a boxed long or short, or null, throws instead
        /// of converting.
        /// </summary>
        static void set_gold_2(ref object o, object v)
        {
            ((global::SavePlayer)o).gold = (System.Int32)v;
        }

        static StackObject* AssignFromStack_gold_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Takes the slot's Value as the int directly, without checking ObjectType or going
            // through __mStack.
            System.Int32 @gold = ptr_of_this_method->Value;
            ((global::SavePlayer)o).gold = @gold;
            return ptr_of_this_method;
        }

        static object get_legend_3(ref object o)
        {
            return ((global::SavePlayer)o).legend;
        }

        /// <summary>
        /// legend is stored inline as an Integer slot, following the same steps as gold.
        /// </summary>
        static StackObject* CopyToStack_legend_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::SavePlayer)o).legend;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_legend_3(ref object o, object v)
        {
            ((global::SavePlayer)o).legend = (System.Int32)v;
        }

        /// <summary>
        /// Reads the int straight from the slot, as AssignFromStack_gold_2 does, and leaves the
        /// pointer where it was.
        /// </summary>
        static StackObject* AssignFromStack_legend_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @legend = ptr_of_this_method->Value;
            ((global::SavePlayer)o).legend = @legend;
            return ptr_of_this_method;
        }

        /// <summary>
        /// tanks holds TankStat entries. Its callbacks follow the list pattern used for items, with
        /// TankStat in place of ItemInstance.
        /// </summary>
        static object get_tanks_4(ref object o)
        {
            return ((global::SavePlayer)o).tanks;
        }

        static StackObject* CopyToStack_tanks_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::SavePlayer)o).tanks;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_tanks_4(ref object o, object v)
        {
            ((global::SavePlayer)o).tanks = (System.Collections.Generic.List<global::TankStat>)v;
        }

        static StackObject* AssignFromStack_tanks_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Collections.Generic.List<global::TankStat> @tanks = (System.Collections.Generic.List<global::TankStat>)typeof(System.Collections.Generic.List<global::TankStat>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::SavePlayer)o).tanks = @tanks;
            return ptr_of_this_method;
        }

        /// <summary>
        /// actors holds ActorStat entries and uses the list pattern used for items.
        /// </summary>
        static object get_actors_5(ref object o)
        {
            return ((global::SavePlayer)o).actors;
        }

        static StackObject* CopyToStack_actors_5(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::SavePlayer)o).actors;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_actors_5(ref object o, object v)
        {
            ((global::SavePlayer)o).actors = (System.Collections.Generic.List<global::ActorStat>)v;
        }

        static StackObject* AssignFromStack_actors_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Collections.Generic.List<global::ActorStat> @actors = (System.Collections.Generic.List<global::ActorStat>)typeof(System.Collections.Generic.List<global::ActorStat>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::SavePlayer)o).actors = @actors;
            return ptr_of_this_method;
        }

        static object get_locId_6(ref object o)
        {
            return ((global::SavePlayer)o).locId;
        }

        /// <summary>
        /// The string goes through PushObject as a reference, like the lists, not inline like the
        /// integers.
        /// </summary>
        static StackObject* CopyToStack_locId_6(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::SavePlayer)o).locId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A null v is stored as a null locId, while a non-string value throws on the cast.
        /// </summary>
        static void set_locId_6(ref object o, object v)
        {
            ((global::SavePlayer)o).locId = (System.String)v;
        }

        static StackObject* AssignFromStack_locId_6(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot is read as an object and adapted to System.String before it is assigned.
            System.String @locId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::SavePlayer)o).locId = @locId;
            return ptr_of_this_method;
        }

        static object get_gameZhoumu_7(ref object o)
        {
            return ((global::SavePlayer)o).gameZhoumu;
        }

        /// <summary>
        /// gameZhoumu is another int field and is written inline as an Integer slot, like gold.
        /// </summary>
        static StackObject* CopyToStack_gameZhoumu_7(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::SavePlayer)o).gameZhoumu;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// As with gold, only an exactly boxed Int32 unboxes here.
        /// </summary>
        static void set_gameZhoumu_7(ref object o, object v)
        {
            ((global::SavePlayer)o).gameZhoumu = (System.Int32)v;
        }

        static StackObject* AssignFromStack_gameZhoumu_7(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @gameZhoumu = ptr_of_this_method->Value;
            ((global::SavePlayer)o).gameZhoumu = @gameZhoumu;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Returns the dictionary object itself, so entries added through the returned reference
        /// appear in this SavePlayer.
        /// </summary>
        static object get_eventDic_8(ref object o)
        {
            return ((global::SavePlayer)o).eventDic;
        }

        static StackObject* CopyToStack_eventDic_8(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::SavePlayer)o).eventDic;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_eventDic_8(ref object o, object v)
        {
            ((global::SavePlayer)o).eventDic = (System.Collections.Generic.Dictionary<System.String, System.Int32>)v;
        }

        /// <summary>
        /// Follows the list pattern with Dictionary&lt;string, int&gt;. The slot is converted
        /// through ToObject and CheckCLRTypes, and the pointer comes back unchanged.
        /// </summary>
        static StackObject* AssignFromStack_eventDic_8(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Collections.Generic.Dictionary<System.String, System.Int32> @eventDic = (System.Collections.Generic.Dictionary<System.String, System.Int32>)typeof(System.Collections.Generic.Dictionary<System.String, System.Int32>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::SavePlayer)o).eventDic = @eventDic;
            return ptr_of_this_method;
        }

        static object get_nameDic_9(ref object o)
        {
            return ((global::SavePlayer)o).nameDic;
        }

        /// <summary>
        /// nameDic, a string-to-string dictionary, is pushed as an object reference through
        /// __mStack.
        /// </summary>
        static StackObject* CopyToStack_nameDic_9(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::SavePlayer)o).nameDic;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_nameDic_9(ref object o, object v)
        {
            ((global::SavePlayer)o).nameDic = (System.Collections.Generic.Dictionary<System.String, System.String>)v;
        }

        static StackObject* AssignFromStack_nameDic_9(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Collections.Generic.Dictionary<System.String, System.String> @nameDic = (System.Collections.Generic.Dictionary<System.String, System.String>)typeof(System.Collections.Generic.Dictionary<System.String, System.String>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::SavePlayer)o).nameDic = @nameDic;
            return ptr_of_this_method;
        }

        /// <summary>
        /// initActorStatDic maps strings to ActorStat values and, like the other dictionaries, is
        /// returned by reference.
        /// </summary>
        static object get_initActorStatDic_10(ref object o)
        {
            return ((global::SavePlayer)o).initActorStatDic;
        }

        static StackObject* CopyToStack_initActorStatDic_10(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::SavePlayer)o).initActorStatDic;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_initActorStatDic_10(ref object o, object v)
        {
            ((global::SavePlayer)o).initActorStatDic = (System.Collections.Generic.Dictionary<System.String, global::ActorStat>)v;
        }

        static StackObject* AssignFromStack_initActorStatDic_10(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot is converted to Dictionary<string, ActorStat> through the same ToObject and
            // CheckCLRTypes path the other reference fields use.
            System.Collections.Generic.Dictionary<System.String, global::ActorStat> @initActorStatDic = (System.Collections.Generic.Dictionary<System.String, global::ActorStat>)typeof(System.Collections.Generic.Dictionary<System.String, global::ActorStat>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::SavePlayer)o).initActorStatDic = @initActorStatDic;
            return ptr_of_this_method;
        }



    }
}
