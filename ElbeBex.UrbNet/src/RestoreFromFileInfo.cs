/*
 * Collects the outcome of restoring a complex from a file: records whose saved value parsed,
 * records with no saved value, and records whose value failed to parse, paired with the exception.
 * ToString turns these into a readable summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ElbeBex.UrbNet
{
    public class RestoreFromFileInfo
    {
        public List<CfgComplexRecordInfo> NewRecords { get; } = new List<CfgComplexRecordInfo>();
        public List<CfgComplexRecordInfo> SuccessRecords { get; } = new List<CfgComplexRecordInfo>();

        public List<KeyValuePair<CfgComplexRecordInfo, Exception>> ParseError { get; } =
            new List<KeyValuePair<CfgComplexRecordInfo, Exception>>();


        /// <summary>
        /// Successful records appear only as a count; new records and failures are also listed one
        /// per line by dotted path, each failure followed by its exception message.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Восстановлено настроек: ").Append(SuccessRecords.Count).AppendLine();
            sb.Append("Новых настроек: ").Append(NewRecords.Count).AppendLine();
            foreach (var rec in NewRecords)
            {
                sb.Append("  ").Append(string.Join(".", rec.Path)).AppendLine();
            }

            sb.Append("Ошибок восстановления: ").Append(ParseError.Count).AppendLine();
            foreach (var kvPair in ParseError)
            {
                sb.Append("  ").Append(string.Join(".", kvPair.Key.Path)).Append(":").Append(kvPair.Value.Message).AppendLine();
            }
            return sb.ToString();
        }
    }
}
