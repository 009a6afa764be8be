/*
 * Binds YierLayout's four public fields for ILRuntime so interpreted code can read and replace
 * them: the int array cells, the int width, the bool array walkable and the string mapId. Register
 * pairs each field with a boxed getter and setter and with stack copy/assign delegates. width is
 * the only field copied as an integer slot; the two arrays and the string move as object
 * references through __mStack. Because arrays are references, changing the elements of an array
 * read through these bindings changes the array the layout's field points to.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using System.Runtime.CompilerServices;
using ILRuntime.Runtime;
namespace ILRuntime.Runtime.Generated
{
    unsafe class YierLayout_Binding
    {
        /// <summary>
        /// Each field gets three registrations, in the order getter, setter, then stack binding.
        /// The name strings must match the declarations, since GetField returns null for an unknown
        /// name.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly excludes inherited fields, and Public excludes non-public ones, so only
            // public fields declared on YierLayout are found.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(global::YierLayout);
            field = type.GetField("cells", flag);
            app.RegisterCLRFieldGetter(field, get_cells_0);
            app.RegisterCLRFieldSetter(field, set_cells_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_cells_0, AssignFromStack_cells_0);
            field = type.GetField("width", flag);
            app.RegisterCLRFieldGetter(field, get_width_1);
            app.RegisterCLRFieldSetter(field, set_width_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_width_1, AssignFromStack_width_1);
            field = type.GetField("walkable", flag);
            app.RegisterCLRFieldGetter(field, get_walkable_2);
            app.RegisterCLRFieldSetter(field, set_walkable_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_walkable_2, AssignFromStack_walkable_2);
            field = type.GetField("mapId", flag);
            app.RegisterCLRFieldGetter(field, get_mapId_3);
            app.RegisterCLRFieldSetter(field, set_mapId_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_mapId_3, AssignFromStack_mapId_3);

        }

        static object get_cells_0(ref object o)
        {
            return ((global::YierLayout)o).cells;
        }

        /// <summary>
        /// The array goes onto the stack as a reference, so interpreted code indexes the very array
        /// the layout holds.
        /// </summary>
        static unsafe StackObject* CopyToStack_cells_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierLayout)o).cells;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Stores the given reference as it is; a null v clears cells, and later writes through the
        /// original array show up in the field.
        /// </summary>
        static void set_cells_0(ref object o, object v)
        {
            ((global::YierLayout)o).cells = (System.Int32[])v;
        }

        static unsafe StackObject* AssignFromStack_cells_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // ToObject rebuilds the array reference from the slot and __mStack, and CheckCLRTypes
            // checks it against Int32[] before it replaces cells.
            System.Int32[] @value = (System.Int32[])typeof(System.Int32[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::YierLayout)o).cells = (System.Int32[])@value;
            return ptr_of_this_method;
        }

        static object get_width_1(ref object o)
        {
            return ((global::YierLayout)o).width;
        }

        /// <summary>
        /// width is written into the slot itself. For example, 12 gives ObjectType Integer and
        /// Value 12, and __ret + 1 is the new top.
        /// </summary>
        static unsafe StackObject* CopyToStack_width_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierLayout)o).width;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// v must be an exactly boxed Int32; null throws NullReferenceException, and other boxed
        /// numeric types throw InvalidCastException.
        /// </summary>
        static void set_width_1(ref object o, object v)
        {
            ((global::YierLayout)o).width = (System.Int32)v;
        }

        static unsafe StackObject* AssignFromStack_width_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Value is read without checking the slot's ObjectType, so an integer must already be
            // there.
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::YierLayout)o).width = @value;
            return ptr_of_this_method;
        }

        static object get_walkable_2(ref object o)
        {
            return ((global::YierLayout)o).walkable;
        }

        static unsafe StackObject* CopyToStack_walkable_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierLayout)o).walkable;
            // walkable is pushed by reference, like cells.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_walkable_2(ref object o, object v)
        {
            ((global::YierLayout)o).walkable = (System.Boolean[])v;
        }

        static unsafe StackObject* AssignFromStack_walkable_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Checked against Boolean[], then stored as the new walkable reference; null clears
            // the field.
            System.Boolean[] @value = (System.Boolean[])typeof(System.Boolean[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::YierLayout)o).walkable = (System.Boolean[])@value;
            return ptr_of_this_method;
        }

        static object get_mapId_3(ref object o)
        {
            return ((global::YierLayout)o).mapId;
        }

        static unsafe StackObject* CopyToStack_mapId_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierLayout)o).mapId;
            // mapId travels as a string reference through __mStack, like the arrays.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_mapId_3(ref object o, object v)
        {
            ((global::YierLayout)o).mapId = (System.String)v;
        }

        static unsafe StackObject* AssignFromStack_mapId_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // CheckCLRTypes checks the rebuilt value against System.String; the pointer is then
            // returned unchanged for the caller to pop.
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::YierLayout)o).mapId = (System.String)@value;
            return ptr_of_this_method;
        }


    }
}
