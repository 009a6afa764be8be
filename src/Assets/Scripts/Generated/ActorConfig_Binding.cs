/*
 * Binds the race and initLevel fields of ActorConfig for the ILRuntime interpreter. Register looks
 * each field up by name and gives the AppDomain four accessors per field: a boxed getter and
 * setter, plus copy-to-stack and assign-from-stack routines that work directly on interpreter
 * stack slots. Register has to run on the domain before interpreted code touches these fields.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.Runtime.Generated;

namespace ILRuntime.Runtime.Generated
{
    unsafe class ActorConfig_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits the lookup to fields declared on ActorConfig itself, so an
            // inherited field of the same name would not be found.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(global::ActorConfig);

            field = type.GetField("race", flag);
            app.RegisterCLRFieldGetter(field, get_race_0);
            app.RegisterCLRFieldSetter(field, set_race_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_race_0, AssignFromStack_race_0);

            field = type.GetField("initLevel", flag);
            app.RegisterCLRFieldGetter(field, get_initLevel_1);
            app.RegisterCLRFieldSetter(field, set_initLevel_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_initLevel_1, AssignFromStack_initLevel_1);
        }

        static object get_race_0(ref object o)
        {
            return ((global::ActorConfig)o).race;
        }

        /// <summary>
        /// The enum value goes through PushObject, unlike the int field below, which is written
        /// straight into the slot.
        /// </summary>
        static StackObject* CopyToStack_race_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            global::ActorRace result_of_this_method = ((global::ActorConfig)o).race;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_race_0(ref object o, object v)
        {
            ((global::ActorConfig)o).race = (global::ActorRace)v;
        }

        static StackObject* AssignFromStack_race_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // CheckCLRTypes with the enum and value-type flags turns the raw stack value back into
            // an ActorRace before it is assigned.
            global::ActorRace @race = (global::ActorRace)typeof(global::ActorRace).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsEnum | ILRuntime.CLR.Utils.Extensions.TypeFlags.IsValueType);
            ((global::ActorConfig)o).race = race;
            return ptr_of_this_method;
        }

        static object get_initLevel_1(ref object o)
        {
            return ((global::ActorConfig)o).initLevel;
        }

        static StackObject* CopyToStack_initLevel_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            // An int fits in the slot itself: the slot is tagged Integer, the value is stored, and
            // the pointer one past it is returned as the new stack top.
            int result_of_this_method = ((global::ActorConfig)o).initLevel;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_initLevel_1(ref object o, object v)
        {
            ((global::ActorConfig)o).initLevel = (int)v;
        }

        static StackObject* AssignFromStack_initLevel_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The int is read straight from the slot's Value with no type check, so the slot must
            // already hold an Integer.
            int @initLevel = ptr_of_this_method->Value;
            ((global::ActorConfig)o).initLevel = initLevel;
            return ptr_of_this_method;
        }



    }
}
