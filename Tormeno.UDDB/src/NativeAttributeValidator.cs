/*
 * Checks attributes under the "Native" prefix. The names "abstract" and "override" pass only when
 * the target is a struct, enum, bitfield or define; on any other target they fail with a message.
 * Every other name is skipped for other validators, and accurate_attr is always the attribute
 * passed in.
 */
using System;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Атрибуты объектов для обеспечения т.н. native behavior 
    /// (native кода, заменяющего интерпретацию).
    /// pre:Native
    /// </summary>
    public class NativeAttributeValidator : AttributeValidator
    {
        static string pref = "Native";

        public override string ValidatedPrefix { get { return pref; } }

        public override AttributeValidator.Result validate(Attribute attr, out Attribute accurate_attr, Object context, ref string error_message)
        {
            accurate_attr = attr;

            // Both recognized names share one rule about where they may be used.
            switch(attr.Name)
            {
                case "abstract":
                case "override":
                    switch(context.MetaType)
                    {
                        case MetaType.Struct:
                        case MetaType.Enum:
                        case MetaType.Bitfield:
                        case MetaType.Define:
                            return Result.rOk;
                        // A wrong target sets the message and breaks out of the switch, which
                        // leads to rFail.
                        default:
                            error_message = "Этот атрибут может быть применен только " +
                                "к структурам, перечислениям, битовым полям или константам."; break;
                    }
                    break;
                // Names this validator does not know go to other validators through rSkip.
                default:
                    return Result.rSkip;
            }
            return Result.rFail;
        }
    }
} 
