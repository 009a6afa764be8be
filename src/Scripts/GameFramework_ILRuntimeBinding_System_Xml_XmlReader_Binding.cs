/*
 * Routes interpreted calls to XmlReader.Create(TextReader, XmlReaderSettings, string) to a direct
 * host call, so ILRuntime code can build an XmlReader over a text source without reflection.
 * Register finds that one overload and installs Create_0 as its redirection.
 */
using System;
using System.Reflection;
using System.Xml;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;

namespace ILRuntime.Runtime.Generated
{
    unsafe class System_Xml_XmlReader_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::System.Xml.XmlReader);
            // Only this three-argument overload is redirected; other Create overloads called from
            // interpreted code are not covered by this registration.
            args = new Type[]{typeof(global::System.IO.TextReader), typeof(global::System.Xml.XmlReaderSettings), typeof(global::System.String)};
            method = type.GetMethod("Create", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Create_0);

        }


        static StackObject* Create_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            //XmlReader Create(TextReader input, XmlReaderSettings settings, String baseUri)
            StackObject* ptr_of_this_method;
            // The three arguments were pushed in the order input, settings, baseUri. So baseUri is
            // on top at __esp - 1, and input is lowest at __esp - 3, which also becomes the result
            // slot.
            StackObject* __ret = ILIntepreter.Minus(__esp, 3);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            System.String baseUri = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            System.Xml.XmlReaderSettings settings = (System.Xml.XmlReaderSettings)typeof(System.Xml.XmlReaderSettings).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // Each slot is freed right after its value is read, since all three arguments are
            // reference types held in __mStack.
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 3);
            System.IO.TextReader input = (System.IO.TextReader)typeof(System.IO.TextReader).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // A null settings or baseUri passes through to Create unchanged.
            var result_of_this_method = global::System.Xml.XmlReader.Create(input, settings, baseUri);

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
