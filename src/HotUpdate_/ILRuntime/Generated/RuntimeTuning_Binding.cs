/*
 * Exposes the static tuning fields of RuntimeTuning to scripts run by the ILRuntime interpreter,
 * so that script reads and writes of those fields go through the compiled accessors defined here.
 * Register looks up each field by name and gives the AppDomain two access paths. The first is a
 * pair of getter and setter delegates that move the value boxed as object. The second is a stack
 * binding that copies the value straight into or out of an interpreter StackObject slot. Booleans
 * travel on the stack as Integer slots holding 1 or 0, and ints travel as their raw value. Every
 * accessor ignores its ref object argument because each bound field is read and written
 * statically.
 */
using System;


using System.Reflection;

using ILRuntime.Reflection;

using ILRuntime.CLR.Method;

using ILRuntime.CLR.TypeSystem;

using ILRuntime.Runtime.Enviorment;

using ILRuntime.Runtime.Intepreter;

using ILRuntime.Runtime.Stack;

using ILRuntime.Other;



namespace ILRuntime.Runtime.Generated
{
    unsafe partial class RuntimeTuning_Binding
    {
        /// <summary>
        /// This repeats the same step for all sixteen fields: one GetField lookup, reusing the
        /// single FieldInfo variable, followed by a getter, a setter and a binding registration.
        /// Adding a field means adding that group with the next numeric suffix on each delegate
        /// name.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Public plus both Instance and Static lets GetField find the field whatever its
            // storage kind. DeclaredOnly limits the search to members declared on RuntimeTuning
            // itself, so a field inherited from a base type would not be found by these lookups.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            // The global:: prefix picks the top-level RuntimeTuning type, which matters because
            // this code sits inside the ILRuntime.Runtime.Generated namespace.
            Type type = typeof(global::RuntimeTuning);
            FieldInfo field;
            // Each name string has to match the field name exactly, because GetField returns null
            // when no declared public field has that name.
            field = type.GetField("SoloNoTimeoutEnabled", flag);

            // The getter delegate serves the boxed path, where the interpreter receives the field
            // value as an object.
            app.RegisterCLRFieldGetter(field, get_SoloNoTimeoutEnabled_0);

            // The setter delegate serves the boxed path in the other direction: it receives an
            // object and unboxes it to the field's type.
            app.RegisterCLRFieldSetter(field, set_SoloNoTimeoutEnabled_0);
            // The binding pair serves the unboxed path. CopyToStack writes the value into an
            // interpreter stack slot and AssignFromStack reads it back from one, so no object has
            // to be allocated for a value type.
            app.RegisterCLRFieldBinding(field, CopyToStack_SoloNoTimeoutEnabled_0, AssignFromStack_SoloNoTimeoutEnabled_0);
            field = type.GetField("BattleCommandTimeoutSecEnabled", flag);

            app.RegisterCLRFieldGetter(field, get_BattleCommandTimeoutSecEnabled_1);

            app.RegisterCLRFieldSetter(field, set_BattleCommandTimeoutSecEnabled_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_BattleCommandTimeoutSecEnabled_1, AssignFromStack_BattleCommandTimeoutSecEnabled_1);
            field = type.GetField("BattleCommandTimeoutSec", flag);

            app.RegisterCLRFieldGetter(field, get_BattleCommandTimeoutSec_2);

            app.RegisterCLRFieldSetter(field, set_BattleCommandTimeoutSec_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_BattleCommandTimeoutSec_2, AssignFromStack_BattleCommandTimeoutSec_2);
            field = type.GetField("AutoTakeoverStreak", flag);

            app.RegisterCLRFieldGetter(field, get_AutoTakeoverStreak_3);

            app.RegisterCLRFieldSetter(field, set_AutoTakeoverStreak_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_AutoTakeoverStreak_3, AssignFromStack_AutoTakeoverStreak_3);
            field = type.GetField("MaxLevel", flag);

            app.RegisterCLRFieldGetter(field, get_MaxLevel_4);

            app.RegisterCLRFieldSetter(field, set_MaxLevel_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_MaxLevel_4, AssignFromStack_MaxLevel_4);
            field = type.GetField("MaxLevelEnabled", flag);

            app.RegisterCLRFieldGetter(field, get_MaxLevelEnabled_5);

            app.RegisterCLRFieldSetter(field, set_MaxLevelEnabled_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_MaxLevelEnabled_5, AssignFromStack_MaxLevelEnabled_5);
            field = type.GetField("LianzhanDailyLimit", flag);

            app.RegisterCLRFieldGetter(field, get_LianzhanDailyLimit_6);

            app.RegisterCLRFieldSetter(field, set_LianzhanDailyLimit_6);
            app.RegisterCLRFieldBinding(field, CopyToStack_LianzhanDailyLimit_6, AssignFromStack_LianzhanDailyLimit_6);
            field = type.GetField("LegendChallengeDailyLimit", flag);

            app.RegisterCLRFieldGetter(field, get_LegendChallengeDailyLimit_7);

            app.RegisterCLRFieldSetter(field, set_LegendChallengeDailyLimit_7);
            app.RegisterCLRFieldBinding(field, CopyToStack_LegendChallengeDailyLimit_7, AssignFromStack_LegendChallengeDailyLimit_7);
            field = type.GetField("CatchUpEnabled", flag);

            app.RegisterCLRFieldGetter(field, get_CatchUpEnabled_8);

            app.RegisterCLRFieldSetter(field, set_CatchUpEnabled_8);
            app.RegisterCLRFieldBinding(field, CopyToStack_CatchUpEnabled_8, AssignFromStack_CatchUpEnabled_8);
            field = type.GetField("QueueWarnDepth", flag);

            app.RegisterCLRFieldGetter(field, get_QueueWarnDepth_9);

            app.RegisterCLRFieldSetter(field, set_QueueWarnDepth_9);
            app.RegisterCLRFieldBinding(field, CopyToStack_QueueWarnDepth_9, AssignFromStack_QueueWarnDepth_9);
            field = type.GetField("CatchUpSpeed", flag);

            app.RegisterCLRFieldGetter(field, get_CatchUpSpeed_10);

            app.RegisterCLRFieldSetter(field, set_CatchUpSpeed_10);
            app.RegisterCLRFieldBinding(field, CopyToStack_CatchUpSpeed_10, AssignFromStack_CatchUpSpeed_10);
            field = type.GetField("LianzhanRewardLegend", flag);

            app.RegisterCLRFieldGetter(field, get_LianzhanRewardLegend_11);

            app.RegisterCLRFieldSetter(field, set_LianzhanRewardLegend_11);
            app.RegisterCLRFieldBinding(field, CopyToStack_LianzhanRewardLegend_11, AssignFromStack_LianzhanRewardLegend_11);
            field = type.GetField("GarvimexBanTeam", flag);

            app.RegisterCLRFieldGetter(field, get_GarvimexBanTeam_12);

            app.RegisterCLRFieldSetter(field, set_GarvimexBanTeam_12);
            app.RegisterCLRFieldBinding(field, CopyToStack_GarvimexBanTeam_12, AssignFromStack_GarvimexBanTeam_12);
            field = type.GetField("EncounterRateScale", flag);

            app.RegisterCLRFieldGetter(field, get_EncounterRateScale_13);

            app.RegisterCLRFieldSetter(field, set_EncounterRateScale_13);
            app.RegisterCLRFieldBinding(field, CopyToStack_EncounterRateScale_13, AssignFromStack_EncounterRateScale_13);
            field = type.GetField("EncounterRateScaleEnabled", flag);

            app.RegisterCLRFieldGetter(field, get_EncounterRateScaleEnabled_14);

            app.RegisterCLRFieldSetter(field, set_EncounterRateScaleEnabled_14);
            app.RegisterCLRFieldBinding(field, CopyToStack_EncounterRateScaleEnabled_14, AssignFromStack_EncounterRateScaleEnabled_14);
            field = type.GetField("InTeamNow", flag);

            app.RegisterCLRFieldGetter(field, get_InTeamNow_15);

            app.RegisterCLRFieldSetter(field, set_InTeamNow_15);
            app.RegisterCLRFieldBinding(field, CopyToStack_InTeamNow_15, AssignFromStack_InTeamNow_15);


        }



        /// <summary>
        /// Boxes the current bool, so each read through this path allocates an object; CopyToStack
        /// below returns the same value without boxing.
        /// </summary>
        static object get_SoloNoTimeoutEnabled_0(ref object o)
        {
            return global::RuntimeTuning.SoloNoTimeoutEnabled;
        }



        /// <summary>
        /// Writes the value into the slot at __ret and returns __ret + 1, the next free slot, which
        /// tells the interpreter that one entry was pushed. For example, true is stored as
        /// ObjectTypes.Integer with Value 1, and false with Value 0.
        /// </summary>
        static StackObject* CopyToStack_SoloNoTimeoutEnabled_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.SoloNoTimeoutEnabled;

            // Booleans are stored in Integer slots, and AssignFromStack below depends on that same
            // 1/0 encoding.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }


        /// <summary>
        /// Unboxing with (bool)v throws InvalidCastException if v holds any other boxed type and
        /// NullReferenceException if v is null. In either case the exception comes before the
        /// assignment, so the field keeps its old value.
        /// </summary>
        static void set_SoloNoTimeoutEnabled_0(ref object o, object v)
        {
            global::RuntimeTuning.SoloNoTimeoutEnabled = (bool)v;
        }

        /// <summary>
        /// Reads the slot at ptr_of_this_method and returns that same pointer, because the value is
        /// consumed where it sits rather than pushed.
        /// </summary>
        static StackObject* AssignFromStack_SoloNoTimeoutEnabled_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // Only exactly 1 reads as true. A slot holding 2 or -1 sets the field to false, unlike
            // C#'s usual rule that any nonzero value is true, so whatever fills the slot must use
            // 1 for true.
            global::RuntimeTuning.SoloNoTimeoutEnabled = ptr_of_this_method->Value == 1;

            return ptr_of_this_method;
        }





        /// <summary>
        /// BattleCommandTimeoutSecEnabled follows the bool pattern of SoloNoTimeoutEnabled: a boxed
        /// read, a 1/0 Integer slot on the stack, and only 1 counting as true.
        /// </summary>
        static object get_BattleCommandTimeoutSecEnabled_1(ref object o)
        {
            return global::RuntimeTuning.BattleCommandTimeoutSecEnabled;
        }



        static StackObject* CopyToStack_BattleCommandTimeoutSecEnabled_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.BattleCommandTimeoutSecEnabled;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }


        static void set_BattleCommandTimeoutSecEnabled_1(ref object o, object v)
        {
            global::RuntimeTuning.BattleCommandTimeoutSecEnabled = (bool)v;
        }

        static StackObject* AssignFromStack_BattleCommandTimeoutSecEnabled_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // As with the other flags, any slot value other than 1 clears this one.
            global::RuntimeTuning.BattleCommandTimeoutSecEnabled = ptr_of_this_method->Value == 1;

            return ptr_of_this_method;
        }





        /// <summary>
        /// The timeout is a float, so this boxes a Single.
        /// </summary>
        static object get_BattleCommandTimeoutSec_2(ref object o)
        {
            return global::RuntimeTuning.BattleCommandTimeoutSec;
        }


        /// <summary>
        /// (float)v needs v to hold exactly a boxed Single. A boxed double or int throws
        /// InvalidCastException even when its number would fit in a float.
        /// </summary>
        static void set_BattleCommandTimeoutSec_2(ref object o, object v)
        {
            global::RuntimeTuning.BattleCommandTimeoutSec = (float)v;
        }

        /// <summary>
        /// AutoTakeoverStreak is an int, so this getter boxes an Int32.
        /// </summary>
        static object get_AutoTakeoverStreak_3(ref object o)
        {
            return global::RuntimeTuning.AutoTakeoverStreak;
        }



        /// <summary>
        /// Int fields go into the slot's Value unchanged, with no 1/0 conversion as for the bools.
        /// For example, a streak of 3 becomes an Integer slot with Value 3.
        /// </summary>
        static StackObject* CopyToStack_AutoTakeoverStreak_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.AutoTakeoverStreak;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }


        static void set_AutoTakeoverStreak_3(ref object o, object v)
        {
            // (int)v requires v to box exactly an Int32; a boxed long or short throws
            // InvalidCastException even if its number would fit.
            global::RuntimeTuning.AutoTakeoverStreak = (int)v;
        }

        static StackObject* AssignFromStack_AutoTakeoverStreak_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // Copies the slot's Value without any range check, so a negative or zero value from a
            // script is stored as written.
            global::RuntimeTuning.AutoTakeoverStreak = ptr_of_this_method->Value;

            return ptr_of_this_method;
        }





        /// <summary>
        /// MaxLevel follows the int pattern of AutoTakeoverStreak: the getter boxes it and the
        /// stack carries it as a raw Integer value.
        /// </summary>
        static object get_MaxLevel_4(ref object o)
        {
            return global::RuntimeTuning.MaxLevel;
        }



        static StackObject* CopyToStack_MaxLevel_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.MaxLevel;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }


        static void set_MaxLevel_4(ref object o, object v)
        {
            global::RuntimeTuning.MaxLevel = (int)v;
        }

        static StackObject* AssignFromStack_MaxLevel_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // Nothing here clamps the value or consults MaxLevelEnabled; the int from the script
            // becomes MaxLevel as soon as it is assigned.
            global::RuntimeTuning.MaxLevel = ptr_of_this_method->Value;

            return ptr_of_this_method;
        }





        /// <summary>
        /// MaxLevelEnabled uses the bool encoding, so it round-trips as 1 or 0 in an Integer slot.
        /// </summary>
        static object get_MaxLevelEnabled_5(ref object o)
        {
            return global::RuntimeTuning.MaxLevelEnabled;
        }



        static StackObject* CopyToStack_MaxLevelEnabled_5(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.MaxLevelEnabled;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }


        static void set_MaxLevelEnabled_5(ref object o, object v)
        {
            global::RuntimeTuning.MaxLevelEnabled = (bool)v;
        }

        static StackObject* AssignFromStack_MaxLevelEnabled_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // A script that writes any value other than 1 turns MaxLevelEnabled off.
            global::RuntimeTuning.MaxLevelEnabled = ptr_of_this_method->Value == 1;

            return ptr_of_this_method;
        }





        /// <summary>
        /// LianzhanDailyLimit is an int and follows the same raw-value pattern as MaxLevel.
        /// </summary>
        static object get_LianzhanDailyLimit_6(ref object o)
        {
            return global::RuntimeTuning.LianzhanDailyLimit;
        }



        static StackObject* CopyToStack_LianzhanDailyLimit_6(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.LianzhanDailyLimit;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }


        static void set_LianzhanDailyLimit_6(ref object o, object v)
        {
            global::RuntimeTuning.LianzhanDailyLimit = (int)v;
        }

        static StackObject* AssignFromStack_LianzhanDailyLimit_6(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // The assignment is unchecked, so a negative limit is stored exactly as the script
            // wrote it.
            global::RuntimeTuning.LianzhanDailyLimit = ptr_of_this_method->Value;

            return ptr_of_this_method;
        }





        /// <summary>
        /// LegendChallengeDailyLimit is another int accessor set with the same raw-value encoding.
        /// </summary>
        static object get_LegendChallengeDailyLimit_7(ref object o)
        {
            return global::RuntimeTuning.LegendChallengeDailyLimit;
        }



        static StackObject* CopyToStack_LegendChallengeDailyLimit_7(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.LegendChallengeDailyLimit;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }


        static void set_LegendChallengeDailyLimit_7(ref object o, object v)
        {
            global::RuntimeTuning.LegendChallengeDailyLimit = (int)v;
        }

        static StackObject* AssignFromStack_LegendChallengeDailyLimit_7(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            global::RuntimeTuning.LegendChallengeDailyLimit = ptr_of_this_method->Value;

            return ptr_of_this_method;
        }





        /// <summary>
        /// CatchUpEnabled is a bool flag and follows the 1/0 Integer slot encoding.
        /// </summary>
        static object get_CatchUpEnabled_8(ref object o)
        {
            return global::RuntimeTuning.CatchUpEnabled;
        }



        static StackObject* CopyToStack_CatchUpEnabled_8(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.CatchUpEnabled;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }


        static void set_CatchUpEnabled_8(ref object o, object v)
        {
            global::RuntimeTuning.CatchUpEnabled = (bool)v;
        }

        static StackObject* AssignFromStack_CatchUpEnabled_8(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // Only a slot value of exactly 1 enables catch-up; every other value disables it.
            global::RuntimeTuning.CatchUpEnabled = ptr_of_this_method->Value == 1;

            return ptr_of_this_method;
        }





        /// <summary>
        /// QueueWarnDepth is an int, copied to and from the stack unchanged.
        /// </summary>
        static object get_QueueWarnDepth_9(ref object o)
        {
            return global::RuntimeTuning.QueueWarnDepth;
        }



        static StackObject* CopyToStack_QueueWarnDepth_9(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.QueueWarnDepth;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }


        static void set_QueueWarnDepth_9(ref object o, object v)
        {
            global::RuntimeTuning.QueueWarnDepth = (int)v;
        }

        static StackObject* AssignFromStack_QueueWarnDepth_9(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            global::RuntimeTuning.QueueWarnDepth = ptr_of_this_method->Value;

            return ptr_of_this_method;
        }

        /// <summary>
        /// CatchUpSpeed is a float, so this getter boxes a Single.
        /// </summary>
        static object get_CatchUpSpeed_10(ref object o)
        {
            return global::RuntimeTuning.CatchUpSpeed;
        }


        /// <summary>
        /// As with the other float fields, unboxing fails unless v holds exactly a boxed Single.
        /// </summary>
        static void set_CatchUpSpeed_10(ref object o, object v)
        {
            global::RuntimeTuning.CatchUpSpeed = (float)v;
        }

        /// <summary>
        /// LianzhanRewardLegend is declared as an int, not a bool, so its slot carries the raw
        /// number rather than a 1/0 flag.
        /// </summary>
        static object get_LianzhanRewardLegend_11(ref object o)
        {
            return global::RuntimeTuning.LianzhanRewardLegend;
        }



        static StackObject* CopyToStack_LianzhanRewardLegend_11(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.LianzhanRewardLegend;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }


        static void set_LianzhanRewardLegend_11(ref object o, object v)
        {
            global::RuntimeTuning.LianzhanRewardLegend = (int)v;
        }

        static StackObject* AssignFromStack_LianzhanRewardLegend_11(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            global::RuntimeTuning.LianzhanRewardLegend = ptr_of_this_method->Value;

            return ptr_of_this_method;
        }





        /// <summary>
        /// GarvimexBanTeam is a bool and uses the 1/0 slot encoding.
        /// </summary>
        static object get_GarvimexBanTeam_12(ref object o)
        {
            return global::RuntimeTuning.GarvimexBanTeam;
        }



        static StackObject* CopyToStack_GarvimexBanTeam_12(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.GarvimexBanTeam;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }


        static void set_GarvimexBanTeam_12(ref object o, object v)
        {
            global::RuntimeTuning.GarvimexBanTeam = (bool)v;
        }

        static StackObject* AssignFromStack_GarvimexBanTeam_12(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            global::RuntimeTuning.GarvimexBanTeam = ptr_of_this_method->Value == 1;

            return ptr_of_this_method;
        }





        /// <summary>
        /// EncounterRateScale is a float and is boxed as a Single on read.
        /// </summary>
        static object get_EncounterRateScale_13(ref object o)
        {
            return global::RuntimeTuning.EncounterRateScale;
        }


        /// <summary>
        /// Unboxing to float throws unless v holds exactly a boxed Single, so a script passing a
        /// double literal through this path fails.
        /// </summary>
        static void set_EncounterRateScale_13(ref object o, object v)
        {
            global::RuntimeTuning.EncounterRateScale = (float)v;
        }

        /// <summary>
        /// EncounterRateScaleEnabled is a bool flag; its stack form is 1 or 0.
        /// </summary>
        static object get_EncounterRateScaleEnabled_14(ref object o)
        {
            return global::RuntimeTuning.EncounterRateScaleEnabled;
        }



        static StackObject* CopyToStack_EncounterRateScaleEnabled_14(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.EncounterRateScaleEnabled;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }


        static void set_EncounterRateScaleEnabled_14(ref object o, object v)
        {
            global::RuntimeTuning.EncounterRateScaleEnabled = (bool)v;
        }

        static StackObject* AssignFromStack_EncounterRateScaleEnabled_14(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            global::RuntimeTuning.EncounterRateScaleEnabled = ptr_of_this_method->Value == 1;

            return ptr_of_this_method;
        }





        /// <summary>
        /// InTeamNow is a bool and follows the same getter, setter and stack pattern as the other
        /// flags.
        /// </summary>
        static object get_InTeamNow_15(ref object o)
        {
            return global::RuntimeTuning.InTeamNow;
        }



        static StackObject* CopyToStack_InTeamNow_15(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::RuntimeTuning.InTeamNow;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }


        static void set_InTeamNow_15(ref object o, object v)
        {
            global::RuntimeTuning.InTeamNow = (bool)v;
        }

        static StackObject* AssignFromStack_InTeamNow_15(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // Only a slot value of 1 sets InTeamNow to true; any other value sets it to false.
            global::RuntimeTuning.InTeamNow = ptr_of_this_method->Value == 1;

            return ptr_of_this_method;
        }
    }
}
