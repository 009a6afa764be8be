/*
 * Binds GameManager for interpreted code. Its parameterless static GetInstance is redirected to a
 * native stub, and its public object fields get getters, setters and stack copy helpers. A script
 * call to GetInstance runs GetInstance_0, which invokes the real method and pushes the returned
 * object onto the interpreter stack. Field reads and writes from script go through the matching
 * helper pair, which resolves values against the managed object list. Register has to run on the
 * AppDomain before any of these members are used from script.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe class GameManager_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Static is included because GetInstance is static. The same flags also drive the
            // field lookups below, so a static field with one of those names would match too.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::GameManager);
            args = new Type[]{};
            // The empty args array selects only the overload with no parameters.
            method = type.GetMethod("GetInstance", flag, null, args, null);
            // From here on, script calls to GetInstance are dispatched to GetInstance_0.
            app.RegisterCLRMethodRedirection(method, GetInstance_0);

            field = type.GetField("player", flag);
            app.RegisterCLRFieldGetter(field, get_player_0);
            app.RegisterCLRFieldSetter(field, set_player_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_player_0, AssignFromStack_player_0);
            field = type.GetField("gameSceneRoot", flag);
            app.RegisterCLRFieldGetter(field, get_gameSceneRoot_1);
            app.RegisterCLRFieldSetter(field, set_gameSceneRoot_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_gameSceneRoot_1, AssignFromStack_gameSceneRoot_1);
            field = type.GetField("gameSceneCamera", flag);
            app.RegisterCLRFieldGetter(field, get_gameSceneCamera_2);
            app.RegisterCLRFieldSetter(field, set_gameSceneCamera_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_gameSceneCamera_2, AssignFromStack_gameSceneCamera_2);
            field = type.GetField("tempGameObjRoot", flag);
            app.RegisterCLRFieldGetter(field, get_tempGameObjRoot_3);
            app.RegisterCLRFieldSetter(field, set_tempGameObjRoot_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_tempGameObjRoot_3, AssignFromStack_tempGameObjRoot_3);


        }


        /// <summary>
        /// Stub signature for a redirection. __esp points one past the last argument, and __mStack
        /// holds the managed objects that stack slots refer to.
        /// </summary>
        static StackObject* GetInstance_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // With zero arguments and no instance, the result slot is __esp itself; a method
            // taking n arguments would use Minus(__esp, n).
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = global::GameManager.GetInstance();

            // The returned GameManager reference goes into the managed list at __ret, and the
            // pointer returned tells the interpreter where its stack now ends.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }


        static object get_player_0(ref object o)
        {
            return ((global::GameManager)o).player;
        }
        /// <summary>
        /// player, gameSceneRoot and gameSceneCamera are all GameObject references and share this
        /// pattern: the reference is kept in __mStack and the slot points to it.
        /// </summary>
        static StackObject* CopyToStack_player_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::GameManager)o).player;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// The cast accepts null but throws InvalidCastException if a script assigns something that
        /// is not a GameObject.
        /// </summary>
        static void set_player_0(ref object o, object v)
        {
            ((global::GameManager)o).player = (UnityEngine.GameObject)v;
        }
        static StackObject* AssignFromStack_player_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
           ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // The value is first resolved through the AppDomain and run through CheckCLRTypes for
            // GameObject, so a script-side value reaches the field as the CLR type.
            UnityEngine.GameObject @player = (UnityEngine.GameObject)typeof(UnityEngine.GameObject).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::GameManager)o).player = @player;
            return ptr_of_this_method;
        }
        static object get_gameSceneRoot_1(ref object o)
        {
            return ((global::GameManager)o).gameSceneRoot;
        }
        static StackObject* CopyToStack_gameSceneRoot_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::GameManager)o).gameSceneRoot;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_gameSceneRoot_1(ref object o, object v)
        {
            ((global::GameManager)o).gameSceneRoot = (UnityEngine.GameObject)v;
        }
        static StackObject* AssignFromStack_gameSceneRoot_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
           ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // Same read-and-assign as player, aimed at gameSceneRoot.
            UnityEngine.GameObject @gameSceneRoot = (UnityEngine.GameObject)typeof(UnityEngine.GameObject).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::GameManager)o).gameSceneRoot = @gameSceneRoot;
            return ptr_of_this_method;
        }
        static object get_gameSceneCamera_2(ref object o)
        {
            return ((global::GameManager)o).gameSceneCamera;
        }
        static StackObject* CopyToStack_gameSceneCamera_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::GameManager)o).gameSceneCamera;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_gameSceneCamera_2(ref object o, object v)
        {
            ((global::GameManager)o).gameSceneCamera = (UnityEngine.GameObject)v;
        }
        static StackObject* AssignFromStack_gameSceneCamera_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
           ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // Same read-and-assign as player, aimed at gameSceneCamera.
            UnityEngine.GameObject @gameSceneCamera = (UnityEngine.GameObject)typeof(UnityEngine.GameObject).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::GameManager)o).gameSceneCamera = @gameSceneCamera;
            return ptr_of_this_method;
        }
        static object get_tempGameObjRoot_3(ref object o)
        {
            return ((global::GameManager)o).tempGameObjRoot;
        }
        static StackObject* CopyToStack_tempGameObjRoot_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::GameManager)o).tempGameObjRoot;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// This setter casts to Transform, so passing the GameObject itself instead of its
        /// transform throws.
        /// </summary>
        static void set_tempGameObjRoot_3(ref object o, object v)
        {
            ((global::GameManager)o).tempGameObjRoot = (UnityEngine.Transform)v;
        }
        static StackObject* AssignFromStack_tempGameObjRoot_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
           ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // Follows the GameObject fields' pattern, but checks and casts against Transform.
            UnityEngine.Transform @tempGameObjRoot = (UnityEngine.Transform)typeof(UnityEngine.Transform).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::GameManager)o).tempGameObjRoot = @tempGameObjRoot;
            return ptr_of_this_method;
        }



    }
}
