// Stand-in for I2 Localization (I2.Loc): src only imports the namespace (`using I2.Loc;`) and calls nothing in it.
// C# needs one type in a namespace for the import to resolve, so it holds one internal marker type.
namespace I2.Loc { internal static class I2LocNamespaceMarker { } }
