/*
 * Lets interpreted ILRuntime code read and write public fields of four host types in
 * TorsaVia.WorldBoss, and construct one of them, without going through reflection on each access.
 * Each Register method looks every field up by name once, then gives the AppDomain two pairs of
 * handlers: a boxed getter and setter working on plain objects, and a copy and assign pair working
 * directly on interpreter stack slots. Bool fields travel on the stack as an Integer slot holding
 * 1 or 0. Fields of other types go through the managed object list with PushObject and ToObject.
 * The handlers apply only once Register has been called on the domain.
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
    /// <summary>
    /// Binds WbEpilogueResult, whose only registered field is the bool available; the suffix 0 ties
    /// its four handlers to that field.
    /// </summary>
    unsafe class TorsaVia_WorldBoss_WbEpilogueResult_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits the lookup to fields declared on the type itself, so a field
            // inherited from a base class would not be found and GetField would return null.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WbEpilogueResult);

            field = type.GetField("available", flag);
            // The getter and setter exchange boxed objects. The field binding below lets the
            // interpreter copy the value to and from a stack slot without boxing.
            app.RegisterCLRFieldGetter(field, get_available_0);
            app.RegisterCLRFieldSetter(field, set_available_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_available_0, AssignFromStack_available_0);
        }
        /// <summary>
        /// Returns the bool boxed as an object. The cast throws InvalidCastException if o is not a
        /// WbEpilogueResult.
        /// </summary>
        static object get_available_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEpilogueResult)o).available;
        }
        /// <summary>
        /// Writes the field into the slot at __ret and returns the slot after it, so exactly one
        /// slot is used.
        /// </summary>
        static StackObject* CopyToStack_available_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbEpilogueResult)o).available;
            __ret->ObjectType = ObjectTypes.Integer;
            // A bool has no slot type of its own, so true is stored as 1 and false as 0 in an
            // Integer slot.
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        /// <summary>
        /// Unboxes v with a direct cast, so v must be a boxed bool; a null v throws instead of
        /// setting false.
        /// </summary>
        static void set_available_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEpilogueResult)o).available = (System.Boolean)v;
        }
        /// <summary>
        /// Reads the new value from the slot at ptr_of_this_method and returns that same pointer,
        /// so the caller's stack position does not move.
        /// </summary>
        static StackObject* AssignFromStack_available_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Only an exact 1 counts as true. A slot holding 0 gives false, and so does any other
            // number: 2 gives false, not true.
            System.Boolean @available = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbEpilogueResult)o).available = available;
            return ptr_of_this_method;
        }


    }
    /// <summary>
    /// Binds WbEpilogue: seven bool fields numbered 0 to 6 and two WbEpilogueResult fields, normal
    /// and extra, numbered 7 and 8. The numbers follow the order of registration.
    /// </summary>
    unsafe class TorsaVia_WorldBoss_WbEpilogue_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WbEpilogue);

            // Every field needs the same three calls with handlers that share its suffix; a field
            // registered with the wrong suffix would read or write a different field.
            field = type.GetField("giftClaimed", flag);
            app.RegisterCLRFieldGetter(field, get_giftClaimed_0);
            app.RegisterCLRFieldSetter(field, set_giftClaimed_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_giftClaimed_0, AssignFromStack_giftClaimed_0);
            field = type.GetField("eligible", flag);
            app.RegisterCLRFieldGetter(field, get_eligible_1);
            app.RegisterCLRFieldSetter(field, set_eligible_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_eligible_1, AssignFromStack_eligible_1);
            field = type.GetField("letterClaimed", flag);
            app.RegisterCLRFieldGetter(field, get_letterClaimed_2);
            app.RegisterCLRFieldSetter(field, set_letterClaimed_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_letterClaimed_2, AssignFromStack_letterClaimed_2);
            field = type.GetField("letterRead", flag);
            app.RegisterCLRFieldGetter(field, get_letterRead_3);
            app.RegisterCLRFieldSetter(field, set_letterRead_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_letterRead_3, AssignFromStack_letterRead_3);
            field = type.GetField("agentTalked", flag);
            app.RegisterCLRFieldGetter(field, get_agentTalked_4);
            app.RegisterCLRFieldSetter(field, set_agentTalked_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_agentTalked_4, AssignFromStack_agentTalked_4);
            field = type.GetField("animationSeen", flag);
            app.RegisterCLRFieldGetter(field, get_animationSeen_5);
            app.RegisterCLRFieldSetter(field, set_animationSeen_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_animationSeen_5, AssignFromStack_animationSeen_5);
            field = type.GetField("localPreview", flag);
            app.RegisterCLRFieldGetter(field, get_localPreview_6);
            app.RegisterCLRFieldSetter(field, set_localPreview_6);
            app.RegisterCLRFieldBinding(field, CopyToStack_localPreview_6, AssignFromStack_localPreview_6);
            // From here on the fields hold WbEpilogueResult values, so their handlers use the
            // object path instead of the 1/0 Integer encoding.
            field = type.GetField("normal", flag);
            app.RegisterCLRFieldGetter(field, get_normal_7);
            app.RegisterCLRFieldSetter(field, set_normal_7);
            app.RegisterCLRFieldBinding(field, CopyToStack_normal_7, AssignFromStack_normal_7);
            field = type.GetField("extra", flag);
            app.RegisterCLRFieldGetter(field, get_extra_8);
            app.RegisterCLRFieldSetter(field, set_extra_8);
            app.RegisterCLRFieldBinding(field, CopyToStack_extra_8, AssignFromStack_extra_8);
        }
        static object get_giftClaimed_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEpilogue)o).giftClaimed;
        }
        static StackObject* CopyToStack_giftClaimed_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            // Same encoding as the other bool fields: giftClaimed true becomes Value 1 in an
            // Integer slot, and the returned pointer is __ret plus one.
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbEpilogue)o).giftClaimed;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        static void set_giftClaimed_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).giftClaimed = (System.Boolean)v;
        }
        static StackObject* AssignFromStack_giftClaimed_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // As with available, only a stored 1 sets the flag; any other value clears it.
            System.Boolean @giftClaimed = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).giftClaimed = giftClaimed;
            return ptr_of_this_method;
        }

        static object get_eligible_1(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEpilogue)o).eligible;
        }
        static StackObject* CopyToStack_eligible_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbEpilogue)o).eligible;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        static void set_eligible_1(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).eligible = (System.Boolean)v;
        }
        static StackObject* AssignFromStack_eligible_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Boolean @eligible = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).eligible = eligible;
            return ptr_of_this_method;
        }

        static object get_letterClaimed_2(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEpilogue)o).letterClaimed;
        }
        static StackObject* CopyToStack_letterClaimed_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbEpilogue)o).letterClaimed;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        static void set_letterClaimed_2(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).letterClaimed = (System.Boolean)v;
        }
        static StackObject* AssignFromStack_letterClaimed_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Boolean @letterClaimed = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).letterClaimed = letterClaimed;
            return ptr_of_this_method;
        }

        static object get_letterRead_3(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEpilogue)o).letterRead;
        }
        static StackObject* CopyToStack_letterRead_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbEpilogue)o).letterRead;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        static void set_letterRead_3(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).letterRead = (System.Boolean)v;
        }
        static StackObject* AssignFromStack_letterRead_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Boolean @letterRead = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).letterRead = letterRead;
            return ptr_of_this_method;
        }

        static object get_agentTalked_4(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEpilogue)o).agentTalked;
        }
        static StackObject* CopyToStack_agentTalked_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbEpilogue)o).agentTalked;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        static void set_agentTalked_4(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).agentTalked = (System.Boolean)v;
        }
        static StackObject* AssignFromStack_agentTalked_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Boolean @agentTalked = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).agentTalked = agentTalked;
            return ptr_of_this_method;
        }

        static object get_animationSeen_5(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEpilogue)o).animationSeen;
        }
        static StackObject* CopyToStack_animationSeen_5(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbEpilogue)o).animationSeen;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        static void set_animationSeen_5(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).animationSeen = (System.Boolean)v;
        }
        static StackObject* AssignFromStack_animationSeen_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Boolean @animationSeen = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).animationSeen = animationSeen;
            return ptr_of_this_method;
        }

        static object get_localPreview_6(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEpilogue)o).localPreview;
        }
        static StackObject* CopyToStack_localPreview_6(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbEpilogue)o).localPreview;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        static void set_localPreview_6(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).localPreview = (System.Boolean)v;
        }
        static StackObject* AssignFromStack_localPreview_6(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Boolean @localPreview = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).localPreview = localPreview;
            return ptr_of_this_method;
        }

        static object get_normal_7(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEpilogue)o).normal;
        }
        /// <summary>
        /// Hands the WbEpilogueResult to PushObject, which stores it through __mStack and returns
        /// the next free slot, like the bool copies do.
        /// </summary>
        static StackObject* CopyToStack_normal_7(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbEpilogue)o).normal;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_normal_7(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).normal = (global::TorsaVia.WorldBoss.WbEpilogueResult)v;
        }
        static StackObject* AssignFromStack_normal_7(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // ToObject reads the slot, and may look into __mStack and the domain to find the
            // object. CheckCLRTypes turns the interpreter's value into the CLR type
            // WbEpilogueResult, and the cast then throws if the result is of another type.
            global::TorsaVia.WorldBoss.WbEpilogueResult @normal = (global::TorsaVia.WorldBoss.WbEpilogueResult)typeof(global::TorsaVia.WorldBoss.WbEpilogueResult).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).normal = normal;
            return ptr_of_this_method;
        }

        static object get_extra_8(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbEpilogue)o).extra;
        }
        static StackObject* CopyToStack_extra_8(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            // Mirrors normal: the extra value is pushed through the managed list instead of being
            // encoded in the slot.
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbEpilogue)o).extra;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_extra_8(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).extra = (global::TorsaVia.WorldBoss.WbEpilogueResult)v;
        }
        static StackObject* AssignFromStack_extra_8(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Same conversion as normal: the slot's value is resolved, checked against
            // WbEpilogueResult, and cast before it is stored in extra.
            global::TorsaVia.WorldBoss.WbEpilogueResult @extra = (global::TorsaVia.WorldBoss.WbEpilogueResult)typeof(global::TorsaVia.WorldBoss.WbEpilogueResult).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbEpilogue)o).extra = extra;
            return ptr_of_this_method;
        }


    }
    /// <summary>
    /// Binds WbException: read access to its int Code field, and a redirect for its (int, string)
    /// constructor.
    /// </summary>
    unsafe class TorsaVia_WorldBoss_WbException_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WbException);

            field = type.GetField("Code", flag);
            app.RegisterCLRFieldGetter(field, get_Code_0);
            // Only a getter and a copy handler are given. The assign handler is null and no setter
            // is registered, so interpreted writes to Code do not go through this binding.
            app.RegisterCLRFieldBinding(field, CopyToStack_Code_0, null);

            // The constructor is found by its exact parameter list, int then string.
            // GetConstructor returns null if no public instance constructor has that signature.
            args = new Type[]{typeof(System.Int32), typeof(System.String)};
            MethodBase method = type.GetConstructor(flag, null, args, null);
            // When interpreted code calls that constructor, the interpreter runs Ctor_0 in its
            // place.
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }
        /// <summary>
        /// Returns Code boxed as an int; like the other getters, it throws InvalidCastException
        /// when o is not a WbException.
        /// </summary>
        static object get_Code_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbException)o).Code;
        }
        static StackObject* CopyToStack_Code_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            // An int fits the slot directly, so Code is stored as it is, with no 1/0 mapping. A
            // Code of 404 is stored as Value 404.
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbException)o).Code;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }



        /// <summary>
        /// Arguments sit on the stack in declaration order, with the last one on top: code is at
        /// __esp minus 2 and reason at __esp minus 1. The result is written over the first
        /// argument's slot.
        /// </summary>
        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // The result goes in the lowest argument slot, so two arguments are consumed and one
            // result remains.
            StackObject* __ret = ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            // The string is resolved from its slot and checked against System.String before the
            // cast.
            System.String @reason = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // The reason slot is released once its string has been read, because the result is
            // written one slot below and the top slot is not reused.
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            // The int argument is read straight from the slot's Value field, so it needs no
            // conversion.
            System.Int32 @code = ptr_of_this_method->Value;

            var result_of_this_method = new global::TorsaVia.WorldBoss.WbException(code, reason);
            // Example: with __esp ten slots past the frame base, code is at 8 and reason at 9. The
            // new exception is written at 8, and the returned pointer is 9, one slot lower than
            // __esp was.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }


    }
    /// <summary>
    /// Binds WbJournalState: two fields of type WbPendingMutation, testAction numbered 0 and chest
    /// numbered 1, both handled as objects.
    /// </summary>
    unsafe class TorsaVia_WorldBoss_WbJournalState_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WbJournalState);

            field = type.GetField("testAction", flag);
            app.RegisterCLRFieldGetter(field, get_testAction_0);
            app.RegisterCLRFieldSetter(field, set_testAction_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_testAction_0, AssignFromStack_testAction_0);
            field = type.GetField("chest", flag);
            app.RegisterCLRFieldGetter(field, get_chest_1);
            app.RegisterCLRFieldSetter(field, set_chest_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_chest_1, AssignFromStack_chest_1);
        }
        static object get_testAction_0(ref object o)
        {
            // Returns the WbPendingMutation stored in testAction as an object. The cast throws
            // when o is not a WbJournalState.
            return ((global::TorsaVia.WorldBoss.WbJournalState)o).testAction;
        }
        static StackObject* CopyToStack_testAction_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbJournalState)o).testAction;
            // Pushes testAction through __mStack and returns the next slot, the same object path
            // used for the WbEpilogueResult fields.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_testAction_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbJournalState)o).testAction = (global::TorsaVia.WorldBoss.WbPendingMutation)v;
        }
        static StackObject* AssignFromStack_testAction_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot's value is resolved through ToObject and checked against WbPendingMutation,
            // so a value of another type throws at the cast instead of being stored.
            global::TorsaVia.WorldBoss.WbPendingMutation @testAction = (global::TorsaVia.WorldBoss.WbPendingMutation)typeof(global::TorsaVia.WorldBoss.WbPendingMutation).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbJournalState)o).testAction = testAction;
            return ptr_of_this_method;
        }

        static object get_chest_1(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbJournalState)o).chest;
        }
        static StackObject* CopyToStack_chest_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbJournalState)o).chest;
            // Same object path as testAction: the chest value goes into the managed list and the
            // pointer moves up by one slot.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_chest_1(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbJournalState)o).chest = (global::TorsaVia.WorldBoss.WbPendingMutation)v;
        }
        static StackObject* AssignFromStack_chest_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Mirrors testAction: resolve, check against WbPendingMutation, cast, store. The
            // unchanged ptr_of_this_method is returned so the stack position does not move.
            global::TorsaVia.WorldBoss.WbPendingMutation @chest = (global::TorsaVia.WorldBoss.WbPendingMutation)typeof(global::TorsaVia.WorldBoss.WbPendingMutation).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbJournalState)o).chest = chest;
            return ptr_of_this_method;
        }


    }
}
