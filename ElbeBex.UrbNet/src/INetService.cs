namespace ElbeBex.UrbNet
{
    /// <summary>
    /// A service handed out by IUrbNetService.CreateService: made by an INetServiceFactory and
    /// disposed asynchronously (the factories call DisposeAsync on it).
    /// </summary>
    public interface INetService : IAsyncDisposable
    {
    }

    /// <summary>
    /// A data wrapper that is both read from and written to a driver Instance.
    /// </summary>
    public interface IUrbType : IUrbSerializable, IUrbDeserializable
    {
    }

    /// <summary>
    /// Glide slope driver: the ILS driver over the glide slope's monitor device (GLIDEDriver2).
    /// </summary>
    public interface IGLIDEDriver2 : IILSDriver2
    {
    }
}
