// Stand-ins for I2 Localization (I2.Loc) and UnityEngine.UIElements: src only imports these namespaces
// (`using I2.Loc;`, `using UnityEngine.UIElements;`) and calls nothing in them. C# needs one type in a namespace
// for the import to resolve, so each holds its best-known type, empty.
namespace I2.Loc
{
    public static class LocalizationManager { }
}

namespace UnityEngine.UIElements
{
    public class VisualElement { }
}
