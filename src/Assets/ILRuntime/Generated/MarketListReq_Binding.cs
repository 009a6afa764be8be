/*
 * Gives the ILRuntime interpreter direct access to the five instance fields of MarketListReq and
 * to its parameterless constructor. Register binds each field by name with a boxed getter and
 * setter plus a CopyToStack/AssignFromStack pair, then redirects the constructor to Ctor_0. The
 * four int fields move as raw values in a stack slot, and keyword, a string, moves through the
 * managed object list __mStack. Interpreted code that creates or fills a MarketListReq goes
 * through these methods once Register has run on the AppDomain.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
namespace ILRuntime.Runtime.Generated
{
    unsafe class MarketListReq_Binding
    {
        /// <summary>
        /// Field lookups match exact names, and GetField returns null for a field that is not
        /// declared directly on MarketListReq.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // The same flags serve the field lookups and the constructor lookup below, so a
            // non-public parameterless constructor would also be found.
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::MarketListReq);

            field = type.GetField("page", flag);
            app.RegisterCLRFieldGetter(field, get_page_0);
            app.RegisterCLRFieldSetter(field, set_page_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_page_0, AssignFromStack_page_0);
            field = type.GetField("size", flag);
            app.RegisterCLRFieldGetter(field, get_size_1);
            app.RegisterCLRFieldSetter(field, set_size_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_size_1, AssignFromStack_size_1);
            field = type.GetField("filter", flag);
            app.RegisterCLRFieldGetter(field, get_filter_2);
            app.RegisterCLRFieldSetter(field, set_filter_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_filter_2, AssignFromStack_filter_2);
            field = type.GetField("keyword", flag);
            app.RegisterCLRFieldGetter(field, get_keyword_3);
            app.RegisterCLRFieldSetter(field, set_keyword_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_keyword_3, AssignFromStack_keyword_3);
            field = type.GetField("category", flag);
            app.RegisterCLRFieldGetter(field, get_category_4);
            app.RegisterCLRFieldSetter(field, set_category_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_category_4, AssignFromStack_category_4);

            // An empty argument array selects the parameterless constructor. Redirecting it means
            // new MarketListReq() in interpreted code runs Ctor_0 instead of a reflective call.
            args = new Type[] { };
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }

        static object get_page_0(ref object o)
        {
            return ((global::MarketListReq)o).page;
        }

        /// <summary>
        /// page goes into the slot tagged Integer, and the next slot is returned: slot k in, k + 1
        /// out.
        /// </summary>
        static StackObject* CopyToStack_page_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketListReq)o).page;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// v must be a boxed Int32. Any other boxed numeric type throws InvalidCastException, and
        /// null throws NullReferenceException.
        /// </summary>
        static void set_page_0(ref object o, object v)
        {
            ((global::MarketListReq)o).page = (int)v;
        }


        /// <summary>
        /// Copies the int already in the slot into page and returns the same pointer, leaving the
        /// stack position to the caller.
        /// </summary>
        static StackObject* AssignFromStack_page_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::MarketListReq)o).page = value;
            return ptr_of_this_method;
        }



        static object get_size_1(ref object o)
        {
            return ((global::MarketListReq)o).size;
        }

        /// <summary>
        /// size is copied as given; this binding applies no range check, so 0 or a negative value
        /// reaches the object unchanged.
        /// </summary>
        static StackObject* CopyToStack_size_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketListReq)o).size;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_size_1(ref object o, object v)
        {
            ((global::MarketListReq)o).size = (int)v;
        }


        static StackObject* AssignFromStack_size_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::MarketListReq)o).size = value;
            return ptr_of_this_method;
        }



        static object get_filter_2(ref object o)
        {
            return ((global::MarketListReq)o).filter;
        }

        /// <summary>
        /// filter is a plain int here and travels in the slot like page and size.
        /// </summary>
        static StackObject* CopyToStack_filter_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketListReq)o).filter;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_filter_2(ref object o, object v)
        {
            ((global::MarketListReq)o).filter = (int)v;
        }


        static StackObject* AssignFromStack_filter_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::MarketListReq)o).filter = value;
            return ptr_of_this_method;
        }



        static object get_keyword_3(ref object o)
        {
            return ((global::MarketListReq)o).keyword;
        }

        /// <summary>
        /// keyword is the only string field, so it is pushed through __mStack because the slot
        /// cannot hold the reference itself.
        /// </summary>
        static StackObject* CopyToStack_keyword_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketListReq)o).keyword;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A null v clears keyword, while a non-string object throws InvalidCastException.
        /// </summary>
        static void set_keyword_3(ref object o, object v)
        {
            ((global::MarketListReq)o).keyword = (System.String)v;
        }


        static StackObject* AssignFromStack_keyword_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // ToObject resolves the slot through __mStack, then CheckCLRTypes converts the result
            // to String for the cast.
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MarketListReq)o).keyword = value;
            return ptr_of_this_method;
        }



        static object get_category_4(ref object o)
        {
            return ((global::MarketListReq)o).category;
        }

        static StackObject* CopyToStack_category_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MarketListReq)o).category;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_category_4(ref object o, object v)
        {
            ((global::MarketListReq)o).category = (int)v;
        }


        static StackObject* AssignFromStack_category_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Integer slots store the number in Value, so category is read without boxing.
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::MarketListReq)o).category = value;
            return ptr_of_this_method;
        }


        /// <summary>
        /// Builds the object for a redirected new MarketListReq() and pushes it as the call's
        /// result.
        /// </summary>
        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The constructor takes zero arguments, so nothing is popped and the result goes to
            // the current top slot __esp itself.
            StackObject* __ret = __esp - 0;
            var result_of_this_method = new global::MarketListReq();
            // The new instance is a reference, so it is placed in __mStack and the advanced
            // pointer is returned to the interpreter.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }
}
