// Stand-in for the `Connections` namespace (ads/store helpers): PaymentManager only imports it; none of its members is used.
namespace Connections
{
	static class NamespaceAnchor
	{
	}
}
