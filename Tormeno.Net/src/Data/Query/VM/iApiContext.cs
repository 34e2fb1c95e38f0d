namespace Tormeno.Net.Data.Query.VM
{
    /// <summary>
    /// Runtime context an API method is invoked with (the query's data and position, held by the
    /// virtual machine that calls the bound API).
    /// </summary>
    public interface iApiContext
    {
    }
}
