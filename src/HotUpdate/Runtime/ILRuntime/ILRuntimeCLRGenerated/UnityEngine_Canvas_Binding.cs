/*
 * Redirects Canvas members used by interpreted scripts to native handlers. These cover render
 * mode, sorting order and the override-sorting flag, reference getters such as the root canvas and
 * world camera, and adding or removing handlers on the static preWillRenderCanvases event.
 * Register finds each accessor through reflection by name and exact parameter types and binds it
 * to a handler for that method. Each handler gets the stack pointer just above the pushed values,
 * reads the argument from the top slot and the receiver from the slot beneath it, invokes the
 * Canvas member, and returns the new stack top. Ints and bools move through a slot's Value field
 * directly, while references, enums and delegates go through ToObject and CheckCLRTypes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    internal unsafe partial class UnityEngine_Canvas_Binding
    {
        public static unsafe void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly restricts each lookup to members declared on Canvas, so an accessor
            // inherited from a base class would not be found.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(UnityEngine.Canvas);
            args = new Type[] { typeof(UnityEngine.RenderMode) };
            method = type.GetMethod("set_renderMode", flag, null, args, null);
            // Each registration ties the reflected MethodInfo to its handler, so a name in
            // GetMethod that does not match the handler's member would redirect the wrong
            // accessor.
            app.RegisterCLRMethodRedirection(method, set_renderMode_0);
            args = new Type[] { typeof(System.Int32) };
            method = type.GetMethod("set_sortingOrder", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, set_sortingOrder_1);
            // Event accessors are resolved like methods: add_ and remove_ each take the event's
            // delegate type, WillRenderCanvases, as their one parameter.
            args = new Type[] { typeof(UnityEngine.Canvas.WillRenderCanvases) };
            method = type.GetMethod("add_preWillRenderCanvases", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, add_preWillRenderCanvases_2);
            args = new Type[] { typeof(System.Boolean) };
            method = type.GetMethod("set_overrideSorting", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, set_overrideSorting_3);
            args = new Type[] { };
            method = type.GetMethod("get_sortingOrder", flag, null, args, null);
            // get_sortingOrder is matched as the parameterless getter. The setter is a separate
            // MethodInfo with an Int32 parameter, so each direction needs its own registration.
            app.RegisterCLRMethodRedirection(method, get_sortingOrder_4);
            args = new Type[] { };
            method = type.GetMethod("get_rootCanvas", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_rootCanvas_5);
            args = new Type[] { };
            method = type.GetMethod("get_renderMode", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_renderMode_6);
            args = new Type[] { };
            method = type.GetMethod("get_worldCamera", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_worldCamera_7);
            args = new Type[] { typeof(UnityEngine.Canvas.WillRenderCanvases) };
            method = type.GetMethod("remove_preWillRenderCanvases", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, remove_preWillRenderCanvases_8);
            args = new Type[] { };
            method = type.GetMethod("get_overrideSorting", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_overrideSorting_9);
            args = new Type[] { };
            method = type.GetMethod("get_scaleFactor", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_scaleFactor_10);
        }

        private static unsafe ILRuntime.Runtime.Stack.StackObject* set_renderMode_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            // Two slots, the canvas and then the mode, are consumed, and the void setter leaves
            // nothing, so the top drops to the canvas slot.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // IsEnum and IsValueType are passed together so CheckCLRTypes treats RenderMode as an
            // enum value type before the cast unboxes it.
            UnityEngine.RenderMode value = (UnityEngine.RenderMode)typeof(UnityEngine.RenderMode).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsEnum | ILRuntime.CLR.Utils.Extensions.TypeFlags.IsValueType);
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            // The canvas is read after the mode, from the slot below it, because the receiver is
            // pushed before the arguments.
            UnityEngine.Canvas instance_of_this_method = (UnityEngine.Canvas)typeof(UnityEngine.Canvas).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.renderMode = value;

            // Returning __ret rather than __ret + 1 is what marks the call as producing no value.
            return __ret;
        }

        private static unsafe ILRuntime.Runtime.Stack.StackObject* set_sortingOrder_1(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // An int argument lives inline in the slot's Value field, so it is read directly
            // instead of through ToObject. For example, a script passing 5 leaves Value = 5, and
            // sortingOrder becomes 5.
            System.Int32 @value = (System.Int32)ptr_of_this_method->Value;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            UnityEngine.Canvas instance_of_this_method = (UnityEngine.Canvas)typeof(UnityEngine.Canvas).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.sortingOrder = value;

            return __ret;
        }
        private static unsafe ILRuntime.Runtime.Stack.StackObject* add_preWillRenderCanvases_2(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            // preWillRenderCanvases is static, so no receiver is pushed. The delegate is the only
            // slot, and returning this pointer removes it.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // The IsDelegate flag marks the target as a delegate type for CheckCLRTypes before the
            // cast to WillRenderCanvases.
            UnityEngine.Canvas.WillRenderCanvases value = (UnityEngine.Canvas.WillRenderCanvases)typeof(UnityEngine.Canvas.WillRenderCanvases).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsDelegate);
            __intp.Free(ptr_of_this_method);

            // The handler is attached to the static event, not to any single canvas instance.
            UnityEngine.Canvas.preWillRenderCanvases += value;

            return __ret;
        }

        private static unsafe ILRuntime.Runtime.Stack.StackObject* set_overrideSorting_3(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // Bools arrive as integers in Value, and only 1 counts as true. A slot holding 1 sets
            // overrideSorting, while 0 or any other number, such as 2, clears it.
            System.Boolean @value = ptr_of_this_method->Value == 1;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            UnityEngine.Canvas instance_of_this_method = (UnityEngine.Canvas)typeof(UnityEngine.Canvas).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.overrideSorting = value;

            return __ret;
        }

        private static unsafe ILRuntime.Runtime.Stack.StackObject* get_sortingOrder_4(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            // Only the canvas was pushed, so its slot is reused for the int result.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            UnityEngine.Canvas instance_of_this_method = (UnityEngine.Canvas)typeof(UnityEngine.Canvas).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            int result_of_this_method = instance_of_this_method.sortingOrder;

            // The int result is written inline as an Integer slot over the receiver's slot, and
            // __ret + 1 makes it the single value left on the stack.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        private static unsafe ILRuntime.Runtime.Stack.StackObject* get_rootCanvas_5(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            UnityEngine.Canvas instance_of_this_method = (UnityEngine.Canvas)typeof(UnityEngine.Canvas).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // rootCanvas is a Canvas reference, so it goes through PushObject, which stores it in
            // the receiver's slot and returns the slot after it.
            UnityEngine.Canvas result_of_this_method = instance_of_this_method.rootCanvas;

            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        private static unsafe ILRuntime.Runtime.Stack.StackObject* get_renderMode_6(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            UnityEngine.Canvas instance_of_this_method = (UnityEngine.Canvas)typeof(UnityEngine.Canvas).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // The enum result is boxed into the object parameter of PushObject rather than written
            // inline like the int getter.
            UnityEngine.RenderMode result_of_this_method = instance_of_this_method.renderMode;

            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        private static unsafe ILRuntime.Runtime.Stack.StackObject* get_worldCamera_7(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            UnityEngine.Canvas instance_of_this_method = (UnityEngine.Canvas)typeof(UnityEngine.Canvas).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // This follows the same single-slot pattern as get_rootCanvas and returns the canvas's
            // worldCamera reference.
            UnityEngine.Camera result_of_this_method = instance_of_this_method.worldCamera;

            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        private static unsafe ILRuntime.Runtime.Stack.StackObject* remove_preWillRenderCanvases_8(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // Removal mirrors add_preWillRenderCanvases: one slot holds the delegate, which is
            // converted the same way before it is detached from the static event.
            UnityEngine.Canvas.WillRenderCanvases value = (UnityEngine.Canvas.WillRenderCanvases)typeof(UnityEngine.Canvas.WillRenderCanvases).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsDelegate);
            __intp.Free(ptr_of_this_method);

            // The -= operator removes the delegate from the event's invocation list only if an
            // equal delegate is in it; otherwise the event stays unchanged.
            UnityEngine.Canvas.preWillRenderCanvases -= value;

            return __ret;
        }

        private static unsafe ILRuntime.Runtime.Stack.StackObject* get_overrideSorting_9(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            // One slot, the canvas, is consumed and replaced by the bool result.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            UnityEngine.Canvas instance_of_this_method = (UnityEngine.Canvas)typeof(UnityEngine.Canvas).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            bool result_of_this_method = instance_of_this_method.overrideSorting;

            // True becomes 1 and false becomes 0 in an Integer slot. set_overrideSorting's Value
            // == 1 test turns either back into the same bool.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
    }
}
