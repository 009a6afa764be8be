/*
 * Exposes the static tuning fields of BattleTuning to scripts run by the ILRuntime interpreter, so
 * interpreted code reads and writes the real native fields instead of reflecting on each access.
 * Register looks each field up by name and gives the AppDomain a boxed getter and setter for it.
 * For EnemyBattleMutate and DungeonLootStarMax it also registers a pair that moves the value
 * straight between the field and an interpreter stack slot without boxing. The accessors take
 * effect only once Register has run on the AppDomain. Every accessor ignores its object argument
 * because every bound field is reached statically.
 */
namespace ILRuntime.Runtime.Generated
{
    using System;
    using ILRuntime.CLR.Method;
    using ILRuntime.CLR.TypeSystem;
    using ILRuntime.Runtime.Intepreter;
    using ILRuntime.Runtime.Stack;

    unsafe partial class BattleTuning_Binding
    {
        /// <summary>
        /// Called with the domain to bind, and each registration ties delegates to the FieldInfo
        /// found by name. If a field in BattleTuning is renamed or removed, GetField returns null
        /// here for that name.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Public and static with DeclaredOnly, so only fields declared on BattleTuning itself
            // are found, not inherited ones. Instance is included, but every field bound below is
            // accessed statically.
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;

            Type type = typeof(global::BattleTuning);
            System.Reflection.FieldInfo field;
            field = type.GetField("EnemyBattleMutate", flag);
            app.RegisterCLRFieldGetter(field, get_EnemyBattleMutate_0);
            app.RegisterCLRFieldSetter(field, set_EnemyBattleMutate_0);
            // Registers the unboxed stack path. The interpreter can call CopyToStack to load the
            // field into a slot and AssignFromStack to store a slot into it, skipping the object
            // getter and setter above.
            app.RegisterCLRFieldBinding(field, CopyToStack_EnemyBattleMutate_0, AssignFromStack_EnemyBattleMutate_0);
            field = type.GetField("DungeonLootStarMax", flag);
            app.RegisterCLRFieldGetter(field, get_DungeonLootStarMax_1);
            app.RegisterCLRFieldSetter(field, set_DungeonLootStarMax_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_DungeonLootStarMax_1, AssignFromStack_DungeonLootStarMax_1);
            // From here on only the boxed getter and setter are registered, so each read of these
            // fields boxes a Single and each write unboxes one.
            field = type.GetField("MutateHpThresholdRatio", flag);
            app.RegisterCLRFieldGetter(field, get_MutateHpThresholdRatio_2);
            app.RegisterCLRFieldSetter(field, set_MutateHpThresholdRatio_2);
            field = type.GetField("MutateDoubleChance", flag);
            app.RegisterCLRFieldGetter(field, get_MutateDoubleChance_3);
            app.RegisterCLRFieldSetter(field, set_MutateDoubleChance_3);
            field = type.GetField("MutateSingleChance", flag);
            app.RegisterCLRFieldGetter(field, get_MutateSingleChance_4);
            app.RegisterCLRFieldSetter(field, set_MutateSingleChance_4);
            field = type.GetField("EnemyDropRateScale", flag);
            app.RegisterCLRFieldGetter(field, get_EnemyDropRateScale_5);
            app.RegisterCLRFieldSetter(field, set_EnemyDropRateScale_5);
            field = type.GetField("LegendDropRateScale", flag);
            app.RegisterCLRFieldGetter(field, get_LegendDropRateScale_6);
            app.RegisterCLRFieldSetter(field, set_LegendDropRateScale_6);
            field = type.GetField("AffixWeightShuangdan", flag);
            app.RegisterCLRFieldGetter(field, get_AffixWeightShuangdan_7);
            app.RegisterCLRFieldSetter(field, set_AffixWeightShuangdan_7);
            field = type.GetField("AffixWeightZhennv", flag);
            app.RegisterCLRFieldGetter(field, get_AffixWeightZhennv_8);
            app.RegisterCLRFieldSetter(field, set_AffixWeightZhennv_8);
            field = type.GetField("AffixWeightDongxi", flag);
            app.RegisterCLRFieldGetter(field, get_AffixWeightDongxi_9);
            app.RegisterCLRFieldSetter(field, set_AffixWeightDongxi_9);
            field = type.GetField("AffixWeightWanmei", flag);
            app.RegisterCLRFieldGetter(field, get_AffixWeightWanmei_10);
            app.RegisterCLRFieldSetter(field, set_AffixWeightWanmei_10);
            field = type.GetField("BountyNoCost", flag);
            app.RegisterCLRFieldGetter(field, get_BountyNoCost_11);
            app.RegisterCLRFieldSetter(field, set_BountyNoCost_11);
            field = type.GetField("BountyHitRate", flag);
            app.RegisterCLRFieldGetter(field, get_BountyHitRate_12);
            app.RegisterCLRFieldSetter(field, set_BountyHitRate_12);
            field = type.GetField("EnemyPowerScale", flag);
            app.RegisterCLRFieldGetter(field, get_EnemyPowerScale_13);
            app.RegisterCLRFieldSetter(field, set_EnemyPowerScale_13);
            field = type.GetField("GoldDamageScale", flag);
            app.RegisterCLRFieldGetter(field, get_GoldDamageScale_14);
            app.RegisterCLRFieldSetter(field, set_GoldDamageScale_14);
            field = type.GetField("GoldDamageCapPct", flag);
            app.RegisterCLRFieldGetter(field, get_GoldDamageCapPct_15);
            app.RegisterCLRFieldSetter(field, set_GoldDamageCapPct_15);


        }



        /// <summary>
        /// Returns the static bool boxed; o is unused since no instance is involved.
        /// </summary>
        static object get_EnemyBattleMutate_0(ref object o)
        {
            return global::BattleTuning.EnemyBattleMutate;
        }
        /// <summary>
        /// Bools travel on the interpreter stack as Integer slots holding 1 or 0. Returning __ret
        /// plus one hands back the next free slot, so the stack top moves up by one.
        /// </summary>
        static StackObject* CopyToStack_EnemyBattleMutate_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::BattleTuning.EnemyBattleMutate;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        /// <summary>
        /// Unboxing requires v to be a boxed Boolean; any other boxed type throws
        /// InvalidCastException.
        /// </summary>
        static void set_EnemyBattleMutate_0(ref object o, object v)
        {
            global::BattleTuning.EnemyBattleMutate = (System.Boolean)v;
        }
        /// <summary>
        /// Reads the slot's Value, and only 1 becomes true, so 0 and every other integer store
        /// false. Returns the slot pointer unchanged.
        /// </summary>
        static StackObject* AssignFromStack_EnemyBattleMutate_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::BattleTuning.EnemyBattleMutate = ptr_of_this_method->Value == 1;
            return ptr_of_this_method;
        }
        static object get_DungeonLootStarMax_1(ref object o)
        {
            // Boxes the value as Int32, the same type set_DungeonLootStarMax_1 unboxes, so a value
            // read here can be written back as is.
            return (System.Int32)global::BattleTuning.DungeonLootStarMax;
        }
        static StackObject* CopyToStack_DungeonLootStarMax_1(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            // The int goes directly into Value. For example, a field of 5 gives ObjectType Integer
            // and Value 5, and the stack top advances one slot.
            var result_of_this_method = (System.Int32)global::BattleTuning.DungeonLootStarMax;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        static void set_DungeonLootStarMax_1(ref object o, object v)
        {
            // v must be a boxed Int32; a boxed long or short throws on unboxing even if its value
            // fits.
            global::BattleTuning.DungeonLootStarMax = (System.Int32)v;
        }
        static StackObject* AssignFromStack_DungeonLootStarMax_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Takes the slot's Value as is, with no range check on the stored number.
            global::BattleTuning.DungeonLootStarMax = (int)ptr_of_this_method->Value;
            return ptr_of_this_method;
        }

        /// <summary>
        /// The remaining accessors all share one shape: the getter boxes the Single, and the setter
        /// unboxes v as exactly Single.
        /// </summary>
        static object get_MutateHpThresholdRatio_2(ref object o)
        {
            return global::BattleTuning.MutateHpThresholdRatio;
        }
        static void set_MutateHpThresholdRatio_2(ref object o, object v)
        {
            // A boxed double such as 0.5 rather than 0.5f throws InvalidCastException here, so
            // callers must pass float values.
            global::BattleTuning.MutateHpThresholdRatio = (System.Single)v;
        }
        static object get_MutateDoubleChance_3(ref object o)
        {
            return global::BattleTuning.MutateDoubleChance;
        }
        static void set_MutateDoubleChance_3(ref object o, object v)
        {
            global::BattleTuning.MutateDoubleChance = (System.Single)v;
        }
        static object get_MutateSingleChance_4(ref object o)
        {
            return global::BattleTuning.MutateSingleChance;
        }
        static void set_MutateSingleChance_4(ref object o, object v)
        {
            global::BattleTuning.MutateSingleChance = (System.Single)v;
        }
        static object get_EnemyDropRateScale_5(ref object o)
        {
            return global::BattleTuning.EnemyDropRateScale;
        }
        static void set_EnemyDropRateScale_5(ref object o, object v)
        {
            global::BattleTuning.EnemyDropRateScale = (System.Single)v;
        }
        static object get_LegendDropRateScale_6(ref object o)
        {
            return global::BattleTuning.LegendDropRateScale;
        }
        static void set_LegendDropRateScale_6(ref object o, object v)
        {
            global::BattleTuning.LegendDropRateScale = (System.Single)v;
        }
        static object get_AffixWeightShuangdan_7(ref object o)
        {
            return global::BattleTuning.AffixWeightShuangdan;
        }
        static void set_AffixWeightShuangdan_7(ref object o, object v)
        {
            global::BattleTuning.AffixWeightShuangdan = (System.Single)v;
        }
        static object get_AffixWeightZhennv_8(ref object o)
        {
            return global::BattleTuning.AffixWeightZhennv;
        }
        static void set_AffixWeightZhennv_8(ref object o, object v)
        {
            global::BattleTuning.AffixWeightZhennv = (System.Single)v;
        }
        static object get_AffixWeightDongxi_9(ref object o)
        {
            return global::BattleTuning.AffixWeightDongxi;
        }
        static void set_AffixWeightDongxi_9(ref object o, object v)
        {
            global::BattleTuning.AffixWeightDongxi = (System.Single)v;
        }
        static object get_AffixWeightWanmei_10(ref object o)
        {
            return global::BattleTuning.AffixWeightWanmei;
        }
        static void set_AffixWeightWanmei_10(ref object o, object v)
        {
            global::BattleTuning.AffixWeightWanmei = (System.Single)v;
        }
        static object get_BountyNoCost_11(ref object o)
        {
            return global::BattleTuning.BountyNoCost;
        }
        static void set_BountyNoCost_11(ref object o, object v)
        {
            // Unboxed as Single like its neighbours, so a boxed bool or int passed here throws.
            global::BattleTuning.BountyNoCost = (System.Single)v;
        }
        static object get_BountyHitRate_12(ref object o)
        {
            return global::BattleTuning.BountyHitRate;
        }
        static void set_BountyHitRate_12(ref object o, object v)
        {
            global::BattleTuning.BountyHitRate = (System.Single)v;
        }
        static object get_EnemyPowerScale_13(ref object o)
        {
            return global::BattleTuning.EnemyPowerScale;
        }
        static void set_EnemyPowerScale_13(ref object o, object v)
        {
            global::BattleTuning.EnemyPowerScale = (System.Single)v;
        }
        static object get_GoldDamageScale_14(ref object o)
        {
            return global::BattleTuning.GoldDamageScale;
        }
        static void set_GoldDamageScale_14(ref object o, object v)
        {
            global::BattleTuning.GoldDamageScale = (System.Single)v;
        }
        static object get_GoldDamageCapPct_15(ref object o)
        {
            return global::BattleTuning.GoldDamageCapPct;
        }
        static void set_GoldDamageCapPct_15(ref object o, object v)
        {
            // Last binding; it is reached only through the boxed path registered in Register.
            global::BattleTuning.GoldDamageCapPct = (System.Single)v;
        }


    }
}
