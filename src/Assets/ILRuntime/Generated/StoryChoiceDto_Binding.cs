/*
 * Gives interpreted code access to the two instance fields of StoryChoiceDto, a list of
 * StoryActionDto and a string. Register binds each field with a boxed getter and setter plus a
 * pair of handlers that copy the value to and assign it from the interpreter stack. No constructor
 * redirection is registered here, unlike StoryActionDto and StoryDto, so only field access is
 * bound. Each handler casts its object argument to StoryChoiceDto, and any other type throws
 * InvalidCastException.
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
    unsafe class StoryChoiceDto_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Instance with DeclaredOnly matches only fields declared on StoryChoiceDto itself,
            // whether public or private.
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(global::StoryChoiceDto);
            field = type.GetField("actions", flag);
            app.RegisterCLRFieldGetter(field, get_actions_0);
            app.RegisterCLRFieldSetter(field, set_actions_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_actions_0, AssignFromStack_actions_0);
            field = type.GetField("next", flag);
            app.RegisterCLRFieldGetter(field, get_next_1);
            app.RegisterCLRFieldSetter(field, set_next_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_next_1, AssignFromStack_next_1);


        }


        /// <summary>
        /// The list is a reference type, so the getter hands back the same List instance, and
        /// changes made through it show up in the DTO.
        /// </summary>
        static object get_actions_0(ref object o)
        {
            return ((global::StoryChoiceDto)o).actions;
        }

        static StackObject* CopyToStack_actions_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::StoryChoiceDto)o).actions;
             return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Replaces the whole list reference. A null v leaves actions null, and an object that is
        /// not a List&lt;StoryActionDto&gt; throws InvalidCastException.
        /// </summary>
        static void set_actions_0(ref object o, object v)
        {
            ((global::StoryChoiceDto)o).actions = (System.Collections.Generic.List<global::StoryActionDto>)v;
        }

        static StackObject* AssignFromStack_actions_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // After CheckCLRTypes, the result is cast to List<StoryActionDto>, which fails for a
            // list of any other element type.
            System.Collections.Generic.List<global::StoryActionDto> @actions = (System.Collections.Generic.List<global::StoryActionDto>)typeof(System.Collections.Generic.List<global::StoryActionDto>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::StoryChoiceDto)o).actions = @actions;
            return ptr_of_this_method;
        }

        static object get_next_1(ref object o)
        {
            return ((global::StoryChoiceDto)o).next;
        }

        /// <summary>
        /// Pushes the next string, or null, at __ret and returns the pointer that PushObject
        /// produces.
        /// </summary>
        static StackObject* CopyToStack_next_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::StoryChoiceDto)o).next;
             return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_next_1(ref object o, object v)
        {
            ((global::StoryChoiceDto)o).next = (string)v;
        }

        /// <summary>
        /// Returns ptr_of_this_method unchanged after the store, as each AssignFromStack handler in
        /// these files does.
        /// </summary>
        static StackObject* AssignFromStack_next_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @next = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::StoryChoiceDto)o).next = @next;
            return ptr_of_this_method;
        }



    }
}
