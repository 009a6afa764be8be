/*
 * Lets interpreted ILRuntime code call two static DataUtil methods and read or write six of its
 * static dictionary fields through hand-written stack handlers instead of reflection. Register
 * looks up each member by reflection and hands the AppDomain a delegate for it. Each method
 * handler pulls its arguments from interpreter stack slots just below __esp, frees those slots,
 * calls the real method, and leaves any return value in the lowest argument slot. Each field gets
 * four delegates: a getter and setter working on plain objects, and a copy/assign pair that moves
 * the value to or from a stack slot.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Marked unsafe because every handler reads and writes StackObject pointers into the
    /// interpreter's evaluation stack.
    /// </summary>
    unsafe class DataUtil_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits lookups to members declared on DataUtil itself, so members
            // inherited from a base type would not be found here; both static and instance members
            // are searched.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::DataUtil);
            // MakeByRefType is needed so the signature matches the out ItemData parameter; a plain
            // ItemData type would not match this overload.
            args = new Type[]{typeof(System.String), typeof(global::ItemData).MakeByRefType()};
            method = type.GetMethod("TryGetItemData", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, TryGetItemData_0);
            args = new Type[]{typeof(System.String), typeof(System.String), typeof(System.String), typeof(System.Boolean)};
            method = type.GetMethod("AddOrSetTeleport", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, AddOrSetTeleport_1);

            // Every field below is bound the same way: the getter and setter are keyed by the same
            // FieldInfo as the copy/assign pair, and the numeric suffixes tie each field to its
            // handler set.
            field = type.GetField("itemDataDic", flag);
            app.RegisterCLRFieldGetter(field, get_itemDataDic_0);
            app.RegisterCLRFieldSetter(field, set_itemDataDic_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_itemDataDic_0, AssignFromStack_itemDataDic_0);
            field = type.GetField("nameDataDic", flag);
            app.RegisterCLRFieldGetter(field, get_nameDataDic_1);
            app.RegisterCLRFieldSetter(field, set_nameDataDic_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_nameDataDic_1, AssignFromStack_nameDataDic_1);
            field = type.GetField("enemyConfigDic", flag);
            app.RegisterCLRFieldGetter(field, get_enemyConfigDic_2);
            app.RegisterCLRFieldSetter(field, set_enemyConfigDic_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_enemyConfigDic_2, AssignFromStack_enemyConfigDic_2);
            field = type.GetField("actorConfigDic", flag);
            app.RegisterCLRFieldGetter(field, get_actorConfigDic_3);
            app.RegisterCLRFieldSetter(field, set_actorConfigDic_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_actorConfigDic_3, AssignFromStack_actorConfigDic_3);
            field = type.GetField("teleportDic", flag);
            app.RegisterCLRFieldGetter(field, get_teleportDic_4);
            app.RegisterCLRFieldSetter(field, set_teleportDic_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_teleportDic_4, AssignFromStack_teleportDic_4);
            field = type.GetField("teleportDic2", flag);
            app.RegisterCLRFieldGetter(field, get_teleportDic2_5);
            app.RegisterCLRFieldSetter(field, set_teleportDic2_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_teleportDic2_5, AssignFromStack_teleportDic2_5);


        }


        /// <summary>
        /// Stack layout on entry: __esp-2 holds itemName and __esp-1 holds a reference to wherever
        /// the caller's out variable lives. The bool result replaces the itemName slot, so one
        /// value stays pushed.
        /// </summary>
        static StackObject* TryGetItemData_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // The return value is written where the first argument sat, since the arguments are
            // consumed by the call.
            StackObject* __ret = ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            // The current value behind the out reference is read first, but TryGetItemData assigns
            // it as an out argument, so that value is replaced by the call.
            global::ItemData result_of_this_method = (global::ItemData)typeof(global::ItemData).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));

            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            System.String @itemName = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));

            var result = global::DataUtil.TryGetItemData(@itemName, out result_of_this_method);

            // After the call, the out value has to be written back through the reference, and how
            // depends on what the reference points at: a stack slot, an instance field, a static
            // field or an array element.
            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            switch (ptr_of_this_method->ObjectType)
            {
                case ObjectTypes.StackObjectReference:
                    {
                        var ___dst = ILIntepreter.ResolveReference(ptr_of_this_method);
                        object ___obj = result_of_this_method;
                        // Slots whose type is Object or above keep their payload in __mStack,
                        // indexed by Value; lower types are primitives or value types stored in
                        // the slot itself and must be unboxed into it.
                        if (___dst->ObjectType >= ObjectTypes.Object)
                        {
                            // A cross-binding adaptor is unwrapped to its ILInstance so
                            // interpreted code gets back its own object rather than the CLR-side
                            // wrapper.
                            if (___obj is CrossBindingAdaptorType)
                                ___obj = ((CrossBindingAdaptorType)___obj).ILInstance;
                            __mStack[___dst->Value] = ___obj;
                        }
                        else
                        {
                            ILIntepreter.UnboxObject(___dst, ___obj, __mStack, __domain);
                        }
                    }
                    break;
                case ObjectTypes.FieldReference:
                    {
                        // For a field reference, Value indexes the owning object in __mStack and
                        // ValueLow is the field's index within that object's type.
                        var ___obj = __mStack[ptr_of_this_method->Value];
                        if(___obj is ILTypeInstance)
                        {
                            ((ILTypeInstance)___obj)[ptr_of_this_method->ValueLow] = result_of_this_method;
                        }
                        else
                        {
                            // A native CLR object is written through its CLRType by field index;
                            // ___obj is passed by ref so a boxed value type can be updated in
                            // place.
                            var t = __domain.GetType(___obj.GetType()) as CLRType;
                            t.SetFieldValue(ptr_of_this_method->ValueLow, ref ___obj, result_of_this_method);
                        }
                    }
                    break;
                case ObjectTypes.StaticFieldReference:
                    {
                        // For a static field, Value identifies the declaring type; interpreted
                        // types keep statics on StaticInstance, while CLR types set them through
                        // SetStaticFieldValue.
                        var t = __domain.GetType(ptr_of_this_method->Value);
                        if(t is ILType)
                        {
                            ((ILTypeInstance)((ILType)t).StaticInstance)[ptr_of_this_method->ValueLow] = result_of_this_method;
                        }
                        else
                        {
                            ((CLRType)t).SetStaticFieldValue(ptr_of_this_method->ValueLow, result_of_this_method);
                        }
                    }
                    break;
                 case ObjectTypes.ArrayReference:
                    {
                        // For an array element, Value indexes the ItemData array in __mStack and
                        // ValueLow is the element index.
                        var instance_of_arrayReference = __mStack[ptr_of_this_method->Value] as global::ItemData[];
                        instance_of_arrayReference[ptr_of_this_method->ValueLow] = result_of_this_method;
                    }
                    break;
            }

            // The reference slot is released once the write-back is done.
            __intp.Free(ptr_of_this_method);

            // The itemName slot is released before the bool result overwrites it, so its managed
            // reference is not left behind.
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            System.String @itemName_0 = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // The bool goes back as an Integer slot holding 1 or 0, the form the interpreter uses
            // for booleans.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result ? 1 : 0;
            // Returning one past __ret tells the interpreter one return value was pushed: two
            // arguments in, one result left.
            return __ret + 1;
        }

        /// <summary>
        /// Arguments sit in declaration order, so the last parameter is on top: __esp-1 is
        /// isLocked, __esp-2 place2, __esp-3 place1, __esp-4 doorName.
        /// </summary>
        static StackObject* AddOrSetTeleport_1(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // AddOrSetTeleport returns nothing, so __ret is the lowest argument slot and returning
            // it pops all four arguments.
            StackObject* __ret = ILIntepreter.Minus(__esp, 4);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            // The bool is read straight from the slot's Value; only exactly 1 counts as true, so 0
            // or any other number gives false. It is not freed, as a primitive holds no entry in
            // __mStack.
            System.Boolean @isLocked = ptr_of_this_method->Value == 1;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            // Each string argument is converted from its slot and then freed, working from the top
            // of the stack downward.
            System.String @place2 = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 3);
            System.String @place1 = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 4);
            System.String @doorName = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // The real method runs only after every argument slot has been read and released.
            global::DataUtil.AddOrSetTeleport(@doorName, @place1, @place2, @isLocked);

            return __ret;
        }


        /// <summary>
        /// The object argument is ignored by all these field handlers because each field is static
        /// and needs no owning instance.
        /// </summary>
        static object get_itemDataDic_0(ref object o)
        {
            return global::DataUtil.itemDataDic;
        }
        /// <summary>
        /// Pushes the dictionary reference into the slot at __ret and returns the pointer just past
        /// it, which is where the interpreter continues.
        /// </summary>
        static StackObject* CopyToStack_itemDataDic_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::DataUtil.itemDataDic;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// A direct cast: a null v clears the field, and a value of any other type throws
        /// InvalidCastException.
        /// </summary>
        static void set_itemDataDic_0(ref object o, object v)
        {
            global::DataUtil.itemDataDic = (System.Collections.Generic.Dictionary<System.String, global::ItemData>)v;
        }
        /// <summary>
        /// Converts the slot's value through CheckCLRTypes before casting, then returns the same
        /// pointer because no extra slot is used.
        /// </summary>
        static StackObject* AssignFromStack_itemDataDic_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::DataUtil.itemDataDic = (System.Collections.Generic.Dictionary<System.String, global::ItemData>)typeof(System.Collections.Generic.Dictionary<System.String, global::ItemData>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            return ptr_of_this_method;
        }

        /// <summary>
        /// Same four-handler pattern for nameDataDic, which maps strings to NameXmlData.
        /// </summary>
        static object get_nameDataDic_1(ref object o)
        {
            return global::DataUtil.nameDataDic;
        }
        static StackObject* CopyToStack_nameDataDic_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::DataUtil.nameDataDic;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_nameDataDic_1(ref object o, object v)
        {
            // Replaces the whole dictionary reference; the entries of the previous dictionary are
            // not copied into the new one.
            global::DataUtil.nameDataDic = (System.Collections.Generic.Dictionary<System.String, global::NameXmlData>)v;
        }
        static StackObject* AssignFromStack_nameDataDic_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::DataUtil.nameDataDic = (System.Collections.Generic.Dictionary<System.String, global::NameXmlData>)typeof(System.Collections.Generic.Dictionary<System.String, global::NameXmlData>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            return ptr_of_this_method;
        }

        /// <summary>
        /// Same pattern for enemyConfigDic, whose values are EnemyConfig.
        /// </summary>
        static object get_enemyConfigDic_2(ref object o)
        {
            return global::DataUtil.enemyConfigDic;
        }
        static StackObject* CopyToStack_enemyConfigDic_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::DataUtil.enemyConfigDic;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_enemyConfigDic_2(ref object o, object v)
        {
            global::DataUtil.enemyConfigDic = (System.Collections.Generic.Dictionary<System.String, global::EnemyConfig>)v;
        }
        static StackObject* AssignFromStack_enemyConfigDic_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Assigning from the stack replaces the static reference, so any code holding the old
            // dictionary keeps seeing the old contents.
            global::DataUtil.enemyConfigDic = (System.Collections.Generic.Dictionary<System.String, global::EnemyConfig>)typeof(System.Collections.Generic.Dictionary<System.String, global::EnemyConfig>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            return ptr_of_this_method;
        }

        /// <summary>
        /// Same pattern for actorConfigDic, whose values are ActorConfig.
        /// </summary>
        static object get_actorConfigDic_3(ref object o)
        {
            return global::DataUtil.actorConfigDic;
        }
        static StackObject* CopyToStack_actorConfigDic_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::DataUtil.actorConfigDic;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_actorConfigDic_3(ref object o, object v)
        {
            // The cast target must match the field's exact generic type; a dictionary with
            // different type arguments fails the cast.
            global::DataUtil.actorConfigDic = (System.Collections.Generic.Dictionary<System.String, global::ActorConfig>)v;
        }
        static StackObject* AssignFromStack_actorConfigDic_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::DataUtil.actorConfigDic = (System.Collections.Generic.Dictionary<System.String, global::ActorConfig>)typeof(System.Collections.Generic.Dictionary<System.String, global::ActorConfig>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            return ptr_of_this_method;
        }

        /// <summary>
        /// teleportDic maps a string key to a ValueTuple of two strings.
        /// </summary>
        static object get_teleportDic_4(ref object o)
        {
            return global::DataUtil.teleportDic;
        }
        static StackObject* CopyToStack_teleportDic_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::DataUtil.teleportDic;
            // The dictionary is pushed by reference, so changes that interpreted code makes to its
            // entries go to the live static dictionary.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_teleportDic_4(ref object o, object v)
        {
            // The ValueTuple element type must match exactly here as well, or the cast fails.
            global::DataUtil.teleportDic = (System.Collections.Generic.Dictionary<System.String, System.ValueTuple<System.String, System.String>>)v;
        }
        static StackObject* AssignFromStack_teleportDic_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::DataUtil.teleportDic = (System.Collections.Generic.Dictionary<System.String, System.ValueTuple<System.String, System.String>>)typeof(System.Collections.Generic.Dictionary<System.String, System.ValueTuple<System.String, System.String>>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            return ptr_of_this_method;
        }

        /// <summary>
        /// teleportDic2 has the same key and value types as teleportDic, but it is a separate field
        /// with its own handlers.
        /// </summary>
        static object get_teleportDic2_5(ref object o)
        {
            return global::DataUtil.teleportDic2;
        }
        static StackObject* CopyToStack_teleportDic2_5(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::DataUtil.teleportDic2;
            // As with the other fields, this pushes the current reference and does not make a copy
            // of the dictionary.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_teleportDic2_5(ref object o, object v)
        {
            global::DataUtil.teleportDic2 = (System.Collections.Generic.Dictionary<System.String, System.ValueTuple<System.String, System.String>>)v;
        }
        static StackObject* AssignFromStack_teleportDic2_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Same conversion as for teleportDic, written to teleportDic2.
            global::DataUtil.teleportDic2 = (System.Collections.Generic.Dictionary<System.String, System.ValueTuple<System.String, System.String>>)typeof(System.Collections.Generic.Dictionary<System.String, System.ValueTuple<System.String, System.String>>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            return ptr_of_this_method;
        }



    }
}
