/*
 * Lets code running in the ILRuntime interpreter read, write and construct the host type TankStat
 * through direct calls instead of reflection. Register looks up each public field and the (string,
 * bool) constructor once. For each field it hands the domain a pair of boxed accessors plus a pair
 * of stack accessors, and it installs a redirection for the constructor. The boxed accessors move
 * values as object, while the stack accessors copy a field straight onto the interpreter's
 * evaluation stack or assign it from a stack slot. Register must run against the AppDomain before
 * interpreted code touches these members, since the static helpers are reachable only through what
 * it registers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class TankStat_Binding
    {
        /// <summary>
        /// Each field goes through the same three calls. Adding a field to TankStat means adding a
        /// lookup here plus a getter, a setter and a stack-binding pair, each with a fresh numeric
        /// suffix.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits every lookup below to members declared on TankStat itself, so a
            // public field inherited from a base class would not be found by these GetField calls.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::TankStat);

            // The suffix number in each helper name only keeps the helper names distinct. The
            // field string passed to GetField is what ties a helper to a member, so when a field
            // is renamed the string and the helpers must change together.
            field = type.GetField("holes", flag);
            app.RegisterCLRFieldGetter(field, get_holes_0);
            app.RegisterCLRFieldSetter(field, set_holes_0);
            // The stack binding is a second path alongside the getter and setter: it reads or
            // writes the value through interpreter stack slots instead of through a boxed object.
            app.RegisterCLRFieldBinding(field, CopyToStack_holes_0, AssignFromStack_holes_0);
            field = type.GetField("items", flag);
            app.RegisterCLRFieldGetter(field, get_items_1);
            app.RegisterCLRFieldSetter(field, set_items_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_items_1, AssignFromStack_items_1);
            field = type.GetField("ammos", flag);
            app.RegisterCLRFieldGetter(field, get_ammos_2);
            app.RegisterCLRFieldSetter(field, set_ammos_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_ammos_2, AssignFromStack_ammos_2);
            field = type.GetField("computer", flag);
            app.RegisterCLRFieldGetter(field, get_computer_3);
            app.RegisterCLRFieldSetter(field, set_computer_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_computer_3, AssignFromStack_computer_3);
            field = type.GetField("engine", flag);
            app.RegisterCLRFieldGetter(field, get_engine_4);
            app.RegisterCLRFieldSetter(field, set_engine_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_engine_4, AssignFromStack_engine_4);
            field = type.GetField("dipanId", flag);
            app.RegisterCLRFieldGetter(field, get_dipanId_5);
            app.RegisterCLRFieldSetter(field, set_dipanId_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_dipanId_5, AssignFromStack_dipanId_5);
            field = type.GetField("locId", flag);
            app.RegisterCLRFieldGetter(field, get_locId_6);
            app.RegisterCLRFieldSetter(field, set_locId_6);
            app.RegisterCLRFieldBinding(field, CopyToStack_locId_6, AssignFromStack_locId_6);
            field = type.GetField("locX", flag);
            app.RegisterCLRFieldGetter(field, get_locX_7);
            app.RegisterCLRFieldSetter(field, set_locX_7);
            app.RegisterCLRFieldBinding(field, CopyToStack_locX_7, AssignFromStack_locX_7);
            field = type.GetField("locY", flag);
            app.RegisterCLRFieldGetter(field, get_locY_8);
            app.RegisterCLRFieldSetter(field, set_locY_8);
            app.RegisterCLRFieldBinding(field, CopyToStack_locY_8, AssignFromStack_locY_8);
            field = type.GetField("directionRecord", flag);
            app.RegisterCLRFieldGetter(field, get_directionRecord_9);
            app.RegisterCLRFieldSetter(field, set_directionRecord_9);
            app.RegisterCLRFieldBinding(field, CopyToStack_directionRecord_9, AssignFromStack_directionRecord_9);
            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_10);
            app.RegisterCLRFieldSetter(field, set_id_10);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_10, AssignFromStack_id_10);


            // The argument types must match the constructor's parameter list exactly and in order;
            // swapping string and bool here would look up a different signature.
            args = new Type[]{typeof(System.String), typeof(System.Boolean)};
            method = type.GetConstructor(flag, null, args, null);
            // Interpreted calls to new TankStat(string, bool) are sent to Ctor_0 instead of being
            // invoked by reflection.
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }


        /// <summary>
        /// The boxed getter returns the array reference itself, not a copy, so a caller that
        /// modifies elements changes the TankStat's own array.
        /// </summary>
        static object get_holes_0(ref object o)
        {
            return ((global::TankStat)o).holes;
        }

        /// <summary>
        /// Pushes the field's current value into the slot at __ret, with __mStack holding the
        /// object reference, and returns the pointer PushObject gives back so the interpreter
        /// continues from there.
        /// </summary>
        static StackObject* CopyToStack_holes_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TankStat)o).holes;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// The cast throws InvalidCastException if v is not an ItemInstance array; a null v simply
        /// clears the field.
        /// </summary>
        static void set_holes_0(ref object o, object v)
        {
            ((global::TankStat)o).holes = (global::ItemInstance[])v;
        }

        /// <summary>
        /// Reads the value already sitting in the slot at ptr_of_this_method and stores it in the
        /// field.
        /// </summary>
        static StackObject* AssignFromStack_holes_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // CheckCLRTypes adapts the object taken from the interpreter stack to the declared CLR
            // type before the cast, so a value produced by interpreted code can be assigned to the
            // host field.
            global::ItemInstance[] @holes = (global::ItemInstance[])typeof(global::ItemInstance[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TankStat)o).holes = @holes;
            // The same pointer is returned, so this helper leaves the stack position for the
            // caller to manage.
            return ptr_of_this_method;
        }

        static object get_items_1(ref object o)
        {
            return ((global::TankStat)o).items;
        }

        static StackObject* CopyToStack_items_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TankStat)o).items;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// The list is assigned by reference, so afterwards the TankStat and the caller share one
        /// List instance.
        /// </summary>
        static void set_items_1(ref object o, object v)
        {
            ((global::TankStat)o).items = (global::System.Collections.Generic.List<global::ItemInstance>)v;
        }

        static StackObject* AssignFromStack_items_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::System.Collections.Generic.List<global::ItemInstance> @items = (global::System.Collections.Generic.List<global::ItemInstance>)typeof(global::System.Collections.Generic.List<global::ItemInstance>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TankStat)o).items = @items;
            return ptr_of_this_method;
        }

        static object get_ammos_2(ref object o)
        {
            return ((global::TankStat)o).ammos;
        }

        static StackObject* CopyToStack_ammos_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TankStat)o).ammos;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_ammos_2(ref object o, object v)
        {
            ((global::TankStat)o).ammos = (global::System.Collections.Generic.List<global::ItemInstance>)v;
        }

        static StackObject* AssignFromStack_ammos_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::System.Collections.Generic.List<global::ItemInstance> @ammos = (global::System.Collections.Generic.List<global::ItemInstance>)typeof(global::System.Collections.Generic.List<global::ItemInstance>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TankStat)o).ammos = @ammos;
            return ptr_of_this_method;
        }

        static object get_computer_3(ref object o)
        {
            return ((global::TankStat)o).computer;
        }

        static StackObject* CopyToStack_computer_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TankStat)o).computer;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_computer_3(ref object o, object v)
        {
            ((global::TankStat)o).computer = (global::ItemInstance[])v;
        }

        static StackObject* AssignFromStack_computer_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ItemInstance[] @computer = (global::ItemInstance[])typeof(global::ItemInstance[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TankStat)o).computer = @computer;
            return ptr_of_this_method;
        }

        static object get_engine_4(ref object o)
        {
            return ((global::TankStat)o).engine;
        }

        static StackObject* CopyToStack_engine_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TankStat)o).engine;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_engine_4(ref object o, object v)
        {
            ((global::TankStat)o).engine = (global::ItemInstance[])v;
        }

        static StackObject* AssignFromStack_engine_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ItemInstance[] @engine = (global::ItemInstance[])typeof(global::ItemInstance[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TankStat)o).engine = @engine;
            return ptr_of_this_method;
        }

        static object get_dipanId_5(ref object o)
        {
            return ((global::TankStat)o).dipanId;
        }

        static StackObject* CopyToStack_dipanId_5(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TankStat)o).dipanId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A null string is accepted and stored as null; any non-string object makes the cast
        /// throw.
        /// </summary>
        static void set_dipanId_5(ref object o, object v)
        {
            ((global::TankStat)o).dipanId = (global::System.String)v;
        }

        static StackObject* AssignFromStack_dipanId_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::System.String @dipanId = (global::System.String)typeof(global::System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TankStat)o).dipanId = @dipanId;
            return ptr_of_this_method;
        }

        static object get_locId_6(ref object o)
        {
            return ((global::TankStat)o).locId;
        }

        static StackObject* CopyToStack_locId_6(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TankStat)o).locId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_locId_6(ref object o, object v)
        {
            ((global::TankStat)o).locId = (global::System.String)v;
        }

        static StackObject* AssignFromStack_locId_6(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::System.String @locId = (global::System.String)typeof(global::System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TankStat)o).locId = @locId;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Reading a float field through object boxes it, so each call allocates a new boxed
        /// Single.
        /// </summary>
        static object get_locX_7(ref object o)
        {
            return ((global::TankStat)o).locX;
        }

        /// <summary>
        /// Unboxing needs exactly a boxed Single. Passing a boxed double such as 1.0, or an int
        /// such as 1, throws InvalidCastException rather than converting.
        /// </summary>
        static void set_locX_7(ref object o, object v)
        {
            ((global::TankStat)o).locX = (System.Single)v;
        }

        static object get_locY_8(ref object o)
        {
            return ((global::TankStat)o).locY;
        }

        static void set_locY_8(ref object o, object v)
        {
            ((global::TankStat)o).locY = (System.Single)v;
        }

        static object get_directionRecord_9(ref object o)
        {
            return ((global::TankStat)o).directionRecord;
        }

        static StackObject* CopyToStack_directionRecord_9(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TankStat)o).directionRecord;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_directionRecord_9(ref object o, object v)
        {
            ((global::TankStat)o).directionRecord = (global::System.String)v;
        }

        static StackObject* AssignFromStack_directionRecord_9(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::System.String @directionRecord = (global::System.String)typeof(global::System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TankStat)o).directionRecord = @directionRecord;
            return ptr_of_this_method;
        }

        static object get_id_10(ref object o)
        {
            return ((global::TankStat)o).id;
        }

        static StackObject* CopyToStack_id_10(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TankStat)o).id;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_id_10(ref object o, object v)
        {
            ((global::TankStat)o).id = (global::System.String)v;
        }

        static StackObject* AssignFromStack_id_10(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::System.String @id = (global::System.String)typeof(global::System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TankStat)o).id = @id;
            return ptr_of_this_method;
        }


        /// <summary>
        /// Replaces the reflective constructor call. The interpreter has pushed the string argument
        /// and then the bool, so the bool sits on top at __esp - 1 and the string just beneath it
        /// at __esp - 2.
        /// </summary>
        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            //TankStat(System.String、System.Boolean )
            StackObject* ptr_of_this_method;
            // The result goes where the first argument was. With two arguments, __ret = __esp - 2,
            // so the new object overwrites the id slot and the stack ends one slot shorter than
            // before the call.
            StackObject* __ret = ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            // The bool is read from the slot's integer Value, and only exactly 1 counts as true;
            // any other value, including 2, reads as false.
            System.Boolean player = ptr_of_this_method->Value == 1;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            System.String id;
            id = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // The string slot holds a managed reference, so it is freed once read. The bool is
            // read only from its inline Value and is not freed.
            __intp.Free(ptr_of_this_method);


            // The constructor receives the arguments in declaration order, id then player, even
            // though they were read from the stack in reverse.
            var result_of_this_method = new global::TankStat(id, player);
            // PushObject writes the new TankStat into __ret and returns the pointer the
            // interpreter uses as its new stack top.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }


    }
}
