/*
 * Lets ILRuntime interpreted code read and write the integer chestLeft field of the host type
 * WbChest. Register sets up two paths to the field. The getter/setter pair works on boxed objects.
 * The CopyToStack/AssignFromStack pair works directly on interpreter stack slots. Register has to
 * be called on the AppDomain before interpreted code touches the field.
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
    using global::ILRuntime.Other;

    unsafe class TorsaVia_WorldBoss_WbChest_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(global::TorsaVia.WorldBoss.WbChest);

            // With DeclaredOnly, only public fields declared on WbChest itself are found. A field
            // inherited from a base type would make GetField return null.
            field = type.GetField("chestLeft", flag);
            app.RegisterCLRFieldGetter(field, get_chestLeft_0);
            app.RegisterCLRFieldSetter(field, set_chestLeft_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_chestLeft_0, AssignFromStack_chestLeft_0);


        }



        static object get_chestLeft_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbChest)o).chestLeft;
        }
        /// <summary>
        /// Stores the int in the slot at __ret with the Integer tag, then returns __ret + 1. That
        /// is the next free slot, so the stack grows by exactly one entry.
        /// </summary>
        static StackObject* CopyToStack_chestLeft_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             int result_of_this_method = ((global::TorsaVia.WorldBoss.WbChest)o).chestLeft;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        static void set_chestLeft_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbChest)o).chestLeft = (System.Int32)v;
        }
        /// <summary>
        /// Takes the slot's raw Value as the new int with no range check. It returns the same
        /// pointer it was given, so moving the stack is left to the caller.
        /// </summary>
        static StackObject* AssignFromStack_chestLeft_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @chestLeft = ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbChest)o).chestLeft = @chestLeft;
            return ptr_of_this_method;
        }



    }
}
