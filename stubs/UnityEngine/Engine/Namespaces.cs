// Stand-in for namespaces that files under src/ import (UnityEngine.XR, UnityEngine.SocialPlatforms,
// UnityEngine.UIElements, Unity.VisualScripting): a namespace only exists in an assembly that holds a type, so each
// gets one internal marker type. Of Visual Scripting, src calls only the AddComponent extension on a component.
namespace UnityEngine.XR { internal static class XRNamespaceMarker { } }
namespace UnityEngine.SocialPlatforms { internal static class SocialPlatformsNamespaceMarker { } }
namespace UnityEngine.UIElements { internal static class UIElementsNamespaceMarker { } }
namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this UnityEngine.Component component) where T : UnityEngine.Component
        {
            return component.gameObject.AddComponent<T>();
        }
    }
}
