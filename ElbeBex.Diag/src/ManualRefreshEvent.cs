namespace ElbeBex.Diag
{
    /// <summary> Ручное обновление. </summary>
    public class ManualRefreshEvent { }
}
