/*
 * Exposes the five fields of MailListResult to interpreted script code: the MailDto array list and
 * the int fields total, unclaimed, pages and page. Register must run on the AppDomain before
 * script code touches these fields, and it redirects no constructor, so only field access is
 * bound. Each field gets a boxed getter and setter plus a stack copy pair. The int fields move
 * directly through a stack slot's Value, while the array reference goes through PushObject and
 * ToObject with the managed object stack __mStack.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    unsafe class MailListResult_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Lookups see only fields declared on MailListResult itself; public, non-public,
            // static and instance ones all match.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo field;
            Type type = typeof(global::MailListResult);

            // The trailing numbers 0 to 4 keep the delegate names distinct; each field's delegates
            // are registered together, the boxed accessors first and then the stack pair.
            field = type.GetField("list", flag);
            app.RegisterCLRFieldGetter(field, get_list_0);
            app.RegisterCLRFieldSetter(field, set_list_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_list_0, AssignFromStack_list_0);
            field = type.GetField("total", flag);
            app.RegisterCLRFieldGetter(field, get_total_1);
            app.RegisterCLRFieldSetter(field, set_total_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_total_1, AssignFromStack_total_1);
            field = type.GetField("unclaimed", flag);
            app.RegisterCLRFieldGetter(field, get_unclaimed_2);
            app.RegisterCLRFieldSetter(field, set_unclaimed_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_unclaimed_2, AssignFromStack_unclaimed_2);
            field = type.GetField("pages", flag);
            app.RegisterCLRFieldGetter(field, get_pages_3);
            app.RegisterCLRFieldSetter(field, set_pages_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_pages_3, AssignFromStack_pages_3);
            field = type.GetField("page", flag);
            app.RegisterCLRFieldGetter(field, get_page_4);
            app.RegisterCLRFieldSetter(field, set_page_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_page_4, AssignFromStack_page_4);
        }

        static object get_list_0(ref object o)
        {
            return ((global::MailListResult)o).list;
        }

        /// <summary>
        /// The array is a reference, so instead of writing the slot by hand it is passed to
        /// PushObject together with __mStack, and the pointer PushObject returns is handed back.
        /// </summary>
        static StackObject* CopyToStack_list_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::MailListResult)o).list;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Casting to MailDto[] accepts null, so assigning null clears the list; an object that is
        /// not a MailDto array throws InvalidCastException.
        /// </summary>
        static void set_list_0(ref object o, object v)
        {
            ((global::MailListResult)o).list = (global::MailDto[])v;
        }

        static StackObject* AssignFromStack_list_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot is turned into an object by ToObject, which needs the domain and __mStack,
            // and passed through CheckCLRTypes for MailDto[] before the cast; the field then holds
            // that same array reference, not a copy of its elements.
            global::MailDto[] @list = (global::MailDto[])typeof(global::MailDto[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MailListResult)o).list = @list;
            return ptr_of_this_method;
        }

        static object get_total_1(ref object o)
        {
            return ((global::MailListResult)o).total;
        }

        /// <summary>
        /// Worked case: with total 37 the slot ends tagged Integer with Value 37, and the returned
        /// pointer is one slot above __ret.
        /// </summary>
        static StackObject* CopyToStack_total_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::MailListResult)o).total;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing cast: v must be a boxed int, so a boxed long or a null v throws rather than
        /// converting.
        /// </summary>
        static void set_total_1(ref object o, object v)
        {
            ((global::MailListResult)o).total = (int)v;
        }

        static StackObject* AssignFromStack_total_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The int is taken straight from Value, so the slot must already hold an Integer for
            // the stored total to mean anything.
            int @total = ptr_of_this_method->Value;
            ((global::MailListResult)o).total = @total;
            return ptr_of_this_method;
        }

        static object get_unclaimed_2(ref object o)
        {
            return ((global::MailListResult)o).unclaimed;
        }

        /// <summary>
        /// Same slot layout as total: tag Integer, store the count, return the next slot.
        /// </summary>
        static StackObject* CopyToStack_unclaimed_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::MailListResult)o).unclaimed;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// v must be a boxed int; any other boxed numeric type throws InvalidCastException.
        /// </summary>
        static void set_unclaimed_2(ref object o, object v)
        {
            ((global::MailListResult)o).unclaimed = (int)v;
        }

        static StackObject* AssignFromStack_unclaimed_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Reads the slot's Value as the new count and returns the pointer unchanged, without
            // popping.
            int @unclaimed = ptr_of_this_method->Value;
            ((global::MailListResult)o).unclaimed = @unclaimed;
            return ptr_of_this_method;
        }

        static object get_pages_3(ref object o)
        {
            return ((global::MailListResult)o).pages;
        }

        /// <summary>
        /// pages follows the int pattern: for pages 4 the slot gets Integer and Value 4, and __ret
        /// + 1 comes back.
        /// </summary>
        static StackObject* CopyToStack_pages_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::MailListResult)o).pages;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// The unboxing cast requires a boxed int in v.
        /// </summary>
        static void set_pages_3(ref object o, object v)
        {
            ((global::MailListResult)o).pages = (int)v;
        }

        static StackObject* AssignFromStack_pages_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot's Value becomes pages directly; the returned pointer is the slot that was
            // passed in.
            int @pages = ptr_of_this_method->Value;
            ((global::MailListResult)o).pages = @pages;
            return ptr_of_this_method;
        }

        static object get_page_4(ref object o)
        {
            return ((global::MailListResult)o).page;
        }

        /// <summary>
        /// page is written the same way as the other ints, one slot per value.
        /// </summary>
        static StackObject* CopyToStack_page_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
             var result_of_this_method = ((global::MailListResult)o).page;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// v must be a boxed int, otherwise the cast throws.
        /// </summary>
        static void set_page_4(ref object o, object v)
        {
            ((global::MailListResult)o).page = (int)v;
        }

        static StackObject* AssignFromStack_page_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Value is copied into page and the same slot pointer is returned, matching the other
            // int assigners in this class.
            int @page = ptr_of_this_method->Value;
            ((global::MailListResult)o).page = @page;
            return ptr_of_this_method;
        }



    }
}
