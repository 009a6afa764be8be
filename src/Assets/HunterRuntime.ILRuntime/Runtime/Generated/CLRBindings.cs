/*
 * Registers native fast paths that let script code run by the ILRuntime interpreter call a set of
 * world-boss types in the host assembly without reflection. Each binding class has a Register
 * method that finds public declared members by name and exact parameter types, then hands a
 * redirect delegate to the AppDomain. Those delegates run whenever interpreted code calls the
 * matching member. Each one reads its arguments from the interpreter's evaluation stack, converts
 * them to CLR values, calls the real member and writes any result back where the consumed slots
 * began. Three settings fields also get getter, setter and direct stack copy and assign hooks, so
 * Register has to run on the AppDomain before that script code executes.
 */
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds two static panel openers, OpenWanted and OpenIntel, each taking one UnityAction
    /// callback and returning nothing.
    /// </summary>
    class TorsaVia_WorldBoss_WorldBossPicturePanel_Binding
    {
        /// <summary>
        /// Maps OpenWanted and OpenIntel to the redirects below, so the interpreter calls them
        /// directly instead of resolving the CLR methods by reflection at each call.
        /// </summary>
        public static unsafe void Register(global::ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits lookups to members declared on the type itself, so an inherited
            // member with the same name would not be matched; Static and Instance together let one
            // flag set serve both kinds of member.
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            global::System.Reflection.MethodBase method;
            System.Type[] args;
            System.Type type = typeof(global::TorsaVia.WorldBoss.WorldBossPicturePanel);
            // The argument array picks the overload whose single parameter is a UnityAction; a
            // different parameter list would not be matched by this lookup.
            args = new System.Type[]{typeof(global::UnityEngine.Events.UnityAction)};
            method = type.GetMethod("OpenWanted", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, OpenWanted_0);
            args = new System.Type[]{typeof(global::UnityEngine.Events.UnityAction)};
            method = type.GetMethod("OpenIntel", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, OpenIntel_1);
        }

        /// <summary>
        /// A static call with one argument leaves that argument in the top slot, so both the
        /// argument pointer and the return position are esp minus one. Returning __ret unchanged
        /// tells the interpreter nothing was pushed, which fits a void method.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* OpenWanted_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // The IsDelegate flag lets CheckCLRTypes turn a delegate created in script code into a
            // real UnityAction that the host method can invoke.
            global::UnityEngine.Events.UnityAction @onLoaded = (global::UnityEngine.Events.UnityAction)typeof(global::UnityEngine.Events.UnityAction).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsDelegate);
            // The value is read out before Free, because Free releases the slot's hold on the
            // object in the managed object list.
            __intp.Free(ptr_of_this_method);


            // The host method receives the converted callback; the redirect adds no logic around
            // the call.
            global::TorsaVia.WorldBoss.WorldBossPicturePanel.OpenWanted(@onLoaded);

            return __ret;
        }

        /// <summary>
        /// Same one-delegate stack layout as OpenWanted_0; only the target method differs.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* OpenIntel_1(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::UnityEngine.Events.UnityAction @onLoaded = (global::UnityEngine.Events.UnityAction)typeof(global::UnityEngine.Events.UnityAction).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsDelegate);
            __intp.Free(ptr_of_this_method);


            global::TorsaVia.WorldBoss.WorldBossPicturePanel.OpenIntel(@onLoaded);

            return __ret;
        }



    }
}
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds the static Current getter and the instance getters Live and Progress.
    /// </summary>
    class TorsaVia_WorldBoss_WorldBossPreludeNetwork_Binding
    {
        public static unsafe void Register(global::ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            global::System.Reflection.MethodBase method;
            System.Type[] args;
            System.Type type = typeof(global::TorsaVia.WorldBoss.WorldBossPreludeNetwork);
            args = new System.Type[]{};
            // Properties are looked up by their compiled accessor names, such as get_Current, with
            // an empty argument array because getters take no parameters.
            method = type.GetMethod("get_Current", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Current_0);
            args = new System.Type[]{};
            method = type.GetMethod("get_Live", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Live_1);
            args = new System.Type[]{};
            method = type.GetMethod("get_Progress", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Progress_2);
        }





        /// <summary>
        /// A static getter with no arguments consumes no slots, so __ret equals esp and the result
        /// goes into the first free slot. PushObject returns the pointer just past what it wrote,
        /// which becomes the new stack top.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* get_Current_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossPreludeNetwork.Current;

            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// An instance getter's only input is the receiver in the top slot, so __ret is esp minus
        /// one and the result overwrites the slot where the receiver was.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* get_Live_1(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // The receiver is converted to the CLR type and cast; a stack value that is not a
            // WorldBossPreludeNetwork makes the cast throw.
            global::TorsaVia.WorldBoss.WorldBossPreludeNetwork instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossPreludeNetwork)typeof(global::TorsaVia.WorldBoss.WorldBossPreludeNetwork).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.Live;
            // Booleans are stored as interpreter integers, not objects: true becomes 1 and false
            // 0. Returning __ret plus one marks exactly one slot as pushed; for example, a false
            // Live leaves a slot of type Integer holding 0.
            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        static unsafe ILRuntime.Runtime.Stack.StackObject* get_Progress_2(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::TorsaVia.WorldBoss.WorldBossPreludeNetwork instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossPreludeNetwork)typeof(global::TorsaVia.WorldBoss.WorldBossPreludeNetwork).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // Progress is pushed through PushObject, which handles the value's type itself instead
            // of the hand-written integer encoding used for Live.
            var result_of_this_method = instance_of_this_method.Progress;

            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }


    }
}
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds the static Message method, which takes a string and a UnityAction.
    /// </summary>
    class TorsaVia_WorldBoss_WorldBossPreludeScene_Binding
    {
        public static unsafe void Register(global::ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            global::System.Reflection.MethodBase method;
            System.Type[] args;
            System.Type type = typeof(global::TorsaVia.WorldBoss.WorldBossPreludeScene);
            args = new System.Type[]{typeof(System.String), typeof(global::UnityEngine.Events.UnityAction)};
            method = type.GetMethod("Message", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Message_0);
        }

        /// <summary>
        /// The last parameter is on top: onClose sits at esp minus one and content at esp minus
        /// two. __ret is esp minus two, so the void call leaves the stack as it was before both
        /// arguments were pushed.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* Message_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::UnityEngine.Events.UnityAction @onClose = (global::UnityEngine.Events.UnityAction)typeof(global::UnityEngine.Events.UnityAction).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsDelegate);
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            // The string is converted without a type flag, unlike the delegate above, which needs
            // IsDelegate.
            System.String @content = (System.String)typeof(System.String).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);


            // Arguments go back into declaration order here, although they were read from the
            // stack in reverse.
            global::TorsaVia.WorldBoss.WorldBossPreludeScene.Message(@content, @onClose);

            return __ret;
        }



    }
}
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds the static Load method and three public fields, each field with a getter, a setter and
    /// a pair of stack hooks.
    /// </summary>
    class TorsaVia_WorldBoss_WorldBossPreludeSettings_Binding
    {
        public static unsafe void Register(global::ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            global::System.Reflection.MethodBase method;
            // One FieldInfo variable is reused for each field lookup in turn.
            global::System.Reflection.FieldInfo field;
            System.Type[] args;
            System.Type type = typeof(global::TorsaVia.WorldBoss.WorldBossPreludeSettings);
            args = new System.Type[]{};
            method = type.GetMethod("Load", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Load_0);
            // The getter and setter give object-based access to the field, while
            // RegisterCLRFieldBinding adds the pair that copies the value to, and assigns it from,
            // interpreter stack slots directly.
            field = type.GetField("treasurePosition", flag);
            app.RegisterCLRFieldGetter(field, get_treasurePosition_0);
            app.RegisterCLRFieldSetter(field, set_treasurePosition_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_treasurePosition_0, AssignFromStack_treasurePosition_0);
            field = type.GetField("treasureMap", flag);
            app.RegisterCLRFieldGetter(field, get_treasureMap_1);
            app.RegisterCLRFieldSetter(field, set_treasureMap_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_treasureMap_1, AssignFromStack_treasureMap_1);
            field = type.GetField("treasureConfigured", flag);
            app.RegisterCLRFieldGetter(field, get_treasureConfigured_2);
            app.RegisterCLRFieldSetter(field, set_treasureConfigured_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_treasureConfigured_2, AssignFromStack_treasureConfigured_2);
        }

        /// <summary>
        /// Load takes no arguments, so __ret equals esp and its return value is pushed into the
        /// first free slot.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* Load_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossPreludeSettings.Load();

            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Returns the field value as object; o must hold a WorldBossPreludeSettings, or the cast
        /// throws InvalidCastException.
        /// </summary>
        static object get_treasurePosition_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasurePosition;
        }
        /// <summary>
        /// Pushes the field's current value at __ret and returns the next free slot. Interpreted
        /// code can then load the field without going through the object-returning getter.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* CopyToStack_treasurePosition_0(ref object o, ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasurePosition;
            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// Unboxes v to Vector2, so v must be a boxed Vector2 or the unboxing cast throws.
        /// </summary>
        static void set_treasurePosition_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasurePosition = (global::UnityEngine.Vector2)v;
        }
        /// <summary>
        /// Reads the new value from ptr_of_this_method and stores it on o. The same pointer is
        /// returned, and no Free is done here.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* AssignFromStack_treasurePosition_0(ref object o, ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The IsValueType flag lets CheckCLRTypes produce a CLR Vector2 from the slot before
            // the cast unboxes it.
            global::UnityEngine.Vector2 @treasurePosition = (global::UnityEngine.Vector2)typeof(global::UnityEngine.Vector2).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsValueType);
            ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasurePosition = @treasurePosition;
            return ptr_of_this_method;
        }
        /// <summary>
        /// treasureMap is a string field, so a null field comes back as null.
        /// </summary>
        static object get_treasureMap_1(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasureMap;
        }
        /// <summary>
        /// Same copy-to-stack path as treasurePosition, here pushing a string reference.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* CopyToStack_treasureMap_1(ref object o, ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasureMap;
            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// The cast to String lets null through, so a null v clears the field.
        /// </summary>
        static void set_treasureMap_1(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasureMap = (System.String)v;
        }
        static unsafe ILRuntime.Runtime.Stack.StackObject* AssignFromStack_treasureMap_1(ref object o, ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The string slot needs no type flag, unlike the Vector2 above, which uses
            // IsValueType.
            System.String @treasureMap = (System.String)typeof(System.String).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasureMap = @treasureMap;
            return ptr_of_this_method;
        }
        /// <summary>
        /// Returns the bool boxed as object.
        /// </summary>
        static object get_treasureConfigured_2(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasureConfigured;
        }
        /// <summary>
        /// The bool is written directly as an interpreter integer in one slot, 1 for true and 0 for
        /// false, instead of going through PushObject like the other two fields.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* CopyToStack_treasureConfigured_2(ref object o, ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasureConfigured;
            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        /// <summary>
        /// v must be a boxed Boolean; a boxed integer would fail the unbox.
        /// </summary>
        static void set_treasureConfigured_2(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasureConfigured = (System.Boolean)v;
        }
        static unsafe ILRuntime.Runtime.Stack.StackObject* AssignFromStack_treasureConfigured_2(ref object o, ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Decodes the integer encoding back to a bool. Only a stored 1 yields true, so 0 or
            // any other value gives false, matching the 1 or 0 written by CopyToStack.
            System.Boolean @treasureConfigured = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WorldBossPreludeSettings)o).treasureConfigured = @treasureConfigured;
            return ptr_of_this_method;
        }
    }
}
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds the State getter and the parameterless instance method Save.
    /// </summary>
    class TorsaVia_WorldBoss_WorldBossRequestJournal_Binding
    {
        public static unsafe void Register(global::ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            global::System.Reflection.MethodBase method;
            System.Type[] args;
            System.Type type = typeof(global::TorsaVia.WorldBoss.WorldBossRequestJournal);
            args = new System.Type[]{};
            method = type.GetMethod("get_State", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_State_0);
            args = new System.Type[]{};
            method = type.GetMethod("Save", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Save_1);
        }

        /// <summary>
        /// The receiver occupies the top slot, and the State value is pushed over it at esp minus
        /// one.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* get_State_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // A stack value that is not a WorldBossRequestJournal makes this cast throw before
            // State is read.
            global::TorsaVia.WorldBoss.WorldBossRequestJournal instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossRequestJournal)typeof(global::TorsaVia.WorldBoss.WorldBossRequestJournal).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.State;

            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// For this void instance call, the receiver slot is consumed and freed. __ret, one below
        /// esp, is returned untouched, so nothing is pushed.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* Save_1(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::TorsaVia.WorldBoss.WorldBossRequestJournal instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossRequestJournal)typeof(global::TorsaVia.WorldBoss.WorldBossRequestJournal).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);


            // Save runs on the converted receiver; any exception it throws passes straight out of
            // the redirect.
            instance_of_this_method.Save();

            return __ret;
        }


    }
}
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds the static factory Create, matched by an exact seven-type parameter list.
    /// </summary>
    class TorsaVia_WorldBoss_WorldBossSettlementView_Binding
    {
        public static unsafe void Register(global::ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            global::System.Reflection.MethodBase method;
            System.Type[] args;
            System.Type type = typeof(global::TorsaVia.WorldBoss.WorldBossSettlementView);
            // Two parameters share the nested Result type, so only their positions tell personal
            // and team records apart.
            args = new System.Type[]{typeof(global::UnityEngine.Transform), typeof(global::UnityEngine.Font), typeof(global::TorsaVia.WorldBoss.WorldBossSettlementView.Result), typeof(global::TorsaVia.WorldBoss.WorldBossSettlementView.Result), typeof(System.Boolean), typeof(global::System.Action), typeof(global::System.Action)};
            method = type.GetMethod("Create", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Create_0);
        }

        /// <summary>
        /// The seven arguments fill the top seven slots with the last parameter nearest the top, so
        /// __ret is esp minus seven. Each argument sits at esp minus its distance from the end,
        /// from onViewCreditsAward at 1 down to parentCanvasTrans at 7, and the created result then
        /// overwrites the parentCanvasTrans slot.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* Create_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 7);
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            global::System.Action @onViewCreditsAward = (global::System.Action)typeof(global::System.Action).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsDelegate);
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            // The second delegate sits one slot below the first because it is the second-to-last
            // parameter.
            global::System.Action @onMaaAddictionClosed = (global::System.Action)typeof(global::System.Action).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsDelegate);
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 3);
            // The bool comes straight from the integer slot, where only 1 counts as true; it is
            // read without converting through an object, and no Free follows it.
            System.Boolean @showMaaAddictionQuotesDialog = ptr_of_this_method->Value == 1;
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 4);
            // teamRecord is the fourth parameter, so it sits at esp minus four. Because both
            // records are the same type, swapping this offset with the one below would exchange
            // personal and team records without any error.
            global::TorsaVia.WorldBoss.WorldBossSettlementView.Result @teamRecord = (global::TorsaVia.WorldBoss.WorldBossSettlementView.Result)typeof(global::TorsaVia.WorldBoss.WorldBossSettlementView.Result).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 5);
            global::TorsaVia.WorldBoss.WorldBossSettlementView.Result @personalRecord = (global::TorsaVia.WorldBoss.WorldBossSettlementView.Result)typeof(global::TorsaVia.WorldBoss.WorldBossSettlementView.Result).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 6);
            // customFont is converted like the other object arguments; a value of another type
            // makes the cast throw.
            global::UnityEngine.Font @customFont = (global::UnityEngine.Font)typeof(global::UnityEngine.Font).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 7);
            global::UnityEngine.Transform @parentCanvasTrans = (global::UnityEngine.Transform)typeof(global::UnityEngine.Transform).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);


            // The call restores declaration order, and the object Create returns is pushed at
            // __ret.
            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossSettlementView.Create(@parentCanvasTrans, @customFont, @personalRecord, @teamRecord, @showMaaAddictionQuotesDialog, @onMaaAddictionClosed, @onViewCreditsAward);

            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds the static, parameterless Clear on WorldBossTreasure.
    /// </summary>
    class TorsaVia_WorldBoss_WorldBossTreasure_Binding
    {
        public static unsafe void Register(global::ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            global::System.Reflection.MethodBase method;
            System.Type[] args;
            System.Type type = typeof(global::TorsaVia.WorldBoss.WorldBossTreasure);
            args = new System.Type[]{};
            method = type.GetMethod("Clear", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Clear_0);
        }

        /// <summary>
        /// No arguments are consumed, so __ret equals esp and is returned unchanged; nothing is
        /// pushed for this void call.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* Clear_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            global::TorsaVia.WorldBoss.WorldBossTreasure.Clear();

            return __ret;
        }


    }
}
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Binds the static, parameterless Clear on WorldBossTrueBodyScene.
    /// </summary>
    class TorsaVia_WorldBoss_WorldBossTrueBodyScene_Binding
    {
        public static unsafe void Register(global::ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            global::System.Reflection.MethodBase method;
            System.Type[] args;
            System.Type type = typeof(global::TorsaVia.WorldBoss.WorldBossTrueBodyScene);
            args = new System.Type[]{};
            method = type.GetMethod("Clear", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Clear_0);
        }

        /// <summary>
        /// Same zero-argument void layout as the treasure Clear_0 above; only the target type
        /// differs.
        /// </summary>
        static unsafe ILRuntime.Runtime.Stack.StackObject* Clear_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            global::TorsaVia.WorldBoss.WorldBossTrueBodyScene.Clear();

            return __ret;
        }


    }
}
