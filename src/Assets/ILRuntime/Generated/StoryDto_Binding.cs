/*
 * Binds StoryDto for interpreted code, covering its list of StoryLineDto and its string id. Each
 * field gets a boxed getter and setter plus a pair of handlers that copy the value to and assign
 * it from the stack. The parameterless constructor is also redirected, so creating a StoryDto in
 * script runs the native constructor directly. Register resolves these members once by reflection,
 * using instance flags with DeclaredOnly. Every handler casts its object argument to StoryDto
 * first.
 */
using System;
using System.Collections.Generic;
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
    unsafe class StoryDto_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::StoryDto);
            // The names "lines" and "id" must match declared instance fields exactly, because
            // inherited or static fields are excluded by the flags.
            field = type.GetField("lines", flag);
            app.RegisterCLRFieldGetter(field, get_lines_0);
            app.RegisterCLRFieldSetter(field, set_lines_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_lines_0, AssignFromStack_lines_0);
            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_1);
            app.RegisterCLRFieldSetter(field, set_id_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_1, AssignFromStack_id_1);


            // With no argument types, GetConstructor matches only a parameterless constructor,
            // whether public or not.
            args = new Type[]{};
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }


        /// <summary>
        /// Returns the stored list reference itself, so the interpreter and the DTO share one list.
        /// </summary>
        static object get_lines_0(ref object o)
        {
            return ((global::StoryDto)o).lines;
        }

        static StackObject* CopyToStack_lines_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::StoryDto)o).lines;
             return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Assigning null clears lines, and anything other than a List&lt;StoryLineDto&gt; fails
        /// the cast with InvalidCastException.
        /// </summary>
        static void set_lines_0(ref object o, object v)
        {
            ((global::StoryDto)o).lines = (System.Collections.Generic.List<global::StoryLineDto>)v;
        }

        /// <summary>
        /// Converts the stack slot, checks it against List&lt;StoryLineDto&gt;, then overwrites the
        /// field. The pointer is returned unmoved.
        /// </summary>
        static StackObject* AssignFromStack_lines_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Collections.Generic.List<global::StoryLineDto> @lines = (System.Collections.Generic.List<global::StoryLineDto>)typeof(System.Collections.Generic.List<global::StoryLineDto>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::StoryDto)o).lines = @lines;
            return ptr_of_this_method;
        }

        static object get_id_1(ref object o)
        {
            return ((global::StoryDto)o).id;
        }

        static StackObject* CopyToStack_id_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::StoryDto)o).id;
             return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Accepts null or a string, and any other type throws at the cast.
        /// </summary>
        static void set_id_1(ref object o, object v)
        {
            ((global::StoryDto)o).id = (string)v;
        }

        static StackObject* AssignFromStack_id_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @id = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::StoryDto)o).id = @id;
            return ptr_of_this_method;
        }


        /// <summary>
        /// Stands in for new StoryDto(): it builds the object natively and pushes it as the call's
        /// result.
        /// </summary>
        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // There are no arguments to pop, so Minus with 0 leaves __ret equal to __esp, and the
            // object goes at the current top.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = new global::StoryDto();

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
