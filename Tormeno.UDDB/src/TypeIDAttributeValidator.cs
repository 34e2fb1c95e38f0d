/*
 * Checks the "typeid" attribute under the "inline" prefix. Any other name is skipped, and an
 * argument count other than one fails with a message. accurate_attr is set only when the check
 * passes.
 */
using System;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Идентификатор типа
    /// Формат атрибута: typeid(аргумент);
    /// </summary>
    public class TypeIDAttributeValidator : AttributeValidator
    {
        static string pref = "inline";
        static string name = "typeid";

        public override string ValidatedPrefix { get { return pref; } }

        public override AttributeValidator.Result validate(Attribute attr, out Attribute accurate_attr, Object context, ref string error_message)
        {
            accurate_attr = null;

            if(attr.Name != name)
                return Result.rSkip;
            if(attr.ArgsCount != 1)
            {
                error_message = "Волею судеб, только один аргумент допустим здесь.";
                return Result.rFail;
            }
            accurate_attr = attr;
            return Result.rOk;
        }
    }
} 
