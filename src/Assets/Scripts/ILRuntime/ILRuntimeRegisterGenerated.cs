/*
 * Registers field access for LoginPanel, MailClaimAllReq, MailClaimResult and MailDto with an
 * ILRuntime AppDomain, so interpreted script code can read and write these fields through
 * registered delegates rather than reflection at each access. Each binding class has the same
 * shape: its static Register looks up every field once by name, then hands the AppDomain two pairs
 * of delegates per field. The getter and setter pair works on boxed objects, while the CopyToStack
 * and AssignFromStack pair moves the value directly between the field and the interpreter's
 * StackObject slots. Primitive values live inline in a slot, and references go through the managed
 * object list __mStack. MailClaimAllReq also gets a redirected parameterless constructor, and
 * MailDto gets an array factory.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds four LoginPanel fields: two UnityEngine.UI.InputField references and two GameObject
    /// references. All four are moved through the managed object list rather than stored inline in
    /// a slot.
    /// </summary>
    unsafe class LoginPanel_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits every lookup to fields declared on the bound type itself, so a
            // field inherited from a base class would not be found by these names. Public and
            // NonPublic together let private fields match as well.
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            Type type = typeof(global::LoginPanel);
            FieldInfo field;
            // Type.GetField matches the name exactly and case-sensitively, and returns null if no
            // declared field has that name. The string must therefore stay in step with the
            // field's spelling on LoginPanel.
            field = type.GetField("accountInput", flag);
            // The getter and setter registered here take the target instance as a plain object and
            // exchange the field value as a boxed object.
            app.RegisterCLRFieldGetter(field, get_accountInput_0);
            app.RegisterCLRFieldSetter(field, set_accountInput_0);
            // This pair lets the interpreter copy the field straight into, or out of, a stack slot
            // without boxing through the getter and setter.
            app.RegisterCLRFieldBinding(field, CopyToStack_accountInput_0, AssignFromStack_accountInput_0);
            field = type.GetField("passwordInput", flag);
            app.RegisterCLRFieldGetter(field, get_passwordInput_1);
            app.RegisterCLRFieldSetter(field, set_passwordInput_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_passwordInput_1, AssignFromStack_passwordInput_1);
            field = type.GetField("ServerSelectRoot", flag);
            app.RegisterCLRFieldGetter(field, get_ServerSelectRoot_2);
            app.RegisterCLRFieldSetter(field, set_ServerSelectRoot_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_ServerSelectRoot_2, AssignFromStack_ServerSelectRoot_2);
            field = type.GetField("loginRoot", flag);
            app.RegisterCLRFieldGetter(field, get_loginRoot_3);
            app.RegisterCLRFieldSetter(field, set_loginRoot_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_loginRoot_3, AssignFromStack_loginRoot_3);
        }
        /// <summary>
        /// Casting o to LoginPanel throws InvalidCastException if the interpreter hands over an
        /// instance of another type. Every accessor in this file relies on the same cast.
        /// </summary>
        static object get_accountInput_0(ref object o)
        {
            return ((global::LoginPanel)o).accountInput;
        }
        /// <summary>
        /// __ret is the first free slot of the interpreter stack. The return value is the slot
        /// after the one just written, so the caller's stack top moves up by one.
        /// </summary>
        static StackObject* CopyToStack_accountInput_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::LoginPanel)o).accountInput;
            // PushObject is used because an InputField is a reference. The slot records where the
            // object sits in __mStack instead of holding the value itself.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// A null v is stored as null. A non-null v that is not an InputField throws
        /// InvalidCastException.
        /// </summary>
        static void set_accountInput_0(ref object o, object v)
        {
            ((global::LoginPanel)o).accountInput = (UnityEngine.UI.InputField)v;
        }
        /// <summary>
        /// ptr_of_this_method points at the slot holding the new value. The method reads that slot
        /// and returns the same pointer, so it does not move the stack itself.
        /// </summary>
        static StackObject* AssignFromStack_accountInput_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // StackObject.ToObject resolves the slot back to a managed object through __mStack.
            // CheckCLRTypes then adapts the value to InputField before the cast.
            UnityEngine.UI.InputField @accountInput = (UnityEngine.UI.InputField)typeof(UnityEngine.UI.InputField).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::LoginPanel)o).accountInput = @accountInput;
            return ptr_of_this_method;
        }
        static object get_passwordInput_1(ref object o)
        {
            return ((global::LoginPanel)o).passwordInput;
        }
        /// <summary>
        /// Works the same way as CopyToStack_accountInput_0, but pushes the passwordInput
        /// reference.
        /// </summary>
        static StackObject* CopyToStack_passwordInput_1(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::LoginPanel)o).passwordInput;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_passwordInput_1(ref object o, object v)
        {
            ((global::LoginPanel)o).passwordInput = (UnityEngine.UI.InputField)v;
        }
        /// <summary>
        /// Reads the slot, adapts the value to InputField, stores it in passwordInput and returns
        /// the pointer unchanged.
        /// </summary>
        static StackObject* AssignFromStack_passwordInput_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            UnityEngine.UI.InputField @passwordInput = (UnityEngine.UI.InputField)typeof(UnityEngine.UI.InputField).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::LoginPanel)o).passwordInput = @passwordInput;
            return ptr_of_this_method;
        }
        static object get_ServerSelectRoot_2(ref object o)
        {
            return ((global::LoginPanel)o).ServerSelectRoot;
        }
        /// <summary>
        /// Pushes the ServerSelectRoot GameObject through __mStack and returns the next free slot.
        /// </summary>
        static StackObject* CopyToStack_ServerSelectRoot_2(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::LoginPanel)o).ServerSelectRoot;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_ServerSelectRoot_2(ref object o, object v)
        {
            ((global::LoginPanel)o).ServerSelectRoot = (UnityEngine.GameObject)v;
        }
        static StackObject* AssignFromStack_ServerSelectRoot_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // CheckCLRTypes is asked for GameObject here, so the value read from the slot is
            // adapted to the field's declared type before the assignment.
            UnityEngine.GameObject @ServerSelectRoot = (UnityEngine.GameObject)typeof(UnityEngine.GameObject).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::LoginPanel)o).ServerSelectRoot = @ServerSelectRoot;
            return ptr_of_this_method;
        }
        static object get_loginRoot_3(ref object o)
        {
            return ((global::LoginPanel)o).loginRoot;
        }
        /// <summary>
        /// Pushes the loginRoot reference and returns __ret plus one, like the other
        /// reference-typed CopyToStack methods.
        /// </summary>
        static StackObject* CopyToStack_loginRoot_3(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::LoginPanel)o).loginRoot;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_loginRoot_3(ref object o, object v)
        {
            ((global::LoginPanel)o).loginRoot = (UnityEngine.GameObject)v;
        }
        /// <summary>
        /// Resolves the slot into a GameObject and assigns it to loginRoot. The stack pointer is
        /// handed back unchanged.
        /// </summary>
        static StackObject* AssignFromStack_loginRoot_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            UnityEngine.GameObject @loginRoot = (UnityEngine.GameObject)typeof(UnityEngine.GameObject).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::LoginPanel)o).loginRoot = @loginRoot;
            return ptr_of_this_method;
        }
    }
    /// <summary>
    /// Binds MailClaimAllReq's two Int32 fields, page and size, and redirects its parameterless
    /// constructor so script code can create instances.
    /// </summary>
    unsafe class MailClaimAllReq_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            Type type = typeof(global::MailClaimAllReq);
            FieldInfo field;
            field = type.GetField("page", flag);
            app.RegisterCLRFieldGetter(field, get_page_0);
            app.RegisterCLRFieldSetter(field, set_page_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_page_0, AssignFromStack_page_0);
            field = type.GetField("size", flag);
            app.RegisterCLRFieldGetter(field, get_size_1);
            app.RegisterCLRFieldSetter(field, set_size_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_size_1, AssignFromStack_size_1);
            // The empty args array tells GetConstructor to look for the constructor that takes no
            // parameters.
            Type[] args;
            MethodBase method;
            args = new Type[]{};
            // The Instance flag in flag is what lets GetConstructor see instance constructors. The
            // two nulls are the binder and parameter modifiers, which are not used in this lookup.
            method = type.GetConstructor(flag, null, args, null);
            // A script-side new MailClaimAllReq() is routed to Ctor_0, which builds the object
            // natively and pushes it onto the interpreter stack.
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }
        static object get_page_0(ref object o)
        {
            return ((global::MailClaimAllReq)o).page;
        }
        /// <summary>
        /// Ints are written inline, with no __mStack entry. For example, page 3 gives a slot with
        /// ObjectType Integer and Value 3, and the method returns __ret + 1.
        /// </summary>
        static StackObject* CopyToStack_page_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MailClaimAllReq)o).page;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        /// <summary>
        /// Unboxing needs a boxed Int32 exactly. A boxed Int64 or Int16 passed as v throws
        /// InvalidCastException instead of converting.
        /// </summary>
        static void set_page_0(ref object o, object v)
        {
            ((global::MailClaimAllReq)o).page = (System.Int32)v;
        }
        static StackObject* AssignFromStack_page_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The int is taken straight from the slot's Value field, with no CheckCLRTypes step,
            // because the slot already stores the int inline.
            System.Int32 @page = ptr_of_this_method->Value;
            ((global::MailClaimAllReq)o).page = @page;
            return ptr_of_this_method;
        }
        static object get_size_1(ref object o)
        {
            return ((global::MailClaimAllReq)o).size;
        }
        /// <summary>
        /// Same inline Integer layout as CopyToStack_page_0, applied to size.
        /// </summary>
        static StackObject* CopyToStack_size_1(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MailClaimAllReq)o).size;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        static void set_size_1(ref object o, object v)
        {
            ((global::MailClaimAllReq)o).size = (System.Int32)v;
        }
        static StackObject* AssignFromStack_size_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // size is read directly from the slot's inline Value, the same way as page.
            System.Int32 @size = ptr_of_this_method->Value;
            ((global::MailClaimAllReq)o).size = @size;
            return ptr_of_this_method;
        }

        /// <summary>
        /// The redirect for the parameterless constructor. __esp is the current stack top when
        /// script code calls new on this type.
        /// </summary>
        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Minus(__esp, 0) steps back over zero arguments, so the result is written into the
            // slot at the current top and no arguments are consumed.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);
            var result_of_this_method = new global::MailClaimAllReq();
            // The new instance is a reference, so it is pushed through __mStack. The returned
            // pointer, one past __ret, becomes the new stack top.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }
    /// <summary>
    /// Binds a single field, claimed, which holds an array of MailDto. Arrays are references, so
    /// they use the same PushObject and ToObject path as other reference fields.
    /// </summary>
    unsafe class MailClaimResult_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            Type type = typeof(global::MailClaimResult);
            FieldInfo field;
            field = type.GetField("claimed", flag);
            app.RegisterCLRFieldGetter(field, get_claimed_0);
            app.RegisterCLRFieldSetter(field, set_claimed_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_claimed_0, AssignFromStack_claimed_0);
        }
        static object get_claimed_0(ref object o)
        {
            return ((global::MailClaimResult)o).claimed;
        }
        static StackObject* CopyToStack_claimed_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MailClaimResult)o).claimed;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_claimed_0(ref object o, object v)
        {
            ((global::MailClaimResult)o).claimed = (global::MailDto[])v;
        }
        /// <summary>
        /// Reads the slot as an object, adapts it to MailDto[] and assigns the array itself. A null
        /// slot value leaves claimed null.
        /// </summary>
        static StackObject* AssignFromStack_claimed_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // CheckCLRTypes is asked for the array type MailDto[], not the element type, before
            // the cast.
            global::MailDto[] @claimed = (global::MailDto[])typeof(global::MailDto[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MailClaimResult)o).claimed = @claimed;
            return ptr_of_this_method;
        }
    }
    unsafe partial class MailDto_Binding
    {
        /// <summary>
        /// Registers six MailDto fields: one Boolean, one Int64 and four strings. It also registers
        /// an array factory for the type.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            Type type = typeof(global::MailDto);
            FieldInfo field;
            field = type.GetField("claimed", flag);
            app.RegisterCLRFieldGetter(field, get_claimed_0);
            app.RegisterCLRFieldSetter(field, set_claimed_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_claimed_0, AssignFromStack_claimed_0);
            // The stack-binding delegates named for id have no bodies in the code shown here. Only
            // get_id_1 and set_id_1 appear below.
            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_1);
            app.RegisterCLRFieldSetter(field, set_id_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_1, AssignFromStack_id_1);
            field = type.GetField("rewardJson", flag);
            app.RegisterCLRFieldGetter(field, get_rewardJson_2);
            app.RegisterCLRFieldSetter(field, set_rewardJson_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_rewardJson_2, AssignFromStack_rewardJson_2);
            field = type.GetField("title", flag);
            app.RegisterCLRFieldGetter(field, get_title_3);
            app.RegisterCLRFieldSetter(field, set_title_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_title_3, AssignFromStack_title_3);
            field = type.GetField("rewardText", flag);
            app.RegisterCLRFieldGetter(field, get_rewardText_4);
            app.RegisterCLRFieldSetter(field, set_rewardText_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_rewardText_4, AssignFromStack_rewardText_4);
            field = type.GetField("createdAt", flag);
            app.RegisterCLRFieldGetter(field, get_createdAt_5);
            app.RegisterCLRFieldSetter(field, set_createdAt_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_createdAt_5, AssignFromStack_createdAt_5);


            // Lets the interpreter create a MailDto array of length s. For example, s = 5 yields
            // an array of five null elements. A negative s throws OverflowException from the array
            // creation.
            app.RegisterCLRCreateArrayInstance(type, s => new global::MailDto[s]);
        }
        static object get_claimed_0(ref object o)
        {
            return ((global::MailDto)o).claimed;
        }
        /// <summary>
        /// A bool has no slot type of its own here, so it is written as an Integer: true becomes
        /// Value 1 and false becomes 0. The method returns the next slot.
        /// </summary>
        static StackObject* CopyToStack_claimed_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MailDto)o).claimed;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        /// <summary>
        /// v must be a boxed Boolean. A boxed int such as 1 throws InvalidCastException rather than
        /// becoming true.
        /// </summary>
        static void set_claimed_0(ref object o, object v)
        {
            ((global::MailDto)o).claimed = (System.Boolean)v;
        }
        static StackObject* AssignFromStack_claimed_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Only a Value of exactly 1 reads back as true. A slot holding 2, or -1, assigns
            // false.
            System.Boolean @claimed = ptr_of_this_method->Value == 1;
            ((global::MailDto)o).claimed = @claimed;
            return ptr_of_this_method;
        }
        /// <summary>
        /// id is an Int64, so the getter returns it boxed as a long.
        /// </summary>
        static object get_id_1(ref object o)
        {
            return ((global::MailDto)o).id;
        }
        /// <summary>
        /// The unboxing cast accepts only a boxed Int64. A boxed Int32 id throws
        /// InvalidCastException.
        /// </summary>
        static void set_id_1(ref object o, object v)
        {
            ((global::MailDto)o).id = (System.Int64)v;
        }
        static object get_rewardJson_2(ref object o)
        {
            return ((global::MailDto)o).rewardJson;
        }
        /// <summary>
        /// rewardJson is a string reference, so it goes through __mStack. A null string is pushed
        /// as a null reference.
        /// </summary>
        static StackObject* CopyToStack_rewardJson_2(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MailDto)o).rewardJson;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_rewardJson_2(ref object o, object v)
        {
            ((global::MailDto)o).rewardJson = (System.String)v;
        }
        /// <summary>
        /// rewardJson is kept exactly as given. Nothing here parses or validates the JSON text.
        /// </summary>
        static StackObject* AssignFromStack_rewardJson_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @rewardJson = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MailDto)o).rewardJson = @rewardJson;
            return ptr_of_this_method;
        }
        static object get_title_3(ref object o)
        {
            return ((global::MailDto)o).title;
        }
        /// <summary>
        /// Pushes title as an object reference and returns the next free slot.
        /// </summary>
        static StackObject* CopyToStack_title_3(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MailDto)o).title;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_title_3(ref object o, object v)
        {
            ((global::MailDto)o).title = (System.String)v;
        }
        /// <summary>
        /// Resolves the slot to an object, adapts it to String and stores it in title. The pointer
        /// is returned unchanged.
        /// </summary>
        static StackObject* AssignFromStack_title_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @title = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MailDto)o).title = @title;
            return ptr_of_this_method;
        }
        static object get_rewardText_4(ref object o)
        {
            return ((global::MailDto)o).rewardText;
        }
        /// <summary>
        /// Pushes rewardText through __mStack, in the same way as title and rewardJson.
        /// </summary>
        static StackObject* CopyToStack_rewardText_4(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MailDto)o).rewardText;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_rewardText_4(ref object o, object v)
        {
            ((global::MailDto)o).rewardText = (System.String)v;
        }
        /// <summary>
        /// Adapts the slot's object to String and assigns it to rewardText.
        /// </summary>
        static StackObject* AssignFromStack_rewardText_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @rewardText = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MailDto)o).rewardText = @rewardText;
            return ptr_of_this_method;
        }
        /// <summary>
        /// createdAt is declared as a string. The binding passes the text through as-is and never
        /// converts it to a date type.
        /// </summary>
        static object get_createdAt_5(ref object o)
        {
            return ((global::MailDto)o).createdAt;
        }
        /// <summary>
        /// Pushes the createdAt string reference and advances the stack by one slot.
        /// </summary>
        static StackObject* CopyToStack_createdAt_5(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::MailDto)o).createdAt;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_createdAt_5(ref object o, object v)
        {
            ((global::MailDto)o).createdAt = (System.String)v;
        }
        /// <summary>
        /// Resolves the slot to a String and stores it in createdAt unchanged. No date parsing
        /// happens on this path.
        /// </summary>
        static StackObject* AssignFromStack_createdAt_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @createdAt = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::MailDto)o).createdAt = @createdAt;
            return ptr_of_this_method;
        }


    }
}
