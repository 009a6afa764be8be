  /*
   * Binds the static members of TorsaVia.NetSession into an ILRuntime AppDomain so interpreted
   * code can read and write the session token, account and server ids, user name, resume token and
   * zone host through delegates. Register must run on the AppDomain before interpreted code
   * touches these fields. It looks each field up by name and registers a boxed getter and setter,
   * plus a stack-level copy and assign pair. The boxed pair passes values as object. The stack
   * pair works on the interpreter's StackObject slots, holding integers inline and strings in the
   * managed stack list __mStack.
   */
  using System;
  using ILRuntime.Runtime.Enviorment;
  using ILRuntime.Runtime.Intepreter;
  using ILRuntime.Runtime.Stack;
  using ILRuntime.Reflection;
  using ILRuntime.CLR.Utils;

  namespace ILRuntime.Runtime.Generated
  {
      unsafe partial class TorsaVia_NetSession_Binding
      {
          /// <summary>
          /// Each field is registered in the same order: getter, then setter, then the stack
          /// copy/assign binding. If a name no longer matches a field on NetSession, GetField
          /// returns null for it.
          /// </summary>
          public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
          {
              // DeclaredOnly limits the lookup to fields declared on NetSession itself, so a field
              // inherited from a base class is not found. Instance and Static together let one set
              // of flags match either kind of field.
              System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
              Type type = typeof(TorsaVia.NetSession);
              System.Reflection.FieldInfo field;
              field = type.GetField("Token", flag);
              app.RegisterCLRFieldGetter(field, get_Token_0);
              app.RegisterCLRFieldSetter(field, set_Token_0);
              app.RegisterCLRFieldBinding(field, CopyToStack_Token_0, AssignFromStack_Token_0);
              field = type.GetField("AccountId", flag);
              app.RegisterCLRFieldGetter(field, get_AccountId_1);
              app.RegisterCLRFieldSetter(field, set_AccountId_1);
              app.RegisterCLRFieldBinding(field, CopyToStack_AccountId_1, AssignFromStack_AccountId_1);
              field = type.GetField("ServerId", flag);
              app.RegisterCLRFieldGetter(field, get_ServerId_2);
              app.RegisterCLRFieldSetter(field, set_ServerId_2);
              app.RegisterCLRFieldBinding(field, CopyToStack_ServerId_2, AssignFromStack_ServerId_2);
              field = type.GetField("Username", flag);
              app.RegisterCLRFieldGetter(field, get_Username_3);
              app.RegisterCLRFieldSetter(field, set_Username_3);
              app.RegisterCLRFieldBinding(field, CopyToStack_Username_3, AssignFromStack_Username_3);
              field = type.GetField("ResumeToken", flag);
              app.RegisterCLRFieldGetter(field, get_ResumeToken_4);
              app.RegisterCLRFieldSetter(field, set_ResumeToken_4);
              app.RegisterCLRFieldBinding(field, CopyToStack_ResumeToken_4, AssignFromStack_ResumeToken_4);
              field = type.GetField("ZoneHost", flag);
              app.RegisterCLRFieldGetter(field, get_ZoneHost_5);
              app.RegisterCLRFieldSetter(field, set_ZoneHost_5);
              app.RegisterCLRFieldBinding(field, CopyToStack_ZoneHost_5, AssignFromStack_ZoneHost_5);


          }


          /// <summary>
          /// NetSession's fields are static, so every accessor in this class ignores o, and the
          /// interpreter may pass any value for it, including null.
          /// </summary>
          static object get_Token_0(ref object o)
          {
              return TorsaVia.NetSession.Token;
          }

          /// <summary>
          /// A string cannot live inline in a StackObject. PushObject places the reference in
          /// __mStack, records it in the slot at __ret, and returns the slot after it.
          /// </summary>
          static StackObject* CopyToStack_Token_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = TorsaVia.NetSession.Token;
              return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
          }

          /// <summary>
          /// The cast accepts null, but any non-string value throws InvalidCastException.
          /// </summary>
          static void set_Token_0(ref object o, object v)
          {
              TorsaVia.NetSession.Token = (System.String)v;
          }

          /// <summary>
          /// The value sits in the slot at ptr_of_this_method. ToObject resolves it through the
          /// domain and __mStack, and CheckCLRTypes turns it into a System.String before the static
          /// field is overwritten.
          /// </summary>
          static StackObject* AssignFromStack_Token_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.String @Token = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
                  TorsaVia.NetSession.Token = @Token;
              // Returns the same pointer it was given, so moving the stack past the consumed slot
              // is left to the caller.
              return ptr_of_this_method;
          }

          /// <summary>
          /// AccountId is a long. The setter unboxes with (Int64), so a boxed int such as 5 passed
          /// as v throws InvalidCastException instead of widening to 5L.
          /// </summary>
          static object get_AccountId_1(ref object o)
          {
              return TorsaVia.NetSession.AccountId;
          }

          static void set_AccountId_1(ref object o, object v)
          {
              TorsaVia.NetSession.AccountId = (System.Int64)v;
          }

          static object get_ServerId_2(ref object o)
          {
              return TorsaVia.NetSession.ServerId;
          }

          /// <summary>
          /// ServerId is an int, so it is written straight into the slot: ObjectType becomes
          /// Integer and Value holds the number. For ServerId 7 with __ret at slot k, slot k
          /// becomes (Integer, 7) and slot k+1 is returned.
          /// </summary>
          static StackObject* CopyToStack_ServerId_2(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = TorsaVia.NetSession.ServerId;
              __ret->ObjectType = ObjectTypes.Integer;
              __ret->Value = result_of_this_method;
              return __ret + 1;
          }

          /// <summary>
          /// Unboxing with (Int32) needs a boxed int exactly; a boxed long or short throws
          /// InvalidCastException.
          /// </summary>
          static void set_ServerId_2(ref object o, object v)
          {
              TorsaVia.NetSession.ServerId = (System.Int32)v;
          }

          /// <summary>
          /// An Integer slot keeps its payload in Value, so no managed-stack lookup or type
          /// conversion is needed. The int is read and stored as it is, and the same pointer is
          /// returned.
          /// </summary>
          static StackObject* AssignFromStack_ServerId_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              TorsaVia.NetSession.ServerId = ptr_of_this_method->Value;
              return ptr_of_this_method;
          }

          /// <summary>
          /// Username, ResumeToken and ZoneHost below follow the same string pattern as Token:
          /// boxed accessors with a String cast, and stack accessors that go through PushObject and
          /// ToObject.
          /// </summary>
          static object get_Username_3(ref object o)
          {
              return TorsaVia.NetSession.Username;
          }

          static StackObject* CopyToStack_Username_3(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = TorsaVia.NetSession.Username;
              return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
          }

          static void set_Username_3(ref object o, object v)
          {
              TorsaVia.NetSession.Username = (System.String)v;
          }

          static StackObject* AssignFromStack_Username_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.String @Username = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
                  TorsaVia.NetSession.Username = @Username;
              return ptr_of_this_method;
          }

          /// <summary>
          /// ResumeToken is a string, so it is pushed by reference through __mStack like Token and
          /// Username.
          /// </summary>
          static object get_ResumeToken_4(ref object o)
          {
              return TorsaVia.NetSession.ResumeToken;
          }

          static StackObject* CopyToStack_ResumeToken_4(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = TorsaVia.NetSession.ResumeToken;
              return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
          }

          static void set_ResumeToken_4(ref object o, object v)
          {
              TorsaVia.NetSession.ResumeToken = (System.String)v;
          }

          static StackObject* AssignFromStack_ResumeToken_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.String @ResumeToken = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
                  TorsaVia.NetSession.ResumeToken = @ResumeToken;
              return ptr_of_this_method;
          }

          /// <summary>
          /// ZoneHost is handled with the same string pattern, with a null value allowed by the
          /// cast.
          /// </summary>
          static object get_ZoneHost_5(ref object o)
          {
              return TorsaVia.NetSession.ZoneHost;
          }

          static StackObject* CopyToStack_ZoneHost_5(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              var result_of_this_method = TorsaVia.NetSession.ZoneHost;
              return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
          }

          static void set_ZoneHost_5(ref object o, object v)
          {
              TorsaVia.NetSession.ZoneHost = (System.String)v;
          }

          static StackObject* AssignFromStack_ZoneHost_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
          {
              ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
              System.String @ZoneHost = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
                  TorsaVia.NetSession.ZoneHost = @ZoneHost;
              return ptr_of_this_method;
          }


      }
  }
