/*
 * Binds CanvasManager for the interpreter. Calls to the static GetInstance are redirected to a
 * native handler, and the StartBattleMask field gets both boxed accessors and a direct stack copy
 * and assign pair. Unlike the BattleTuning fields, StartBattleMask belongs to an instance, so
 * every field accessor casts its object argument to CanvasManager.
 */
namespace ILRuntime.Runtime.Generated
{
    using System;
    using ILRuntime.CLR.Method;
    using ILRuntime.CLR.TypeSystem;
    using ILRuntime.CLR.Utils;
    using ILRuntime.Runtime.Intepreter;
    using ILRuntime.Runtime.Stack;

    unsafe class CanvasManager_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            System.Reflection.MethodBase method;
            System.Type[] args;
            Type type = typeof(global::CanvasManager);
            args = new Type[]{};
            method = type.GetMethod("GetInstance", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, GetInstance_0);


            // GetField uses the same flags as the method lookup, so StartBattleMask must be a
            // public field declared on CanvasManager itself.
            System.Reflection.FieldInfo field;
            field = type.GetField("StartBattleMask", flag);
            app.RegisterCLRFieldGetter(field, get_StartBattleMask_0);
            app.RegisterCLRFieldSetter(field, set_StartBattleMask_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_StartBattleMask_0, AssignFromStack_StartBattleMask_0);


        }

        /// <summary>
        /// There are no arguments to pop, so the result slot is the current top. PushObject stores
        /// the instance there and returns the next free slot.
        /// </summary>
        static unsafe StackObject* GetInstance_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = global::CanvasManager.GetInstance();
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



        /// <summary>
        /// o must be the owning CanvasManager; null fails on the field access, and another type
        /// fails on the cast.
        /// </summary>
        static object get_StartBattleMask_0(ref object o)
        {
            return ((global::CanvasManager)o).StartBattleMask;
        }
        /// <summary>
        /// The GameObject is pushed as an object with PushObject rather than written into Value as
        /// the numeric fields are.
        /// </summary>
        static StackObject* CopyToStack_StartBattleMask_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::CanvasManager)o).StartBattleMask;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_StartBattleMask_0(ref object o, object v)
        {
            ((global::CanvasManager)o).StartBattleMask = (UnityEngine.GameObject)v;
        }
        static StackObject* AssignFromStack_StartBattleMask_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // CheckCLRTypes turns the slot's object into a GameObject before it is assigned to o's
            // field.
            UnityEngine.GameObject @StartBattleMask = (UnityEngine.GameObject)typeof(UnityEngine.GameObject).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::CanvasManager)o).StartBattleMask = @StartBattleMask;
            return ptr_of_this_method;
        }


    }
}
