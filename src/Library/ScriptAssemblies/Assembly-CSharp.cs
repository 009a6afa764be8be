/*
 * Lets scripts run by the ILRuntime interpreter read and write fields, call methods and construct
 * objects of five host types directly on the interpreter stack, without reflection on each access.
 * Each binding class has a static Register method. It finds the members once by reflection and
 * hands the AppDomain delegates: boxed getter and setter pairs plus stack-based copy and assign
 * functions for fields, and redirection functions for methods and a constructor. A redirection
 * reads its arguments below __esp, from the last argument down to the instance, and frees slots
 * that hold managed references. It then calls the real member and pushes any result at the slot
 * where the first argument or the instance sat.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds four public fields of ActorStat, two ints and two strings, and its constructor that
    /// takes a string and an int.
    /// </summary>
    unsafe class ActorStat_Binding
    {
        public static unsafe void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly skips inherited members, so GetField or GetMethod returns null for a
            // member that exists only on a base class. Instance, Static and Public together match
            // public members of either kind.
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            System.Reflection.MethodBase method;
            System.Reflection.FieldInfo field;
            System.Type[] args;
            System.Type type = typeof(global::ActorStat);
            // Each field is registered twice. The getter and setter pair works through boxed
            // objects, while the binding pair reads and writes interpreter stack slots directly,
            // so int fields avoid boxing on that path.
            field = type.GetField("level", flag);
            app.RegisterCLRFieldGetter(field, get_level_0);
            app.RegisterCLRFieldSetter(field, set_level_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_level_0, AssignFromStack_level_0);
            field = type.GetField("hp", flag);
            app.RegisterCLRFieldGetter(field, get_hp_1);
            app.RegisterCLRFieldSetter(field, set_hp_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_hp_1, AssignFromStack_hp_1);
            field = type.GetField("tankId", flag);
            app.RegisterCLRFieldGetter(field, get_tankId_2);
            app.RegisterCLRFieldSetter(field, set_tankId_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_tankId_2, AssignFromStack_tankId_2);
            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_3);
            app.RegisterCLRFieldSetter(field, set_id_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_3, AssignFromStack_id_3);


            // The constructor is matched by exact parameter types, String then Int32, so a
            // constructor with any other signature is not redirected.
            args = new Type[]{typeof(System.String), typeof(System.Int32)};
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }


        /// <summary>
        /// Returns level boxed as object, for the boxed access path.
        /// </summary>
        static object get_level_0(ref object o)
        {
            return ((global::ActorStat)o).level;
        }

        /// <summary>
        /// An int lives inside the stack slot itself: the tag is set to Integer, the number goes in
        /// Value, and the pointer one past the written slot becomes the new top. If __ret is slot
        /// 7, level is written into slot 7 and slot 8 is returned.
        /// </summary>
        static StackObject* CopyToStack_level_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ActorStat)o).level;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing cast, so v must be a boxed Int32. A null, or a boxed long, throws instead of
        /// converting.
        /// </summary>
        static void set_level_0(ref object o, object v)
        {
            ((global::ActorStat)o).level = (System.Int32)v;
        }

        /// <summary>
        /// Reads Value as an int without checking the slot's ObjectType, so the caller must have
        /// placed an integer there. The same pointer is returned because no slot beyond it was
        /// used.
        /// </summary>
        static StackObject* AssignFromStack_level_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            int @level = ptr_of_this_method->Value;
            ((global::ActorStat)o).level = level;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Boxed read of hp, like get_level_0.
        /// </summary>
        static object get_hp_1(ref object o)
        {
            return ((global::ActorStat)o).hp;
        }

        /// <summary>
        /// hp is written inline into the slot and tagged Integer, the same way as level.
        /// </summary>
        static StackObject* CopyToStack_hp_1(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ActorStat)o).hp;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing cast, so a null or a value that is not a boxed Int32 throws.
        /// </summary>
        static void set_hp_1(ref object o, object v)
        {
            ((global::ActorStat)o).hp = (System.Int32)v;
        }

        /// <summary>
        /// Inline int read with no type check, as in AssignFromStack_level_0.
        /// </summary>
        static StackObject* AssignFromStack_hp_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            int @hp = ptr_of_this_method->Value;
            ((global::ActorStat)o).hp = hp;
            return ptr_of_this_method;
        }

        static object get_tankId_2(ref object o)
        {
            return ((global::ActorStat)o).tankId;
        }

        /// <summary>
        /// A string is a reference and cannot sit inside the slot as the ints do. PushObject stores
        /// it in the managed stack __mStack, records its position in the slot and returns the next
        /// free slot.
        /// </summary>
        static StackObject* CopyToStack_tankId_2(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ActorStat)o).tankId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A plain reference cast: null stays null, and a non-string value throws
        /// InvalidCastException.
        /// </summary>
        static void set_tankId_2(ref object o, object v)
        {
            ((global::ActorStat)o).tankId = (System.String)v;
        }

        /// <summary>
        /// ToObject turns the slot, which for references points into __mStack, back into an object.
        /// CheckCLRTypes then converts it to System.String before the cast.
        /// </summary>
        static StackObject* AssignFromStack_tankId_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String tankId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::ActorStat)o).tankId = tankId;
            return ptr_of_this_method;
        }

        static object get_id_3(ref object o)
        {
            return ((global::ActorStat)o).id;
        }

        /// <summary>
        /// id is pushed through __mStack like tankId.
        /// </summary>
        static StackObject* CopyToStack_id_3(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::ActorStat)o).id;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Reference cast: null is kept and a non-string throws.
        /// </summary>
        static void set_id_3(ref object o, object v)
        {
            ((global::ActorStat)o).id = (System.String)v;
        }

        /// <summary>
        /// id is resolved from the managed stack and converted, the same way as tankId.
        /// </summary>
        static StackObject* AssignFromStack_id_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String id = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::ActorStat)o).id = id;
            return ptr_of_this_method;
        }


        /// <summary>
        /// Redirection for new ActorStat(string, int). Arguments are pushed first to last, so the
        /// int sits at __esp - 1 and the string at __esp - 2. The new object is pushed at __esp -
        /// 2, so one result takes the place of both arguments.
        /// </summary>
        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // Two arguments are consumed and there is no instance, so the result goes two slots
            // down.
            StackObject* __ret = ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            // The int sits inline in its slot and owns no managed-stack entry, so it is not freed.
            System.Int32 @tankId = ptr_of_this_method->Value;


            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            System.String @id = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // Free runs after ToObject has read the string, which releases the slot's
            // managed-stack entry. Doing it earlier would lose the value.
            __intp.Free(ptr_of_this_method);

            // The string goes in first and the int second, in the (String, Int32) order that
            // Register looked up.
            var result_of_this_method = new global::ActorStat(@id, @tankId);
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }
}
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds three public fields of AreaConfig: a string, a list and an int. No methods are bound.
    /// </summary>
    unsafe class AreaConfig_Binding
    {
        public static unsafe void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            System.Reflection.FieldInfo field;
            System.Type type = typeof(global::AreaConfig);
            field = type.GetField("areaName", flag);
            app.RegisterCLRFieldGetter(field, get_areaName_0);
            app.RegisterCLRFieldSetter(field, set_areaName_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_areaName_0, AssignFromStack_areaName_0);
            // enemyGroupList is a reference-typed field, so its copy and assign functions go
            // through __mStack, as the string fields do.
            field = type.GetField("enemyGroupList", flag);
            app.RegisterCLRFieldGetter(field, get_enemyGroupList_1);
            app.RegisterCLRFieldSetter(field, set_enemyGroupList_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_enemyGroupList_1, AssignFromStack_enemyGroupList_1);
            field = type.GetField("sort", flag);
            app.RegisterCLRFieldGetter(field, get_sort_2);
            app.RegisterCLRFieldSetter(field, set_sort_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_sort_2, AssignFromStack_sort_2);


        }


        static object get_areaName_0(ref object o)
        {
            return ((global::AreaConfig)o).areaName;
        }

        static StackObject* CopyToStack_areaName_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::AreaConfig)o).areaName;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_areaName_0(ref object o, object v)
        {
            ((global::AreaConfig)o).areaName = (System.String)v;
        }

        static StackObject* AssignFromStack_areaName_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String areaName = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::AreaConfig)o).areaName = areaName;
            return ptr_of_this_method;
        }

        static object get_enemyGroupList_1(ref object o)
        {
            return ((global::AreaConfig)o).enemyGroupList;
        }

        /// <summary>
        /// The list reference is pushed into the managed stack and the next free slot is returned.
        /// </summary>
        static StackObject* CopyToStack_enemyGroupList_1(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::AreaConfig)o).enemyGroupList;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_enemyGroupList_1(ref object o, object v)
        {
            ((global::AreaConfig)o).enemyGroupList = (System.Collections.Generic.List<global::AreaEnemyConfig>)v;
        }

        static StackObject* AssignFromStack_enemyGroupList_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // CheckCLRTypes converts the resolved object to List<AreaEnemyConfig>, so a list with
            // any other element type fails the cast.
            System.Collections.Generic.List<global::AreaEnemyConfig> enemyGroupList = (System.Collections.Generic.List<global::AreaEnemyConfig>)typeof(System.Collections.Generic.List<global::AreaEnemyConfig>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::AreaConfig)o).enemyGroupList = enemyGroupList;
            return ptr_of_this_method;
        }

        static object get_sort_2(ref object o)
        {
            return ((global::AreaConfig)o).sort;
        }

        /// <summary>
        /// sort is stored inline and tagged Integer, like the other int fields.
        /// </summary>
        static StackObject* CopyToStack_sort_2(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::AreaConfig)o).sort;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_sort_2(ref object o, object v)
        {
            ((global::AreaConfig)o).sort = (System.Int32)v;
        }

        /// <summary>
        /// Reads sort straight from the slot's Value without checking the tag.
        /// </summary>
        static StackObject* AssignFromStack_sort_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            int sort = ptr_of_this_method->Value;
            ((global::AreaConfig)o).sort = sort;
            return ptr_of_this_method;
        }


    }
}
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds AsidePanel's static GetInstance and the instance methods Open, Close and
    /// OpenImmediate.
    /// </summary>
    unsafe class AsidePanel_Binding
    {
        public static unsafe void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            System.Reflection.MethodBase method;
            System.Type[] args;
            System.Type type = typeof(global::AsidePanel);
            args = new System.Type[]{};
            // Matched against an empty parameter list, so only the parameterless GetInstance is
            // bound.
            method = type.GetMethod("GetInstance", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, GetInstance_0);

            // Open is matched by this exact four-parameter list, so an overload with other
            // parameters is not redirected.
            args = new System.Type[]{typeof(System.String), typeof(UnityEngine.Events.UnityAction), typeof(UnityEngine.Events.UnityAction), typeof(System.Boolean)};
            method = type.GetMethod("Open", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Open_1);

            args = new System.Type[]{};
            method = type.GetMethod("Close", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Close_2);

            args = new System.Type[]{typeof(System.String)};
            method = type.GetMethod("OpenImmediate", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, OpenImmediate_3);


        }


        /// <summary>
        /// A static call with no arguments pops nothing, so __ret equals __esp and the returned
        /// instance is pushed at the current top.
        /// </summary>
        static StackObject* GetInstance_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = global::AsidePanel.GetInstance();
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Uses five slots: the instance at __esp - 5, then content, onClose, onShow and useMask
        /// above it. They are read from the top down, and each reference slot is freed once read.
        /// Open returns void, so nothing is pushed and the instance's slot becomes the new top.
        /// </summary>
        static StackObject* Open_1(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 5);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            // A bool is stored as an int in the slot, and only exactly 1 reads as true. A slot
            // holding 2 gives false.
            System.Boolean @useMask = ptr_of_this_method->Value == 1;

            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            // The IsDelegate flag tells CheckCLRTypes that the target type is a delegate when it
            // converts the resolved value to UnityAction.
            UnityEngine.Events.UnityAction @onShow = (UnityEngine.Events.UnityAction)typeof(UnityEngine.Events.UnityAction).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsDelegate);
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 3);
            UnityEngine.Events.UnityAction @onClose = (UnityEngine.Events.UnityAction)typeof(UnityEngine.Events.UnityAction).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsDelegate);
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 4);
            System.String @content = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 5);
            // The instance was pushed before the arguments, so it is read last. A null here throws
            // NullReferenceException when Open is called.
            global::AsidePanel instance_of_this_method = (global::AsidePanel)typeof(global::AsidePanel).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // Arguments are passed in declared parameter order, which is the reverse of the order
            // they were read off the stack.
            instance_of_this_method.Open(@content, @onClose, @onShow, @useMask);

            return __ret;
        }

        /// <summary>
        /// Only the instance is on the stack. Popping it leaves __ret at __esp - 1, and the void
        /// call pushes nothing.
        /// </summary>
        static StackObject* Close_2(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            global::AsidePanel instance_of_this_method = (global::AsidePanel)typeof(global::AsidePanel).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.Close();

            return __ret;
        }

        /// <summary>
        /// content is at __esp - 1 and the instance at __esp - 2. Both are freed before
        /// OpenImmediate runs, and the void return leaves the top at the instance's slot.
        /// </summary>
        static StackObject* OpenImmediate_3(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            System.String @content = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            global::AsidePanel instance_of_this_method = (global::AsidePanel)typeof(global::AsidePanel).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.OpenImmediate(@content);

            return __ret;
        }


    }
}
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Registers no members of AttackProperty, only how the runtime creates a default value and
    /// arrays of the type.
    /// </summary>
    class AttackProperty_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Type type = typeof(global::AttackProperty);
            // The default instance factory returns AttackProperty.Normal, so default creation of
            // this type yields that value.
            app.RegisterCLRCreateDefaultInstance(type, () => global::AttackProperty.Normal);
            // s is the requested length of the new array.
            app.RegisterCLRCreateArrayInstance(type, s => new global::AttackProperty[s]);

        }

        /// <summary>
        /// Stores instance_of_this_method back into whatever location the stack slot refers to,
        /// choosing the store by the slot's ObjectType.
        /// </summary>
        static unsafe void WriteBackInstance(ILRuntime.Runtime.Enviorment.AppDomain __domain, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack, ref global::AttackProperty instance_of_this_method)
        {
            // Follows a reference slot to the slot it points at, so the switch sees the real kind
            // of target.
            ptr_of_this_method = ILIntepreter.GetObjectAndResolveReference(ptr_of_this_method);
            // Any ObjectType not listed below matches no case, and nothing is written.
            switch(ptr_of_this_method->ObjectType)
            {
                // Value indexes the managed stack, and that entry is replaced with the new value.
                case ObjectTypes.Object:
                    {
                       __mStack[ptr_of_this_method->Value] = instance_of_this_method;
                    }
                    break;
                // Value locates the owning object in __mStack and ValueLow is the field index. An
                // interpreted instance is indexed directly, while a host object is set through its
                // CLRType.
                case ObjectTypes.FieldReference:
                    {
                        var ___obj = __mStack[ptr_of_this_method->Value];
                        if(___obj is ILTypeInstance)
                        {
                            ((ILTypeInstance)___obj)[ptr_of_this_method->ValueLow] = instance_of_this_method;
                        }
                        else
                        {
                            // Looks up the domain's CLRType for the owner's runtime type, which
                            // then sets field ValueLow on ___obj.
                            var t = __domain.GetType(___obj.GetType()) as CLRType;
                            t.SetFieldValue(ptr_of_this_method->ValueLow, ref ___obj, instance_of_this_method);
                        }
                    }
                    break;
                // Value is a type id and ValueLow the static field index. Script types keep their
                // statics in StaticInstance, while host types are set through SetStaticFieldValue.
                case ObjectTypes.StaticFieldReference:
                    {
                        var t = __domain.GetType(ptr_of_this_method->Value);
                        if(t is ILType)
                        {
                            ((ILType)t).StaticInstance[ptr_of_this_method->ValueLow] = instance_of_this_method;
                        }
                        else
                        {
                            ((CLRType)t).SetStaticFieldValue(ptr_of_this_method->ValueLow, instance_of_this_method);
                        }
                    }
                    break;
                 // Value locates the array in __mStack and ValueLow is the element index being
                 // assigned.
                 case ObjectTypes.ArrayReference:
                    {
                        var instance_of_arrayReference = __mStack[ptr_of_this_method->Value] as global::AttackProperty[];
                        instance_of_arrayReference[ptr_of_this_method->ValueLow] = instance_of_this_method;
                    }
                    break;
            }
        }

    }
}
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds AudioSEManager's static GetInstance and its parameterless instance method OnJoinTeam.
    /// </summary>
    unsafe class AudioSEManager_Binding
    {
        public static unsafe void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            System.Reflection.MethodBase method;
            System.Type[] args;
            System.Type type = typeof(global::AudioSEManager);
            args = new System.Type[]{};
            method = type.GetMethod("GetInstance", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, GetInstance_0);

            args = new System.Type[]{};
            method = type.GetMethod("OnJoinTeam", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, OnJoinTeam_1);


        }


        /// <summary>
        /// No arguments are popped, so the returned instance is pushed at __esp, as in AsidePanel's
        /// GetInstance_0.
        /// </summary>
        static StackObject* GetInstance_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = global::AudioSEManager.GetInstance();
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Pops only the instance, at __esp - 1. After OnJoinTeam returns, nothing is pushed and
        /// that slot is the new top.
        /// </summary>
        static StackObject* OnJoinTeam_1(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            global::AudioSEManager instance_of_this_method = (global::AudioSEManager)typeof(global::AudioSEManager).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.OnJoinTeam();

            return __ret;
        }


    }
}
