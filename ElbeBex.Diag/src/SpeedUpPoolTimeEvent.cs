namespace ElbeBex.Diag
{
    /// <summary> Событие влючения режима быстрого опроса. </summary>
    public class SpeedUpPoolTimeEvent { }
}
