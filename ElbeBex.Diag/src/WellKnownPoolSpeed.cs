namespace ElbeBex.Diag
{
    public class WellKnownPoolSpeed
    {
        public WellKnownPoolSpeed() { }

        /// <summary> Возвращает массив дополнительных коэффициентов к времени полных циклов опроса. </summary>
        public static readonly float[] AvalableItems = { 1, 2, 3, 5, 0.2f, 0.5f};

        /// <summary> Возвращает массив дополнительных коэффициентов ускорения в виде строк. </summary>
        public static readonly string[] AvalableItemsNames = { "x1", "x2", "x3", "x5", "x⅕", "x½"};
    }
}
