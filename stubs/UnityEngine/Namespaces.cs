namespace UnityEngine { } namespace UnityEngine.UI { } namespace UnityEngine.Events { } namespace UnityEngine.EventSystems { }
namespace UnityEngine.SceneManagement { } namespace UnityEngine.Tilemaps { } namespace UnityEngine.Video { } namespace UnityEngine.Networking { }
namespace UnityEngine.Scripting { } namespace UnityEngine.XR { } namespace UnityEngine.UIElements { } namespace UnityEngine.SocialPlatforms { }
namespace TMPro { } namespace I2.Loc { } namespace YooAsset { } namespace Mirror { }
namespace ILRuntime.Runtime { } namespace ILRuntime.Runtime.Stack { } namespace ILRuntime.CLR.Utils { } namespace ILRuntime.Runtime.Intepreter { }
namespace ILRuntime.CLR.Method { } namespace ILRuntime.Runtime.Enviorment { } namespace ILRuntime.Other { } namespace ILRuntime.CLR.TypeSystem { }
namespace ILRuntime.Reflection { } namespace ILRuntime.Runtime.Generated { } namespace ILRuntime.Runtime.CLRBinding { }
