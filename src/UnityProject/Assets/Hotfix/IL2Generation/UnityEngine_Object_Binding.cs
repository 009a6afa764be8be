/*
 * Routes interpreted calls to a fixed set of UnityEngine.Object members straight to the Unity API
 * instead of invoking them through reflection. Register takes the interpreter's AppDomain and
 * looks each target up by name and exact signature. It closes generic targets such as
 * FindObjectOfType over specific types and registers one handler per method. Every handler reads
 * its arguments from the slots just below __esp, with the last argument highest, frees those
 * slots, and calls the Unity member. It writes any result into the first argument's slot and
 * returns the new stack top.
 */
namespace ILRuntime.Runtime.Generated
{
    using System;
    using ILRuntime.CLR.Utils;

    /// <summary>
    /// Holds only static members and keeps no state of its own; the registrations it makes are
    /// stored by the AppDomain passed to Register.
    /// </summary>
    internal class UnityEngine_Object_Binding
    {
        /// <summary>
        /// Each lookup is by name plus exact parameter types, so a handler is bound to one overload
        /// only; Destroy is bound to Destroy(Object), and any other Destroy overload is left
        /// unredirected.
        /// </summary>
        public static unsafe void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits lookups to members declared on UnityEngine.Object itself.
            // Instance and Static are both set because the list mixes instance accessors such as
            // get_name with static methods such as Destroy.
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            System.Reflection.MethodBase method;
            Type[] args;
            Type type = typeof(UnityEngine.Object);
            // Operators are looked up by their metadata names op_Equality and op_Inequality, each
            // with two Object operands.
            args = new Type[] { typeof(UnityEngine.Object), typeof(UnityEngine.Object) };
            method = type.GetMethod("op_Equality", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, op_Equality_0);
            args = new Type[] { typeof(UnityEngine.Object), typeof(UnityEngine.Object) };
            method = type.GetMethod("op_Inequality", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, op_Inequality_1);
            args = new Type[] { typeof(UnityEngine.Object) };
            method = type.GetMethod("Destroy", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Destroy_2);
            args = new Type[] { };
            // Accessors are matched by accessor name. get_name has an empty parameter list because
            // the instance is not part of the reflection signature, while set_name further down is
            // matched with a single String.
            method = type.GetMethod("get_name", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_name_3);

            // Generic members are not found with GetMethod. Instead every generic definition on
            // the type is grouped here by name, one list per name because overloads share a name,
            // and later closed with MakeGenericMethod.
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Reflection.MethodInfo>> genericMethods = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Reflection.MethodInfo>>();
            System.Collections.Generic.List<System.Reflection.MethodInfo> lst = null;
            foreach (var m in type.GetMethods())
            {
                // Only open generic definitions are collected. Non-generic overloads with the same
                // name, such as FindObjectsOfType(Type), stay out of these lists and are found
                // with GetMethod further down.
                if (m.IsGenericMethodDefinition)
                {
                    // The first definition seen under a name creates its list; later overloads
                    // with that name are appended to the same list.
                    if (!genericMethods.TryGetValue(m.Name, out lst))
                    {
                        lst = new System.Collections.Generic.List<System.Reflection.MethodInfo>();
                        genericMethods[m.Name] = lst;
                    }
                    lst.Add(m);
                }
            }
            // From here args is the list of generic type arguments, not a parameter list.
            args = new Type[] { typeof(UnityEngine.GameObject) };
            if (genericMethods.TryGetValue("FindObjectsOfType", out lst))
            {
                foreach (var m in lst)
                {
                    // MatchGenericParameters checks a definition, with args substituted, against
                    // an expected return type followed by the parameter types. Here the return
                    // must be GameObject[] and no parameters follow, which picks the parameterless
                    // FindObjectsOfType<T>().
                    if (m.MatchGenericParameters(args, typeof(UnityEngine.GameObject[])))
                    {
                        method = m.MakeGenericMethod(args);
                        // Only the first matching overload is registered. If the name is absent or
                        // nothing matches, no handler is registered and no error is raised.
                        app.RegisterCLRMethodRedirection(method, FindObjectsOfType_4);
                        break;
                    }
                }
            }
            // FindObjectOfType<T> is registered once per type argument, because each closed method
            // is a distinct MethodInfo and each handler calls Unity with its type fixed. This
            // first one is closed over LoginPanel.
            args = new Type[] { typeof(global::LoginPanel) };
            if (genericMethods.TryGetValue("FindObjectOfType", out lst))
            {
                foreach (var m in lst)
                {
                    // A LoginPanel return type with no parameters after it selects the
                    // parameterless FindObjectOfType<T>() over overloads that take more
                    // parameters.
                    if (m.MatchGenericParameters(args, typeof(global::LoginPanel)))
                    {
                        method = m.MakeGenericMethod(args);
                        app.RegisterCLRMethodRedirection(method, FindObjectOfType_5);
                        break;
                    }
                }
            }
            args = new Type[] { };
            method = type.GetMethod("GetInstanceID", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, GetInstanceID_6);
            args = new Type[] { typeof(UnityEngine.Object) };
            method = type.GetMethod("DontDestroyOnLoad", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, DontDestroyOnLoad_7);
            args = new Type[] { typeof(System.String) };
            method = type.GetMethod("set_name", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, set_name_8);
            // The same name is looked up again for a second closed method over Canvas. TryGetValue
            // reassigns lst, so nothing carries over from the previous block.
            args = new Type[] { typeof(UnityEngine.Canvas) };
            if (genericMethods.TryGetValue("FindObjectOfType", out lst))
            {
                foreach (var m in lst)
                {
                    if (m.MatchGenericParameters(args, typeof(UnityEngine.Canvas)))
                    {
                        method = m.MakeGenericMethod(args);
                        app.RegisterCLRMethodRedirection(method, FindObjectOfType_9);
                        break;
                    }
                }
            }
            // The non-generic FindObjectsOfType taking a System.Type is found with GetMethod,
            // since it is not a generic definition.
            args = new Type[] { typeof(System.Type) };
            method = type.GetMethod("FindObjectsOfType", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, FindObjectsOfType_10);
            args = new Type[] { typeof(UnityEngine.GameObject) };
            if (genericMethods.TryGetValue("Instantiate", out lst))
            {
                foreach (var m in lst)
                {
                    // The expected return type is GameObject and the parameters are (GameObject,
                    // Transform). This picks the Instantiate overload that takes a parent, not the
                    // one-argument or position-taking variants.
                    if (m.MatchGenericParameters(args, typeof(UnityEngine.GameObject), typeof(UnityEngine.GameObject), typeof(UnityEngine.Transform)))
                    {
                        method = m.MakeGenericMethod(args);
                        app.RegisterCLRMethodRedirection(method, Instantiate_11);
                        break;
                    }
                }
            }
            // WorldBossFeature gets its own closed FindObjectOfType registration, served by
            // FindObjectOfType_12.
            args = new Type[] { typeof(TorsaVia.WorldBoss.WorldBossFeature) };
            if (genericMethods.TryGetValue("FindObjectOfType", out lst))
            {
                foreach (var m in lst)
                {
                    if (m.MatchGenericParameters(args, typeof(TorsaVia.WorldBoss.WorldBossFeature)))
                    {
                        method = m.MakeGenericMethod(args);
                        app.RegisterCLRMethodRedirection(method, FindObjectOfType_12);
                        break;
                    }
                }
            }
            // This is the same Instantiate overload as above, closed over UnityEngine.UI.Button,
            // so its handler returns a cloned Button rather than a GameObject.
            args = new Type[] { typeof(UnityEngine.UI.Button) };
            if (genericMethods.TryGetValue("Instantiate", out lst))
            {
                foreach (var m in lst)
                {
                    if (m.MatchGenericParameters(args, typeof(UnityEngine.UI.Button), typeof(UnityEngine.UI.Button), typeof(UnityEngine.Transform)))
                    {
                        method = m.MakeGenericMethod(args);
                        app.RegisterCLRMethodRedirection(method, Instantiate_13);
                        break;
                    }
                }
            }
            // BattleManager gets another closed FindObjectOfType registration, served by
            // FindObjectOfType_14.
            args = new Type[] { typeof(global::BattleManager) };
            if (genericMethods.TryGetValue("FindObjectOfType", out lst))
            {
                foreach (var m in lst)
                {
                    if (m.MatchGenericParameters(args, typeof(global::BattleManager)))
                    {
                        method = m.MakeGenericMethod(args);
                        app.RegisterCLRMethodRedirection(method, FindObjectOfType_14);
                        break;
                    }
                }
            }
            // The last registration binds DestroyImmediate(Object) only.
            args = new Type[] { typeof(UnityEngine.Object) };
            method = type.GetMethod("DestroyImmediate", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, DestroyImmediate_15);
        }

        /// <summary>
        /// Handles Object == Object. The left operand sits at __esp-2 and the right at __esp-1, and
        /// the bool result replaces the left operand. For example, with __esp at slot 10 the
        /// operands occupy 8 and 9, the result is written to 8, and slot 9 is returned as the new
        /// top.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* op_Equality_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // __ret points at the lowest argument slot; the result is written there only after
            // both operands have been read out.
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            // The top slot holds the right operand, so it is read first. genericArgument_0 still
            // names the left operand, keeping the source order for the comparison.
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::UnityEngine.Object genericArgument_1 = (global::UnityEngine.Object)typeof(global::UnityEngine.Object).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);

            // Moving down one more slot from __esp reaches the left operand.
            ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            global::UnityEngine.Object genericArgument_0 = (global::UnityEngine.Object)typeof(global::UnityEngine.Object).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);


            // Uses UnityEngine.Object's own == operator, so the result follows Unity's comparison
            // rules rather than plain reference equality.
            var result_of_this_method = genericArgument_0 == genericArgument_1;

            // override managed object stack
            __ret->ObjectType = global::ILRuntime.Runtime.Stack.ObjectTypes.Integer;
            // Booleans travel on the interpreter stack as Integer slots holding 1 or 0.
            __ret->Value = result_of_this_method ? 1 : 0;
            // Returning one past __ret tells the interpreter exactly one value was left: two slots
            // popped, one pushed.
            return __ret + 1;
        }

        /// <summary>
        /// Mirrors op_Equality_0 with !=, using the same slot layout and the same 1/0 encoding of
        /// the result.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* op_Inequality_1(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::UnityEngine.Object genericArgument_1 = (global::UnityEngine.Object)typeof(global::UnityEngine.Object).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);

            ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            global::UnityEngine.Object genericArgument_0 = (global::UnityEngine.Object)typeof(global::UnityEngine.Object).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);


            var result_of_this_method = genericArgument_0 != genericArgument_1;

            // override managed object stack
            __ret->ObjectType = global::ILRuntime.Runtime.Stack.ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        /// <summary>
        /// Static void call with one argument. The argument slot at __esp-1 is read and freed, and
        /// that same address is returned as __ret, so the call leaves nothing on the stack.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* Destroy_2(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::UnityEngine.Object @obj = (global::UnityEngine.Object)typeof(global::UnityEngine.Object).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);


            // Calls the single-argument Destroy, matching the overload bound in Register.
            UnityEngine.Object.Destroy(@obj);

            return __ret;
        }

        /// <summary>
        /// Getter for name. The instance is the only argument, at __esp-1, and the resulting string
        /// is written back into that same slot.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* get_name_3(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::UnityEngine.Object @obj = (global::UnityEngine.Object)typeof(global::UnityEngine.Object).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);


            var result_of_this_method = @obj.name;

            // PushObject writes the string into the __ret slot and keeps the reference in
            // __mStack. It returns the slot after __ret, so the call leaves one value.
            return global::ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Parameterless generic call closed over GameObject. With no arguments, __ret is __esp
        /// itself, so the resulting array goes into a fresh slot and the stack grows by one.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* FindObjectsOfType_4(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            // The type argument is fixed here, which is why this handler serves only the
            // FindObjectsOfType<GameObject> registration.
            var result_of_this_method = UnityEngine.Object.FindObjectsOfType<global::UnityEngine.GameObject>();

            return global::ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Same zero-argument pattern as FindObjectsOfType_4, pushing the LoginPanel that Unity
        /// finds, or null when there is none.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* FindObjectOfType_5(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = UnityEngine.Object.FindObjectOfType<global::LoginPanel>();

            return global::ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Instance method returning int. The instance slot at __esp-1 is reused for the result.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* GetInstanceID_6(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::UnityEngine.Object @obj = (global::UnityEngine.Object)typeof(global::UnityEngine.Object).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);


            var result_of_this_method = @obj.GetInstanceID();

            // override managed object stack
            __ret->ObjectType = global::ILRuntime.Runtime.Stack.ObjectTypes.Integer;
            // An int fits directly in the slot's Value, so unlike get_name_3 no managed storage is
            // involved.
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Static void call with one Object argument. Returning __ret pops the argument slot and
        /// pushes nothing.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* DontDestroyOnLoad_7(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::UnityEngine.Object target = (global::UnityEngine.Object)typeof(global::UnityEngine.Object).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);


            UnityEngine.Object.DontDestroyOnLoad(target);

            return __ret;
        }

        /// <summary>
        /// The setter takes the instance and the new value. value is the top slot (__esp-1) and the
        /// instance lies under it (__esp-2), so __ret at __esp-2 pops both.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* set_name_8(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::System.String value = (global::System.String)typeof(global::System.String).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);

            ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            global::UnityEngine.Object @obj = (global::UnityEngine.Object)typeof(global::UnityEngine.Object).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);


            // The assignment comes after both slots are freed; the arguments were already copied
            // into locals, so freeing does not affect them.
            @obj.name = value;

            // Returning __ret with nothing written means two slots are popped and no value is
            // left.
            return __ret;
        }

        /// <summary>
        /// Zero-argument FindObjectOfType closed over Canvas, pushing the result into a new slot at
        /// __esp.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* FindObjectOfType_9(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = UnityEngine.Object.FindObjectOfType<global::UnityEngine.Canvas>();

            return global::ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Lookup by a Type argument. The Type occupies __esp-1 and is replaced by the returned
        /// array.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* FindObjectsOfType_10(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // The Type argument is freed like any managed reference before its slot is reused for
            // the result.
            global::System.Type type = (global::System.Type)typeof(global::System.Type).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);


            // This overload returns Object[], so the pushed array is typed as UnityEngine.Object
            // rather than as the requested type.
            var result_of_this_method = UnityEngine.Object.FindObjectsOfType(type);

            return global::ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Instantiate(original, parent) for a GameObject. parent is the top slot and original lies
        /// under it, so parent is read first, and the clone replaces original's slot at __esp-2.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* Instantiate_11(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::UnityEngine.Transform parent = (global::UnityEngine.Transform)typeof(global::UnityEngine.Transform).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);

            // Moving down one more slot reaches original, the first argument of the call.
            ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            global::UnityEngine.GameObject original = (global::UnityEngine.GameObject)typeof(global::UnityEngine.GameObject).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);


            // Type inference binds this to Instantiate<GameObject>(GameObject, Transform), the
            // overload registered for this handler, and the clone is parented to parent.
            var result_of_this_method = UnityEngine.Object.Instantiate(original, parent);

            return global::ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Zero-argument FindObjectOfType closed over WorldBossFeature, pushed into a new slot at
        /// __esp.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* FindObjectOfType_12(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = UnityEngine.Object.FindObjectOfType<global::TorsaVia.WorldBoss.WorldBossFeature>();

            return global::ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Same slot layout as Instantiate_11, but with a Button original.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* Instantiate_13(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::UnityEngine.Transform parent = (global::UnityEngine.Transform)typeof(global::UnityEngine.Transform).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);

            ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            global::UnityEngine.UI.Button original = (global::UnityEngine.UI.Button)typeof(global::UnityEngine.UI.Button).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);


            // T is inferred as Button, so the pushed result is the Button component of the clone.
            var result_of_this_method = UnityEngine.Object.Instantiate(original, parent);

            return global::ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Zero-argument FindObjectOfType closed over BattleManager, pushed into a new slot at
        /// __esp.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* FindObjectOfType_14(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = UnityEngine.Object.FindObjectOfType<global::BattleManager>();

            return global::ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Static void call shaped like Destroy_2, but it calls DestroyImmediate, which destroys
        /// the object at once instead of deferring it.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* DestroyImmediate_15(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::UnityEngine.Object obj = (global::UnityEngine.Object)typeof(global::UnityEngine.Object).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack));
            // free the ManagedType as we are going to override its StackObject
            __intp.Free(ptr_of_this_method_1);


            UnityEngine.Object.DestroyImmediate(obj);

            // Returning __ret with nothing written pops the single argument and leaves no value.
            return __ret;
        }
    }
}
