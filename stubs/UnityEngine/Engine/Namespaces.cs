// Stand-in for namespaces that files under src/ import without using any of their names (UnityEngine.XR,
// UnityEngine.SocialPlatforms, UnityEngine.UIElements, Unity.VisualScripting): a namespace only exists in an
// assembly that holds a type, so each gets one internal marker type.
namespace UnityEngine.XR { internal static class XRNamespaceMarker { } }
namespace UnityEngine.SocialPlatforms { internal static class SocialPlatformsNamespaceMarker { } }
namespace UnityEngine.UIElements { internal static class UIElementsNamespaceMarker { } }
namespace Unity.VisualScripting { internal static class VisualScriptingNamespaceMarker { } }
