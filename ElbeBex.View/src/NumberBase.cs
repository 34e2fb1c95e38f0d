namespace ElbeBex.View
{
    /// <summary>
    /// Базис представления числа
    /// </summary>
    public enum NumberBase
    {
        /// <summary>
        /// Двоичный формат.
        /// </summary>
        Bin,
        /// <summary>
        /// Десятичный формат.
        /// </summary>
        Dec,
        /// <summary>
        /// Шестнадцатеричный формат.
        /// </summary>
        Hex
    }
}
