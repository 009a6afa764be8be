  /*
   * Binds TorsaVia.SaveArchiveReq into an ILRuntime AppDomain so interpreted code can create the
   * request and read or write its instance fields: data, gold, level, accountId, sign and zip.
   * Register looks up each field by name and registers boxed getter and setter delegates plus a
   * stack copy/assign pair. It then redirects the parameterless constructor to Ctor_0. Every
   * accessor casts o to SaveArchiveReq, so the object passed in must be an instance of it. Int
   * fields move inline through StackObject slots, while string fields go through the managed stack
   * list.
   */
  using System;
  using ILRuntime.Runtime.Enviorment;
  using ILRuntime.Runtime.Intepreter;
  using ILRuntime.Runtime.Stack;
  using ILRuntime.Reflection;
  using ILRuntime.CLR.Utils;

  namespace ILRuntime.Runtime.Generated
  {
      unsafe partial class TorsaVia_SaveArchiveReq_Binding
      {
          /// <summary>
          /// Fields are registered first, each with the same getter, setter and stack-binding
          /// triple, and the constructor redirection comes last. Register must run on the AppDomain
          /// before interpreted code uses SaveArchiveReq.
          /// </summary>
          public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
          {
              TorsaVia.SaveArchiveReq instance_of_this_method;
              // DeclaredOnly restricts both the field and the constructor lookups to members
              // declared on SaveArchiveReq itself. A field that only exists on a base class yields
              // null from GetField.
              System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
              System.Reflection.MethodBase method;
              System.Reflection.FieldInfo field;
              Type[] args;
              Type type = typeof(TorsaVia.SaveArchiveReq);
              field = type.GetField("data", flag);
              app.RegisterCLRFieldGetter(field, get_data_0);
              app.RegisterCLRFieldSetter(field, set_data_0);
              app.RegisterCLRFieldBinding(field, CopyToStack_data_0, AssignFromStack_data_0);
              field = type.GetField("gold", flag);
              app.RegisterCLRFieldGetter(field, get_gold_1);
              app.RegisterCLRFieldSetter(field, set_gold_1);
              app.RegisterCLRFieldBinding(field, CopyToStack_gold_1, AssignFromStack_gold_1);
              field = type.GetField("level", flag);
              app.RegisterCLRFieldGetter(field, get_level_2);
              app.RegisterCLRFieldSetter(field, set_level_2);
              app.RegisterCLRFieldBinding(field, CopyToStack_level_2, AssignFromStack_level_2);
              field = type.GetField("accountId", flag);
              app.RegisterCLRFieldGetter(field, get_accountId_3);
              app.RegisterCLRFieldSetter(field, set_accountId_3);
              app.RegisterCLRFieldBinding(field, CopyToStack_accountId_3, AssignFromStack_accountId_3);
              field = type.GetField("sign", flag);
              app.RegisterCLRFieldGetter(field, get_sign_4);
              app.RegisterCLRFieldSetter(field, set_sign_4);
              app.RegisterCLRFieldBinding(field, CopyToStack_sign_4, AssignFromStack_sign_4);
              field = type.GetField("zip", flag);
              app.RegisterCLRFieldGetter(field, get_zip_5);
              app.RegisterCLRFieldSetter(field, set_zip_5);
              app.RegisterCLRFieldBinding(field, CopyToStack_zip_5, AssignFromStack_zip_5);


              // The empty Type array selects the constructor that takes no arguments. Registering
              // the redirection makes an interpreted new SaveArchiveReq() run Ctor_0 instead.
              args = new Type[]{};
              method = type.GetConstructor(flag, null, args, null);
              app.RegisterCLRMethodRedirection(method, Ctor_0);
          }


          /// <summary>
          /// These fields belong to an instance, so every accessor dereferences o. A null o throws
          /// NullReferenceException, and an object of another type throws InvalidCastException at
          /// the cast.
          /// </summary>
          static object get_data_0(ref object o)
          {
              return ((TorsaVia.SaveArchiveReq)o).data;
          }

          /// <summary>
          /// data is a string, so the reference is pushed through __mStack, and the slot after
          /// __ret is returned.
          /// </summary>
          static StackObject* CopyToStack_data_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = ((TorsaVia.SaveArchiveReq)o).data;
              return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
          }

          /// <summary>
          /// The String cast accepts null; a non-string v throws InvalidCastException.
          /// </summary>
          static void set_data_0(ref object o, object v)
          {
              ((TorsaVia.SaveArchiveReq)o).data = (System.String)v;
          }

          /// <summary>
          /// ToObject fetches the value for the slot at ptr_of_this_method, and CheckCLRTypes turns
          /// it into a System.String. The result replaces data on the instance held in o, and the
          /// pointer comes back unchanged.
          /// </summary>
          static StackObject* AssignFromStack_data_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.String @data = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
              ((TorsaVia.SaveArchiveReq)o).data = @data;
              return ptr_of_this_method;
          }

          static object get_gold_1(ref object o)
          {
              return ((TorsaVia.SaveArchiveReq)o).gold;
          }

          /// <summary>
          /// gold is held inline. The slot at __ret gets type Integer and the number, and the next
          /// slot is returned. With gold 250 and __ret at slot k, slot k holds (Integer, 250) and
          /// k+1 is returned.
          /// </summary>
          static StackObject* CopyToStack_gold_1(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = ((TorsaVia.SaveArchiveReq)o).gold;
              __ret->ObjectType = ObjectTypes.Integer;
              __ret->Value = result_of_this_method;
              return __ret + 1;
          }

          /// <summary>
          /// Unboxing with (Int32) needs a boxed int exactly, so a boxed long or short throws
          /// InvalidCastException.
          /// </summary>
          static void set_gold_1(ref object o, object v)
          {
              ((TorsaVia.SaveArchiveReq)o).gold = (System.Int32)v;
          }

          /// <summary>
          /// Reads the int payload straight from Value, with no managed-stack lookup, and writes it
          /// to the instance in o.
          /// </summary>
          static StackObject* AssignFromStack_gold_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.Int32 @gold = ptr_of_this_method->Value;
              ((TorsaVia.SaveArchiveReq)o).gold = @gold;
              return ptr_of_this_method;
          }

          /// <summary>
          /// level uses the same inline Int32 handling as gold in all four accessors.
          /// </summary>
          static object get_level_2(ref object o)
          {
              return ((TorsaVia.SaveArchiveReq)o).level;
          }

          static StackObject* CopyToStack_level_2(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = ((TorsaVia.SaveArchiveReq)o).level;
              __ret->ObjectType = ObjectTypes.Integer;
              __ret->Value = result_of_this_method;
              return __ret + 1;
          }

          static void set_level_2(ref object o, object v)
          {
              ((TorsaVia.SaveArchiveReq)o).level = (System.Int32)v;
          }

          static StackObject* AssignFromStack_level_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.Int32 @level = ptr_of_this_method->Value;
              ((TorsaVia.SaveArchiveReq)o).level = @level;
              return ptr_of_this_method;
          }

          /// <summary>
          /// accountId is a long and is unboxed with (Int64), so v must be a boxed long. A boxed
          /// int such as 42 throws InvalidCastException.
          /// </summary>
          static object get_accountId_3(ref object o)
          {
              return ((TorsaVia.SaveArchiveReq)o).accountId;
          }

          static void set_accountId_3(ref object o, object v)
          {
              ((TorsaVia.SaveArchiveReq)o).accountId = (System.Int64)v;
          }

          /// <summary>
          /// sign is a string and is handled like data: it is pushed by reference and converted
          /// through CheckCLRTypes on assignment.
          /// </summary>
          static object get_sign_4(ref object o)
          {
              return ((TorsaVia.SaveArchiveReq)o).sign;
          }

          static StackObject* CopyToStack_sign_4(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = ((TorsaVia.SaveArchiveReq)o).sign;
              return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
          }

          static void set_sign_4(ref object o, object v)
          {
              ((TorsaVia.SaveArchiveReq)o).sign = (System.String)v;
          }

          static StackObject* AssignFromStack_sign_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.String @sign = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
              ((TorsaVia.SaveArchiveReq)o).sign = @sign;
              return ptr_of_this_method;
          }

          /// <summary>
          /// zip is an Int32 and is copied inline into a slot, like gold and level.
          /// </summary>
          static object get_zip_5(ref object o)
          {
              return ((TorsaVia.SaveArchiveReq)o).zip;
          }

          static StackObject* CopyToStack_zip_5(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = ((TorsaVia.SaveArchiveReq)o).zip;
              __ret->ObjectType = ObjectTypes.Integer;
              __ret->Value = result_of_this_method;
              return __ret + 1;
          }

          /// <summary>
          /// As with gold, v must be a boxed int for the unboxing cast to succeed.
          /// </summary>
          static void set_zip_5(ref object o, object v)
          {
              ((TorsaVia.SaveArchiveReq)o).zip = (System.Int32)v;
          }

          static StackObject* AssignFromStack_zip_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.Int32 @zip = ptr_of_this_method->Value;
              ((TorsaVia.SaveArchiveReq)o).zip = @zip;
              return ptr_of_this_method;
          }


          /// <summary>
          /// Runs in place of the constructor. With no arguments on the stack, Minus(__esp, 0)
          /// leaves the return slot at the current top. The new instance is pushed there through
          /// __mStack, and the slot after it is returned.
          /// </summary>
          static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              StackObject* ptr_of_this_method;
              StackObject* __ret = ILIntepreter.Minus(__esp, 0);

              var result_of_this_method = new TorsaVia.SaveArchiveReq();

              return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
          }


      }
  }
