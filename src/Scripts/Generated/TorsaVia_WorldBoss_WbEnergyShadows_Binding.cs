/*
 * Exposes three public fields of WbEnergyShadows to ILRuntime interpreted code: the integer open
 * and the arrays shadows and hidden. Register looks up each field by name and attaches a boxed
 * getter/setter pair and a stack pair. The integer moves through a stack slot's Value. The two
 * arrays move as references through the managed object stack __mStack, and are converted back to
 * their CLR array types when assigned. Array creation for the two element types is registered by
 * the WbEnergyShadow and WbEnergyHidden bindings.
 */
namespace ILRuntime.Runtime.Generated
{
    using System;
    using System.Collections.Generic;
    using systemintptr = System.IntPtr;
    using global::System.Reflection;
    using global::ILRuntime.CLR.TypeSystem;
    using global::ILRuntime.CLR.Method;
    using global::ILRuntime.Runtime.Enviorment;
    using global::ILRuntime.Runtime.Intepreter;
    using global::ILRuntime.Runtime.Stack;
    using global::ILRuntime.Reflection;
    using global::ILRuntime.CLR.Utils;
    using global::ILRuntime.Other;

    unsafe class TorsaVia_WorldBoss_WbEnergyShadows_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(global::TorsaVia.WorldBoss.WbEnergyShadows);

            // Each block reuses the one field variable, so its three registrations must stay right
            // after their own GetField call. Moving one below the next lookup would attach it to
            // the wrong field.
            field = type.GetField("open", flag);
            app.RegisterCLRFieldGetter(field, get_open_0);
            app.RegisterCLRFieldSetter(field, set_open_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_open_0, AssignFromStack_open_0);
            field = type.GetField("shadows", flag);
            app.RegisterCLRFieldGetter(field, get_shadows_1);
            app.RegisterCLRFieldSetter(field, set_shadows_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_shadows_1, AssignFromStack_shadows_1);
            field = type.GetField("hidden", flag);
            app.RegisterCLRFieldGetter(field, get_hidden_2);
            app.RegisterCLRFieldSetter(field, set_hidden_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_hidden_2, AssignFromStack_hidden_2);


        }



        static object get_open_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).open;
        }
        /// <summary>
        /// For open equal to 4, the slot becomes Integer with Value 4, and the method returns __ret
        /// + 1.
        /// </summary>
        static StackObject* CopyToStack_open_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             int result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).open;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        /// <summary>
        /// v must be a boxed int. A boxed long or a null v fails the unboxing cast, even when the
        /// number would fit.
        /// </summary>
        static void set_open_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).open = (System.Int32)v;
        }
        static StackObject* AssignFromStack_open_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot's Value is used as is, so any int is accepted with no range check.
            System.Int32 @open = ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).open = @open;
            return ptr_of_this_method;
        }
        static object get_shadows_1(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).shadows;
        }
        /// <summary>
        /// PushObject puts the array into __mStack and writes a slot that refers to it. The
        /// returned pointer is just past that one slot.
        /// </summary>
        static StackObject* CopyToStack_shadows_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             global::TorsaVia.WorldBoss.WbEnergyShadow[] result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).shadows;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// This is a reference cast. A null v stores null, and an object that is not a
        /// WbEnergyShadow array throws InvalidCastException.
        /// </summary>
        static void set_shadows_1(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).shadows = (global::TorsaVia.WorldBoss.WbEnergyShadow[])v;
        }
        static StackObject* AssignFromStack_shadows_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // StackObject.ToObject resolves the slot to an object, using __domain and __mStack.
            // CheckCLRTypes then adapts it to WbEnergyShadow[] before the cast, and the field's
            // whole array reference is replaced.
            global::TorsaVia.WorldBoss.WbEnergyShadow[] @shadows = (global::TorsaVia.WorldBoss.WbEnergyShadow[])typeof(global::TorsaVia.WorldBoss.WbEnergyShadow[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).shadows = @shadows;
            return ptr_of_this_method;
        }
        static object get_hidden_2(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).hidden;
        }
        /// <summary>
        /// This follows the same path as shadows, but pushes the WbEnergyHidden array.
        /// </summary>
        static StackObject* CopyToStack_hidden_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             global::TorsaVia.WorldBoss.WbEnergyHidden[] result_of_this_method = ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).hidden;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_hidden_2(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).hidden = (global::TorsaVia.WorldBoss.WbEnergyHidden[])v;
        }
        static StackObject* AssignFromStack_hidden_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // This follows the same conversion as shadows, with WbEnergyHidden[] as the target
            // type.
            global::TorsaVia.WorldBoss.WbEnergyHidden[] @hidden = (global::TorsaVia.WorldBoss.WbEnergyHidden[])typeof(global::TorsaVia.WorldBoss.WbEnergyHidden[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbEnergyShadows)o).hidden = @hidden;
            return ptr_of_this_method;
        }



    }
}
