namespace Tormeno.UDDB.Access
{
    // 030 (Packet.cs, Pkt/ChannelFrame.cs, Pkt/OuroborosFrame.cs) imports these classes with
    // `using static`; none of their members is called there, so they hold none yet.

    /// <summary>
    /// Access helpers at database level.
    /// </summary>
    public static class AccessDB
    {
    }

    /// <summary>
    /// Access helpers at device level.
    /// </summary>
    public static class AccessDevice
    {
    }

    /// <summary>
    /// Access helpers at interface level.
    /// </summary>
    public static class AccessIntf
    {
    }
}

namespace Tormeno.UDDB.Imp
{
    // 027 (InfraModel.cs, InfraDeviceMapService.cs, InfraDeviceMapFactory.cs) imports this
    // namespace; no type of it is used there, so it holds only this one.

    /// <summary>
    /// Implementation helpers of the database.
    /// </summary>
    public static class UddbImp
    {
    }
}
