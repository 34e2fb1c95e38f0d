// Stand-in for MahApps.Metro: the namespaces MahApps.Metro and MahApps.Metro.IconPacks, which
// ElbeBex's code names in using directives without taking any type from them. Each holds one
// internal marker type so that the namespace exists.
namespace MahApps.Metro
{
    internal static class NamespaceMarker
    {
    }
}

namespace MahApps.Metro.IconPacks
{
    internal static class NamespaceMarker
    {
    }
}
