using System;

namespace Tormeno.UDDB
{
    public class AccessAttribute : Attribute
    {
        public const string ID = "access";

        public AccessAttribute(Attribute src) : base(src) { }

        //////////////////////////////
        /// <summary>
        /// Обработчик кэширования и подготовки данных для выполнения.
        /// </summary>
        public override bool process(Interface ifc, Object host)
        {
            // Always succeeds; access attributes need no preparation.
            return true;
        }

        /// <summary>
        /// Обработчик проверки синтаксиса атрибута.
        /// </summary>
        /// <param name="ifc">Родительский интерфейс</param>
        /// <returns>Да - атрибут корректен</returns>
        public override bool validate(Interface ifc, Object host, ref string error_message)
        {
            // Every access attribute is accepted.
            return true;
        }
    }
}
