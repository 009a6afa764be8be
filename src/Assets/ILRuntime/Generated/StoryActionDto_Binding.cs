/*
 * Lets interpreted script code read, write and create StoryActionDto objects through direct
 * delegates instead of reflection on each access. Register finds every bound field and the
 * parameterless constructor by reflection once. For each field it hands the AppDomain four
 * delegates, and for the constructor it adds one redirection. The get_ and set_ handlers work on
 * boxed objects, while the CopyToStack_ and AssignFromStack_ handlers move a field's value between
 * the object and a slot on the interpreter's evaluation stack. Each handler first casts its object
 * argument to StoryActionDto, so any other type throws InvalidCastException.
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
    /// <summary>
    /// Has only static members, which are reached through the delegates that Register passes to the
    /// AppDomain.
    /// </summary>
    unsafe class StoryActionDto_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits lookups to members declared on StoryActionDto itself, so a field
            // inherited from a base class is not found. Static is absent, so only instance fields
            // and constructors match, whether public or not.
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::StoryActionDto);
            // Each string must match the field's declared name exactly, because GetField returns
            // null when nothing matches these flags.
            field = type.GetField("type", flag);
            app.RegisterCLRFieldGetter(field, get_type_0);
            app.RegisterCLRFieldSetter(field, set_type_0);
            // Besides the boxed getter and setter, each field gets a pair of handlers: one pushes
            // the value onto the interpreter stack and the other assigns the field from a stack
            // slot.
            app.RegisterCLRFieldBinding(field, CopyToStack_type_0, AssignFromStack_type_0);
            field = type.GetField("num", flag);
            app.RegisterCLRFieldGetter(field, get_num_1);
            app.RegisterCLRFieldSetter(field, set_num_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_num_1, AssignFromStack_num_1);
            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_2);
            app.RegisterCLRFieldSetter(field, set_id_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_2, AssignFromStack_id_2);
            field = type.GetField("value", flag);
            app.RegisterCLRFieldGetter(field, get_value_3);
            app.RegisterCLRFieldSetter(field, set_value_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_value_3, AssignFromStack_value_3);
            // The field is looked up by its plain name "class", while the handlers below must
            // write it as @class because class is a C# keyword.
            field = type.GetField("class", flag);
            app.RegisterCLRFieldGetter(field, get_class_4);
            app.RegisterCLRFieldSetter(field, set_class_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_class_4, AssignFromStack_class_4);
            field = type.GetField("method", flag);
            app.RegisterCLRFieldGetter(field, get_method_5);
            app.RegisterCLRFieldSetter(field, set_method_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_method_5, AssignFromStack_method_5);
            field = type.GetField("arg", flag);
            app.RegisterCLRFieldGetter(field, get_arg_6);
            app.RegisterCLRFieldSetter(field, set_arg_6);
            app.RegisterCLRFieldBinding(field, CopyToStack_arg_6, AssignFromStack_arg_6);


            // An empty Type array selects the constructor that takes no parameters.
            args = new Type[]{};
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }


        /// <summary>
        /// Returns the field as object, so the string reference comes back as stored, including
        /// null.
        /// </summary>
        static object get_type_0(ref object o)
        {
            return ((global::StoryActionDto)o).type;
        }

        /// <summary>
        /// Reads the field and pushes it at __ret, then returns the pointer that PushObject gives
        /// back as the new stack position.
        /// </summary>
        static StackObject* CopyToStack_type_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::StoryActionDto)o).type;
             return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A null v stores null, and any non-null value that is not a string throws
        /// InvalidCastException at the cast.
        /// </summary>
        static void set_type_0(ref object o, object v)
        {
            ((global::StoryActionDto)o).type = (string)v;
        }

        /// <summary>
        /// Turns the stack slot at ptr_of_this_method into a CLR object, runs it through
        /// CheckCLRTypes for System.String, and stores the result. It then returns the same pointer
        /// it was given, unmoved.
        /// </summary>
        static StackObject* AssignFromStack_type_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @type = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::StoryActionDto)o).type = @type;
            return ptr_of_this_method;
        }

        /// <summary>
        /// num is an int?, so a present value comes back boxed as an int and an empty one comes
        /// back as null.
        /// </summary>
        static object get_num_1(ref object o)
        {
            return ((global::StoryActionDto)o).num;
        }

        static StackObject* CopyToStack_num_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::StoryActionDto)o).num;
             return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Unboxing accepts null, which gives an empty int?, or a boxed int. A boxed value of
        /// another type, such as a long, throws InvalidCastException. For example, v = 5 stores 5,
        /// and v = null clears num.
        /// </summary>
        static void set_num_1(ref object o, object v)
        {
            ((global::StoryActionDto)o).num = (System.Nullable<System.Int32>)v;
        }

        static StackObject* AssignFromStack_num_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Unlike the string fields, this check passes TypeFlags.IsValueType because the
            // target, Nullable<int>, is a value type.
            System.Nullable<System.Int32> @num = (System.Nullable<System.Int32>)typeof(System.Nullable<System.Int32>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack), Extensions.TypeFlags.IsValueType);
            ((global::StoryActionDto)o).num = @num;
            return ptr_of_this_method;
        }

        /// <summary>
        /// id follows the same string pattern as type, with a null reference passed through
        /// unchanged.
        /// </summary>
        static object get_id_2(ref object o)
        {
            return ((global::StoryActionDto)o).id;
        }

        static StackObject* CopyToStack_id_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::StoryActionDto)o).id;
             return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// The same cast rule as for type applies: null or a string is accepted, and anything else
        /// throws.
        /// </summary>
        static void set_id_2(ref object o, object v)
        {
            ((global::StoryActionDto)o).id = (string)v;
        }

        static StackObject* AssignFromStack_id_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @id = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::StoryActionDto)o).id = @id;
            return ptr_of_this_method;
        }

        /// <summary>
        /// value mirrors num: a nullable int handled with the same boxing, unboxing cast and
        /// IsValueType check.
        /// </summary>
        static object get_value_3(ref object o)
        {
            return ((global::StoryActionDto)o).value;
        }

        static StackObject* CopyToStack_value_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::StoryActionDto)o).value;
             return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_value_3(ref object o, object v)
        {
            ((global::StoryActionDto)o).value = (System.Nullable<System.Int32>)v;
        }

        /// <summary>
        /// A boxed int from the stack becomes a present value, and null becomes an empty int?.
        /// </summary>
        static StackObject* AssignFromStack_value_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Nullable<System.Int32> @value = (System.Nullable<System.Int32>)typeof(System.Nullable<System.Int32>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack), Extensions.TypeFlags.IsValueType);
            ((global::StoryActionDto)o).value = @value;
            return ptr_of_this_method;
        }

        static object get_class_4(ref object o)
        {
            return ((global::StoryActionDto)o).@class;
        }

        static StackObject* CopyToStack_class_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::StoryActionDto)o).@class;
             return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_class_4(ref object o, object v)
        {
            ((global::StoryActionDto)o).@class = (string)v;
        }

        static StackObject* AssignFromStack_class_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @class = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::StoryActionDto)o).@class = @class;
            return ptr_of_this_method;
        }

        /// <summary>
        /// method is an ordinary string field here, and its name has no link to the MethodBase
        /// local in Register.
        /// </summary>
        static object get_method_5(ref object o)
        {
            return ((global::StoryActionDto)o).method;
        }

        static StackObject* CopyToStack_method_5(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::StoryActionDto)o).method;
             return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_method_5(ref object o, object v)
        {
            ((global::StoryActionDto)o).method = (string)v;
        }

        static StackObject* AssignFromStack_method_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @method = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::StoryActionDto)o).method = @method;
            return ptr_of_this_method;
        }

        /// <summary>
        /// arg is the last of the bound fields, and it uses the same string getter, setter and
        /// stack pair as the others.
        /// </summary>
        static object get_arg_6(ref object o)
        {
            return ((global::StoryActionDto)o).arg;
        }

        static StackObject* CopyToStack_arg_6(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::StoryActionDto)o).arg;
             return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_arg_6(ref object o, object v)
        {
            ((global::StoryActionDto)o).arg = (string)v;
        }

        static StackObject* AssignFromStack_arg_6(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @arg = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::StoryActionDto)o).arg = @arg;
            return ptr_of_this_method;
        }


        /// <summary>
        /// Stands in for the constructor call: it builds a StoryActionDto with its parameterless
        /// constructor and pushes the object as the result.
        /// </summary>
        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Minus steps back by the argument count. With zero arguments __ret is __esp itself,
            // so the new object is written at the current stack top.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = new global::StoryActionDto();

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
