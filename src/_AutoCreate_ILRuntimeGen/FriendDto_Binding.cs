/*
 * Lets interpreted script code read and write the fields of FriendDto natively. Register resolves
 * name, type, online and accountId. It registers a boxed getter and setter and a stack copy and
 * assign pair for each of them. Field types decide how values move: the int field type is stored
 * directly in a slot's Value, the strings name and online go through the managed object list, and
 * accountId is read and written as a long. Register has to run on the AppDomain before script code
 * uses the fields.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;
using AutoList = ILRuntime.Other.UncheckedList<object>;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class FriendDto_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            Type[] args;
            Type type = typeof(global::FriendDto);

            FieldInfo field;
            Type[] Params;
            Type arg_ret;


            // All four fields follow the same steps: GetField with the shared flags, then the
            // getter, the setter and the stack binding.
            field = type.GetField("name", flag);
            app.RegisterCLRFieldGetter(field, get_name_0);
            app.RegisterCLRFieldSetter(field, set_name_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_name_0, AssignFromStack_name_0);

            // The field named type is the int field. It has nothing to do with the local Type
            // variable of the same name.
            field = type.GetField("type", flag);
            app.RegisterCLRFieldGetter(field, get_type_1);
            app.RegisterCLRFieldSetter(field, set_type_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_type_1, AssignFromStack_type_1);

            // online is a string field, despite its name, and is bound like name.
            field = type.GetField("online", flag);
            app.RegisterCLRFieldGetter(field, get_online_2);
            app.RegisterCLRFieldSetter(field, set_online_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_online_2, AssignFromStack_online_2);

            field = type.GetField("accountId", flag);
            app.RegisterCLRFieldGetter(field, get_accountId_3);
            app.RegisterCLRFieldSetter(field, set_accountId_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_accountId_3, AssignFromStack_accountId_3);


        }



        static object get_name_0(ref object o)
        {
            return ((global::FriendDto)o).name;
        }

        /// <summary>
        /// Strings go into __mStack by PushObject, and the slot after the one written is returned.
        /// </summary>
        static StackObject* CopyToStack_name_0(ref object o, ILIntepreter __intp, StackObject* __ret, AutoList __mStack)
        {
            var result_of_this_method = ((global::FriendDto)o).name;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_name_0(ref object o, object v)
        {
            ((global::FriendDto)o).name = (System.String)v;
        }

        static StackObject* AssignFromStack_name_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, AutoList __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot value is resolved to an object and adapted to String before assignment.
            var @name = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::FriendDto)o).name = @name;
            return ptr_of_this_method;
        }

        static object get_type_1(ref object o)
        {
            return ((global::FriendDto)o).type;
        }

        /// <summary>
        /// The int sits in the slot's Value with the tag Integer, so no boxing happens and exactly
        /// one slot is used.
        /// </summary>
        static StackObject* CopyToStack_type_1(ref object o, ILIntepreter __intp, StackObject* __ret, AutoList __mStack)
        {
            var result_of_this_method = ((global::FriendDto)o).type;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Only a boxed Int32 unboxes here. A boxed long or byte throws InvalidCastException even
        /// when its value would fit.
        /// </summary>
        static void set_type_1(ref object o, object v)
        {
            ((global::FriendDto)o).type = (System.Int32)v;
        }

        static StackObject* AssignFromStack_type_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, AutoList __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot's Value is taken as the int. The pointer is returned unchanged.
            var @type = ptr_of_this_method->Value;
            ((global::FriendDto)o).type = @type;
            return ptr_of_this_method;
        }

        static object get_online_2(ref object o)
        {
            return ((global::FriendDto)o).online;
        }

        static StackObject* CopyToStack_online_2(ref object o, ILIntepreter __intp, StackObject* __ret, AutoList __mStack)
        {
            var result_of_this_method = ((global::FriendDto)o).online;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A null v clears online. Any non-string value throws.
        /// </summary>
        static void set_online_2(ref object o, object v)
        {
            ((global::FriendDto)o).online = (System.String)v;
        }

        static StackObject* AssignFromStack_online_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, AutoList __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            var @online = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::FriendDto)o).online = @online;
            return ptr_of_this_method;
        }

        /// <summary>
        /// The long is boxed for the object-based path.
        /// </summary>
        static object get_accountId_3(ref object o)
        {
            return ((global::FriendDto)o).accountId;
        }


        /// <summary>
        /// v must be a boxed Int64: a boxed int such as 5 throws InvalidCastException, while 5L
        /// unboxes.
        /// </summary>
        static void set_accountId_3(ref object o, object v)
        {
            ((global::FriendDto)o).accountId = (System.Int64)v;
        }


    }
}
