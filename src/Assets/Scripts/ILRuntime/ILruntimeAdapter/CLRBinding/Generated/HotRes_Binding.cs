/*
 * Redirects two static HotRes loaders called from script to native stubs: LoadEnemyConfig with one
 * string, and LoadSprite with two strings and a bool. Each stub reads its arguments back off the
 * interpreter stack, converts them to CLR types and frees the slots, then calls the real method.
 * It writes the result over the first argument's slot, so the call leaves exactly one value
 * behind.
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
    unsafe class HotRes_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::HotRes);
            args = new Type[]{typeof(System.String)};
            method = type.GetMethod("LoadEnemyConfig", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, LoadEnemyConfig_0);
            // Parameter types must match in order, so a LoadSprite overload with a different
            // signature would not be picked up.
            args = new Type[]{typeof(System.String), typeof(System.String), typeof(System.Boolean)};
            method = type.GetMethod("LoadSprite", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, LoadSprite_1);


        }


        static StackObject* LoadEnemyConfig_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // With one argument, the result goes where that argument sat, at __esp minus 1.
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            System.String @name = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // The slot is freed only after the string has been copied out of it.
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = global::HotRes.LoadEnemyConfig(@name);

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static StackObject* LoadSprite_1(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // With three arguments, the result replaces the first one at __esp minus 3.
            StackObject* __ret = ILIntepreter.Minus(__esp, 3);

            // Arguments are read last to first: isAtlas at __esp minus 1, atlasName at minus 2,
            // spriteName at minus 3.
            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            // A bool sits in Value as a number, and only 1 reads as true, so 0 or any other value
            // gives false.
            System.Boolean isAtlas = ptr_of_this_method->Value == 1;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            System.String atlasName = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 3);
            System.String spriteName = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // Arguments are passed back in declaration order, even though they were read in
            // reverse.
            var result_of_this_method = global::HotRes.LoadSprite(spriteName, atlasName, isAtlas);

            // Whatever LoadSprite returns is pushed into the managed list at __ret, over the
            // spriteName slot.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
