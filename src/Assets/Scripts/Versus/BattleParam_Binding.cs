/*
 * Exposes the static fields of BattleParam to ILRuntime-interpreted script code through registered
 * delegates rather than reflection at access time. Register looks up each field and wires it into
 * the given AppDomain with two paths: a boxed getter and setter working on plain objects, and a
 * CopyToStack/AssignFromStack pair that moves the value directly between the interpreter's
 * evaluation stack and the field. Every routine reads or writes the static field itself, so the
 * ref object instance argument is ignored and all scripts share one value per field. The numeric
 * suffix on each routine name pairs it with its field.
 */
using System;
using System.Linq;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class BattleParam_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Static, Public and NonPublic match static fields of any visibility, and DeclaredOnly
            // limits the search to fields declared on BattleParam itself rather than inherited
            // ones.
            BindingFlags flag = System.Reflection.BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            Type type = typeof(global::BattleParam);
            FieldInfo field;
            // GetField returns null when nothing matches these flags; each group of three
            // registrations uses the field found just above it, so every lookup must come before
            // its own registrations.
            field = type.GetField("storySoloActorId", flag);
            app.RegisterCLRFieldGetter(field, get_storySoloActorId_0);
            app.RegisterCLRFieldSetter(field, set_storySoloActorId_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_storySoloActorId_0, AssignFromStack_storySoloActorId_0);
            field = type.GetField("encounterEnemyGroup", flag);
            app.RegisterCLRFieldGetter(field, get_encounterEnemyGroup_1);
            app.RegisterCLRFieldSetter(field, set_encounterEnemyGroup_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_encounterEnemyGroup_1, AssignFromStack_encounterEnemyGroup_1);
            field = type.GetField("enemyGroupPrefab", flag);
            app.RegisterCLRFieldGetter(field, get_enemyGroupPrefab_2);
            app.RegisterCLRFieldSetter(field, set_enemyGroupPrefab_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_enemyGroupPrefab_2, AssignFromStack_enemyGroupPrefab_2);
            field = type.GetField("onWinBattleActionAfterChangeScene", flag);
            app.RegisterCLRFieldGetter(field, get_onWinBattleActionAfterChangeScene_3);
            app.RegisterCLRFieldSetter(field, set_onWinBattleActionAfterChangeScene_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_onWinBattleActionAfterChangeScene_3, AssignFromStack_onWinBattleActionAfterChangeScene_3);
            field = type.GetField("locId", flag);
            app.RegisterCLRFieldGetter(field, get_locId_4);
            app.RegisterCLRFieldSetter(field, set_locId_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_locId_4, AssignFromStack_locId_4);
            field = type.GetField("locX", flag);
            app.RegisterCLRFieldGetter(field, get_locX_5);
            app.RegisterCLRFieldSetter(field, set_locX_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_locX_5, AssignFromStack_locX_5);
            field = type.GetField("locY", flag);
            app.RegisterCLRFieldGetter(field, get_locY_6);
            app.RegisterCLRFieldSetter(field, set_locY_6);
            app.RegisterCLRFieldBinding(field, CopyToStack_locY_6, AssignFromStack_locY_6);


        }



        /// <summary>
        /// Boxed-path getter: o is ignored because the field is static, and the string comes back
        /// as a plain object reference.
        /// </summary>
        static object get_storySoloActorId_0(ref object o)
        {
            return global::BattleParam.storySoloActorId;
        }

        /// <summary>
        /// PushObject keeps the reference in the managed object list __mStack, marks the slot at
        /// __ret to point at it, and returns the next free slot; a null string is pushed as null.
        /// </summary>
        static StackObject* CopyToStack_storySoloActorId_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::BattleParam.storySoloActorId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// The cast accepts null, while any non-string value throws InvalidCastException before the
        /// field changes.
        /// </summary>
        static void set_storySoloActorId_0(ref object o, object v)
        {
            global::BattleParam.storySoloActorId = (System.String)v;
        }

        /// <summary>
        /// Reads the value in the slot at ptr_of_this_method, resolving object references through
        /// __mStack and the domain, and converts it to a CLR string with CheckCLRTypes. The pointer
        /// is returned unchanged, so moving the stack pointer is left to the caller.
        /// </summary>
        static StackObject* AssignFromStack_storySoloActorId_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
                    global::BattleParam.storySoloActorId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            return ptr_of_this_method;
        }

        static object get_encounterEnemyGroup_1(ref object o)
        {
            return global::BattleParam.encounterEnemyGroup;
        }

        static StackObject* CopyToStack_encounterEnemyGroup_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::BattleParam.encounterEnemyGroup;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_encounterEnemyGroup_1(ref object o, object v)
        {
            // v must already be a CLR GameObject or null; no script-side conversion happens on
            // this path.
            global::BattleParam.encounterEnemyGroup = (UnityEngine.GameObject)v;
        }

        static StackObject* AssignFromStack_encounterEnemyGroup_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
                    // Same stack-to-field conversion as storySoloActorId, with GameObject as the
                    // target type.
                    global::BattleParam.encounterEnemyGroup = (UnityEngine.GameObject)typeof(UnityEngine.GameObject).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            return ptr_of_this_method;
        }

        static object get_enemyGroupPrefab_2(ref object o)
        {
            return global::BattleParam.enemyGroupPrefab;
        }

        static StackObject* CopyToStack_enemyGroupPrefab_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::BattleParam.enemyGroupPrefab;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_enemyGroupPrefab_2(ref object o, object v)
        {
            global::BattleParam.enemyGroupPrefab = (UnityEngine.GameObject)v;
        }

        static StackObject* AssignFromStack_enemyGroupPrefab_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
                    global::BattleParam.enemyGroupPrefab = (UnityEngine.GameObject)typeof(UnityEngine.GameObject).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            return ptr_of_this_method;
        }

        static object get_onWinBattleActionAfterChangeScene_3(ref object o)
        {
            return global::BattleParam.onWinBattleActionAfterChangeScene;
        }

        static StackObject* CopyToStack_onWinBattleActionAfterChangeScene_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::BattleParam.onWinBattleActionAfterChangeScene;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_onWinBattleActionAfterChangeScene_3(ref object o, object v)
        {
            // v must already be a CLR UnityAction or null; unlike AssignFromStack, nothing here
            // converts a script-side delegate.
            global::BattleParam.onWinBattleActionAfterChangeScene = (UnityEngine.Events.UnityAction)v;
        }

        static StackObject* AssignFromStack_onWinBattleActionAfterChangeScene_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
                    // The IsDelegate flag tells CheckCLRTypes that the target is a delegate type,
                    // so a delegate created in script code can be converted into a CLR UnityAction
                    // before it is stored.
                    global::BattleParam.onWinBattleActionAfterChangeScene = (UnityEngine.Events.UnityAction)typeof(UnityEngine.Events.UnityAction).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack), CLR.Utils.Extensions.TypeFlags.IsDelegate);
            return ptr_of_this_method;
        }

        static object get_locId_4(ref object o)
        {
            return global::BattleParam.locId;
        }

        static StackObject* CopyToStack_locId_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::BattleParam.locId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_locId_4(ref object o, object v)
        {
            global::BattleParam.locId = (System.String)v;
        }

        static StackObject* AssignFromStack_locId_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
                    global::BattleParam.locId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            return ptr_of_this_method;
        }

        static object get_locX_5(ref object o)
        {
            // The float is boxed into a new object on each call.
            return global::BattleParam.locX;
        }

        static void set_locX_5(ref object o, object v)
        {
            // Unboxing needs exactly a boxed float: v = 1.5f works, while a boxed double 1.5 or
            // int 1 throws InvalidCastException, and null throws NullReferenceException.
            global::BattleParam.locX = (System.Single)v;
        }

        static object get_locY_6(ref object o)
        {
            return global::BattleParam.locY;
        }

        static void set_locY_6(ref object o, object v)
        {
            // Same exact-float unboxing rule as locX.
            global::BattleParam.locY = (System.Single)v;
        }


    }
}
