// Namespaces that the game's scripts name in `using` and use nothing of: HOTween (a tween library),
// Spine (the skeleton animation runtime), the game's protocol library. Each holds
// one internal marker class only, so that the namespace exists in the assembly.
namespace Holoville.HOTween
{
	internal static class NamespaceMarker
	{
	}
}

namespace Holoville.HOTween.Core
{
	internal static class NamespaceMarker
	{
	}
}

namespace ProtocolBase
{
	internal static class NamespaceMarker
	{
	}
}

namespace Spine
{
	internal static class NamespaceMarker
	{
	}
}
