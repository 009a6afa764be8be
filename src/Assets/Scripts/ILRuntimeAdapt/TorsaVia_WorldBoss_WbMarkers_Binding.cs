/*
 * Lets scripts run by the ILRuntime interpreter read and write four fields of WbMarkers without
 * using reflection on each access. Register looks up each field by name and gives the runtime two
 * ways in: a boxed getter and setter, and a CopyToStack/AssignFromStack pair that moves the value
 * directly between the object and an interpreter stack slot. The int and bool fields travel as raw
 * Integer slots, while the two string fields go through the managed object list __mStack. Nothing
 * is bound until Register is called with the AppDomain.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    unsafe class TorsaVia_WorldBoss_WbMarkers_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly leaves out inherited members, so each name below must be declared on
            // WbMarkers itself. GetField returns null for a name it cannot find.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            Type torsaVia_WorldBoss_WbMarkers = typeof(global::TorsaVia.WorldBoss.WbMarkers);
            FieldInfo field;
            Type[] args;
            Type type;
            // Each field is registered three times, in the same order: boxed getter, boxed setter,
            // then the stack copy/assign pair.
            field = torsaVia_WorldBoss_WbMarkers.GetField("visible", flag);
            app.RegisterCLRFieldGetter(field, get_visible_0);
            app.RegisterCLRFieldSetter(field, set_visible_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_visible_0, AssignFromStack_visible_0);
            field = torsaVia_WorldBoss_WbMarkers.GetField("testAllDay", flag);
            app.RegisterCLRFieldGetter(field, get_testAllDay_1);
            app.RegisterCLRFieldSetter(field, set_testAllDay_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_testAllDay_1, AssignFromStack_testAllDay_1);
            field = torsaVia_WorldBoss_WbMarkers.GetField("town", flag);
            app.RegisterCLRFieldGetter(field, get_town_2);
            app.RegisterCLRFieldSetter(field, set_town_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_town_2, AssignFromStack_town_2);
            field = torsaVia_WorldBoss_WbMarkers.GetField("mapName", flag);
            app.RegisterCLRFieldGetter(field, get_mapName_3);
            app.RegisterCLRFieldSetter(field, set_mapName_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_mapName_3, AssignFromStack_mapName_3);



        }


        static object get_visible_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbMarkers)o).visible;
        }

        /// <summary>
        /// The int is written straight into the slot at __ret and tagged Integer. Returning __ret +
        /// 1 marks exactly one slot as used.
        /// </summary>
        static StackObject* CopyToStack_visible_0(ref object o, ILIntepreter __intp, StackObject* __ret, Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbMarkers)o).visible;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// This is an unboxing cast, so v must be a boxed Int32. A boxed long, or null, throws
        /// instead of converting.
        /// </summary>
        static void set_visible_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbMarkers)o).visible = (System.Int32)v;
        }

        static StackObject* AssignFromStack_visible_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The raw integer payload is read without checking ObjectType, so the slot is assumed
            // to hold an Integer.
            System.Int32 @visible = ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbMarkers)o).visible = @visible;
            // The pointer comes back unchanged because assigning a field pushes nothing.
            return ptr_of_this_method;
        }

        static object get_testAllDay_1(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbMarkers)o).testAllDay;
        }

        static StackObject* CopyToStack_testAllDay_1(ref object o, ILIntepreter __intp, StackObject* __ret, Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbMarkers)o).testAllDay;
            __ret->ObjectType = ObjectTypes.Integer;
            // A bool is stored as an integer slot: true becomes 1 and false becomes 0.
            // AssignFromStack_testAllDay_1 decodes it the same way.
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        static void set_testAllDay_1(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbMarkers)o).testAllDay = (System.Boolean)v;
        }

        static StackObject* AssignFromStack_testAllDay_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Only a value of exactly 1 maps to true. Any other value, such as 2 or -1, sets
            // false.
            System.Boolean @testAllDay = ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbMarkers)o).testAllDay = @testAllDay;
            return ptr_of_this_method;
        }

        static object get_town_2(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbMarkers)o).town;
        }

        static StackObject* CopyToStack_town_2(ref object o, ILIntepreter __intp, StackObject* __ret, Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbMarkers)o).town;
            // A string is a reference, so PushObject stores it in __mStack and the slot points to
            // it, instead of holding it in Value.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_town_2(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbMarkers)o).town = (System.String)v;
        }

        static StackObject* AssignFromStack_town_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // ToObject fetches the referenced object, CheckCLRTypes converts it to the CLR string
            // type, and the cast then accepts either a string or null.
            System.String @town = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbMarkers)o).town = @town;
            return ptr_of_this_method;
        }

        static object get_mapName_3(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbMarkers)o).mapName;
        }

        static StackObject* CopyToStack_mapName_3(ref object o, ILIntepreter __intp, StackObject* __ret, Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbMarkers)o).mapName;
            // This uses the same reference path as town: mapName goes through __mStack via
            // PushObject.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_mapName_3(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbMarkers)o).mapName = (System.String)v;
        }

        static StackObject* AssignFromStack_mapName_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The decode matches town. A null on the stack assigns null to mapName.
            System.String @mapName = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbMarkers)o).mapName = @mapName;
            return ptr_of_this_method;
        }



    }
}
