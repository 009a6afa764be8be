  /*
   * Binds TorsaVia.NetMsg into an ILRuntime AppDomain so interpreted code can construct a message
   * and access its code, data and msg fields through delegates. Register must be called on the
   * AppDomain before interpreted code uses NetMsg. For each field it registers boxed getters and
   * setters and stack copy/assign pairs, then redirects the parameterless constructor to Ctor_0.
   * The int field code travels inline in a StackObject slot, while the string fields data and msg
   * are kept in the managed stack list.
   */
  using System;
  using ILRuntime.Runtime.Enviorment;
  using ILRuntime.Runtime.Intepreter;
  using ILRuntime.Runtime.Stack;
  using ILRuntime.Reflection;
  using ILRuntime.CLR.Utils;

  namespace ILRuntime.Runtime.Generated
  {
      /// <summary>
      /// This class is not declared partial, so every binding for NetMsg must stay inside this one
      /// declaration.
      /// </summary>
      unsafe class TorsaVia_NetMsg_Binding
      {
          public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
          {
              TorsaVia.NetMsg instance_of_this_method;
              System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
              System.Reflection.MethodBase method;
              System.Reflection.FieldInfo field;
              Type[] args;
              Type type = typeof(TorsaVia.NetMsg);
              // With DeclaredOnly, GetField finds only fields declared on NetMsg itself, and a
              // name that matches nothing yields null.
              field = type.GetField("code", flag);
              app.RegisterCLRFieldGetter(field, get_code_0);
              app.RegisterCLRFieldSetter(field, set_code_0);
              app.RegisterCLRFieldBinding(field, CopyToStack_code_0, AssignFromStack_code_0);
              field = type.GetField("data", flag);
              app.RegisterCLRFieldGetter(field, get_data_1);
              app.RegisterCLRFieldSetter(field, set_data_1);
              app.RegisterCLRFieldBinding(field, CopyToStack_data_1, AssignFromStack_data_1);
              field = type.GetField("msg", flag);
              app.RegisterCLRFieldGetter(field, get_msg_2);
              app.RegisterCLRFieldSetter(field, set_msg_2);
              app.RegisterCLRFieldBinding(field, CopyToStack_msg_2, AssignFromStack_msg_2);


              // The empty Type array selects the no-argument constructor. The redirection then
              // routes an interpreted new NetMsg() to Ctor_0.
              args = new Type[]{};
              method = type.GetConstructor(flag, null, args, null);
              app.RegisterCLRMethodRedirection(method, Ctor_0);
          }


          /// <summary>
          /// Every accessor casts o to NetMsg. A null o throws NullReferenceException on field
          /// access, and another type throws InvalidCastException.
          /// </summary>
          static object get_code_0(ref object o)
          {
              return ((TorsaVia.NetMsg)o).code;
          }

          /// <summary>
          /// code is written inline: the slot at __ret gets type Integer and the value. With code
          /// 200 and __ret at slot k, slot k holds (Integer, 200) and slot k+1 is returned.
          /// </summary>
          static StackObject* CopyToStack_code_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = ((TorsaVia.NetMsg)o).code;
              __ret->ObjectType = ObjectTypes.Integer;
              __ret->Value = result_of_this_method;
              return __ret + 1;
          }

          /// <summary>
          /// The (Int32) unboxing requires a boxed int; any other boxed numeric type throws
          /// InvalidCastException.
          /// </summary>
          static void set_code_0(ref object o, object v)
          {
              ((TorsaVia.NetMsg)o).code = (System.Int32)v;
          }

          /// <summary>
          /// Takes the int directly from the slot's Value and returns the pointer unchanged.
          /// </summary>
          static StackObject* AssignFromStack_code_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.Int32 @code = ptr_of_this_method->Value;
              ((TorsaVia.NetMsg)o).code = @code;
              return ptr_of_this_method;
          }

          static object get_data_1(ref object o)
          {
              return ((TorsaVia.NetMsg)o).data;
          }

          /// <summary>
          /// data is a string, so PushObject stores the reference in __mStack and returns the slot
          /// after __ret.
          /// </summary>
          static StackObject* CopyToStack_data_1(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = ((TorsaVia.NetMsg)o).data;
              return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
          }

          static void set_data_1(ref object o, object v)
          {
              ((TorsaVia.NetMsg)o).data = (System.String)v;
          }

          /// <summary>
          /// ToObject resolves the slot's value and CheckCLRTypes turns it into a System.String
          /// before it is assigned to the instance.
          /// </summary>
          static StackObject* AssignFromStack_data_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.String @data = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
              ((TorsaVia.NetMsg)o).data = @data;
              return ptr_of_this_method;
          }

          static object get_msg_2(ref object o)
          {
              return ((TorsaVia.NetMsg)o).msg;
          }

          /// <summary>
          /// msg is pushed by reference through __mStack, the same way as data.
          /// </summary>
          static StackObject* CopyToStack_msg_2(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = ((TorsaVia.NetMsg)o).msg;
              return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
          }

          static void set_msg_2(ref object o, object v)
          {
              ((TorsaVia.NetMsg)o).msg = (System.String)v;
          }

          /// <summary>
          /// Assigns msg using the same ToObject and CheckCLRTypes path as data, leaving the stack
          /// pointer where it was.
          /// </summary>
          static StackObject* AssignFromStack_msg_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.String @msg = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
              ((TorsaVia.NetMsg)o).msg = @msg;
              return ptr_of_this_method;
          }


          /// <summary>
          /// No arguments are consumed, so the return slot is the current top. The new NetMsg is
          /// pushed there through __mStack, and the next free slot is returned.
          /// </summary>
          static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              StackObject* ptr_of_this_method;
              StackObject* __ret = ILIntepreter.Minus(__esp, 0);

              var result_of_this_method = new TorsaVia.NetMsg();

              return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
          }


      }
  }
