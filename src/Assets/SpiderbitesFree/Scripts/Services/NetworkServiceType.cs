/// <summary>
/// Which sign-in service an INetworkService implementation reports through GetNetworkType.
/// </summary>
public enum NetworkServiceType
{
    Dummy,
    Facebook,
    Kongregate
}
