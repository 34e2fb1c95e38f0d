/*
 * Compares a reference model object with another one and builds a tree of reports marking the
 * second as equal, compatible or not equal. The Object overload dispatches on MetaType to typed
 * overloads. Device, interface, member, enum, bitfield and struct comparisons open a child report,
 * which the parent keeps only if it is not Equal, while scalars, items and arrays write into the
 * report passed in. Members are matched by ID, items by name and arguments by position. Anything
 * missing is a NotEqual reason, while a higher member count in the compared object only adds
 * Compatibile.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.UDDB
{
   
    public class BinaryCompatibilityTest
    {
        /// <summary>
        /// Bit flags, so results combine with OR. Compatibile|NotEqual (3) is folded back to
        /// NotEqual by Report.getResult.
        /// </summary>
        [Flags]
        public enum eResult
        {
            Equal = 0,
            Compatibile = 1,
            NotEqual = 2
        }

        /// <summary>
        /// Why a comparison failed. Any value other than None makes a record count as NotEqual.
        /// </summary>
        public enum eReason
        {
            None = 0
            ,MetatypeIsNotEqual
            ,BinarySizeIsWrong
            ,SignIsWrong
            ,NameIsWrong
            ,MinIsWrong
            ,MaxIsWrong
            ,DefaultIsWrong
            ,UnitIsWrong
            ,ValueIsWrong
            ,ItemAbsent
            ,ArgsCountIsWrong
            ,ArgsNameIsWrong
            ,ArgsTypeIsWrong
            ,MethodAbsent
            ,PropertyAbsent
            ,EventAbsent
            ,InterfaceAbsent
        }

        /// <summary>
        /// Only CompareName is on by default. The other switches enable optional attribute
        /// comparisons.
        /// </summary>
        public class CompareOptions
        {
            public CompareOptions()
            {
                CompareName = true;
            }

            public bool CompareName { get; set; }
            public bool CompareIterfaceConstant { get; set; }
            public bool CompareTypeMinAttribute { get; set; }
            public bool CompareTypeMaxAttribute { get; set; }
            public bool CompareTypeDefaultAttribute { get; set; }
            public bool CompareTypeUnitAttribute { get; set; }

            public void setAll()
            {
                CompareName = true;

                CompareIterfaceConstant = true;
                CompareTypeMinAttribute = true;
                CompareTypeMaxAttribute = true;
                CompareTypeDefaultAttribute = true;
                CompareTypeUnitAttribute = true;
    
            }

            /// <summary>
            /// Also turns off CompareName, so only the structural checks remain.
            /// </summary>
            public void clearAll()
            {
                CompareName = false;

                CompareIterfaceConstant = false;
                CompareTypeMinAttribute = false;
                CompareTypeMaxAttribute = false;
                CompareTypeDefaultAttribute = false;
                CompareTypeUnitAttribute = false;
            }
        }

        /// <summary>
        /// Result node for one compared pair: flat records for its own differences plus child
        /// reports for nested objects.
        /// </summary>
        public class Report
        {
            public class Record
            {
                /// <summary>
                /// Result is left Equal here, because getResult turns any reason other than None
                /// into NotEqual.
                /// </summary>
                public Record(eReason rex, string msg)
                {
                    Result = eResult.Equal;
                    Reason = rex;
                    Message = msg;
                }

                /// <summary>
                /// Carries a severity without a reason, which is how count differences are
                /// recorded.
                /// </summary>
                public Record(eResult rc, string msg)
                {
                    Reason = eReason.None;
                    Result = rc;
                    Message = msg;
                }

                public eReason Reason { get; private set; }
                public eResult Result { get; private set; }
                public string Message { get; private set; }

                public eResult getResult()
                {
                    if (Reason == eReason.None) return Result;
                    return eResult.NotEqual;
                }

                /// <summary>
                /// Example: message "Foo" with MethodAbsent prints "Foo [MethodAbsent]". A null
                /// message prints as empty.
                /// </summary>
                public override string ToString()
                {
                    return (Message != null ? Message : string.Empty) + " ["
                         + (Reason == eReason.None ? Result.ToString() : Reason.ToString()) + "]";
                }
            }

            /// <summary>
            /// The compared pair is used only by ToString.
            /// </summary>
            Object r_obj;
            Object a_obj;
            List<Report> items = new List<Report>();
            List<Record> records = new List<Record>();

            public Report(Object refer, Object a)
            {
                r_obj = refer;
                a_obj = a;
            }

            public IEnumerable<Record> Records { get { return records; } }
            public IEnumerable<Report> Items { get { return items; } }

            /// <summary>
            /// ORs together every record and child result. Example: one Compatibile record and a
            /// NotEqual child give 1|2 = 3, which is returned as NotEqual; no records and no
            /// children give Equal.
            /// </summary>
            public eResult getResult()
            {
                eResult result = eResult.Equal;
                foreach (Record r in records) result |= r.getResult();
                foreach (Report r in items) result |= r.getResult();
                if (result.HasFlag(eResult.NotEqual)) result = eResult.NotEqual;
                return result;
            }

            public static Report make(Object refer, Object a)
            {
                return new Report(refer, a);
            }

            public void report(Report r)
            {
                if (r == null) throw new ArgumentNullException();
                // Equal children are dropped, so the tree holds only branches with differences.
                // The child's result is read at this moment, so the child must be complete before
                // it is passed in.
                if (r.getResult() == eResult.Equal) return;
                items.Add(r);
            }

            public void reportIf(bool condition, eResult rc, string msg)
            {
                // A false condition or an Equal severity records nothing.
                if (!condition || rc == eResult.Equal) return;
                records.Add(new Record(rc, msg));
            }

            public void report(eReason rex, string msg)
            {
                // A reason of None records nothing.
                if (rex == eReason.None) return;
                records.Add(new Record(rex, msg));
            }

            public override string ToString()
            {
                return r_obj.getFullQualifiedName() + " vs "
                     + a_obj.getFullQualifiedName() + " -> ["
                     + getResult() + "]";
            }
        }

        /// <summary>
        /// Without options, only names are checked on top of the structural checks. The returned
        /// result is the root report's own result.
        /// </summary>
        public static Tuple<eResult, Report> compare(Object reference, Object a, CompareOptions op = null)
        {
            if (op == null) op = new CompareOptions();

            Report r = new Report(reference, a);
            compare(reference, a, r, op);
            return new Tuple<eResult, Report>(r.getResult(), r);
        }

        public static void compare(Object reference, Object a, Report rep, CompareOptions op)
        {
            // A metatype mismatch is reported and nothing below it is compared.
            if (reference.MetaType != a.MetaType)
            {
                rep.report(eReason.MetatypeIsNotEqual
                    , reference.getFullQualifiedName() + " vs " + a.getFullQualifiedName());
                return;
            }

            switch (reference.MetaType)
            {
                case MetaType.Device:
                    compare((Device)reference, (Device)a, rep, op);
                    break;
                case MetaType.Interface:
                    compare((Interface)reference, (Interface)a, rep, op);
                    break;
                case MetaType.Method:
                    compare((Method)reference, (Method)a, rep, op);
                    break;
                case MetaType.Property:
                    compare((Property)reference, (Property)a, rep, op);
                    break;
                case MetaType.Event:
                    compare((Event)reference, (Event)a, rep, op);
                    break;
                case MetaType.Integer:
                    compare((IntegerType)reference, (IntegerType)a, rep, op);
                    break;
                case MetaType.FixedPoint:
                    compare((FixedPointType)reference, (FixedPointType)a, rep, op);
                    break;
                case MetaType.String:
                    compare((StringType)reference, (StringType)a, rep, op);
                    break;
                case MetaType.Array:
                    compare((ArrayType)reference, (ArrayType)a, rep, op);
                    break;
                case MetaType.Enum:
                    compare((EnumType)reference, (EnumType)a, rep, op);
                    break;
                case MetaType.EnumItem:
                    compare((EnumItem)reference, (EnumItem)a, rep, op);
                    break;
                case MetaType.Bitfield:
                    compare((BitfieldType)reference, (BitfieldType)a, rep, op);
                    break;
                case MetaType.BitfieldItem:
                    compare((BitfieldItemType)reference, (BitfieldItemType)a, rep, op);
                    break;
                case MetaType.Struct:
                    compare((StructType)reference, (StructType)a, rep, op);
                    break;
                case MetaType.StructItem:
                    compare((StructItem)reference, (StructItem)a, rep, op);
                    break;
                // Void and Variant have nothing to compare, so they add nothing and count as
                // Equal.
                case MetaType.Void:
                    break;
                case MetaType.Variant:
                    break;
                default:
                    // Any other metatype stops the whole comparison with an exception.
                    throw new Exception("Неподдерживаемый тип " + a.MetaType.ToString() + ". Cравнение невозможно.");
            }
        }

        /// <summary>
        /// Device names are not checked. Each reference interface is looked up in the compared
        /// device by its ID.
        /// </summary>
        public static void compare(Device reference, Device a, Report report, CompareOptions op)
        {
            Report rep = Report.make(reference, a);

            foreach (Interface f_ifc in reference.AllInterfaces)
            {
                Interface t_ifc = a.getInterface(f_ifc.ID);

                if (t_ifc == null)
                {
                    rep.report(eReason.InterfaceAbsent, f_ifc.Name);
                    continue;
                }

                compare(f_ifc, t_ifc, rep, op);
            }
            
            // Extra interfaces in the compared device only add Compatibile, since missing ones
            // were already reported as InterfaceAbsent.
            rep.reportIf(reference.InterfaceCount < a.InterfaceCount, eResult.Compatibile, "Число интерфейсов сравнимого устройства больше чем у эталона");
       
            report.report(rep);
        }

        /// <summary>
        /// compareBase skips interface names. Methods, properties and events are each matched by
        /// ID, missing ones are recorded as absent, and a higher count in the compared interface
        /// adds Compatibile.
        /// </summary>
        public static void compare(Interface reference, Interface a, Report report, CompareOptions op)
        {
            Report rep = Report.make(reference, a);

            compareBase(reference, a, rep, op);

            foreach (Method fm in reference.AllMethods)
            { 
                Method tm = a.getMethod(fm.ID);

                if (tm == null)
                {
                    rep.report(eReason.MethodAbsent, fm.Name);
                    continue;
                }

                compare(fm, tm, rep, op);
            }
            rep.reportIf(reference.MethodCount < a.MethodCount, eResult.Compatibile, "Число методов в сравниваемом интерфейсе больше чем у эталона");

            foreach (Property fp in reference.AllProperties)
            {
                Property tp = a.getProperty(fp.ID);

                if (tp == null)
                {
                    rep.report(eReason.PropertyAbsent, fp.Name);
                    continue;
                }

                compare(fp, tp, rep, op);
            }
            rep.reportIf(reference.PropertyCount < a.PropertyCount, eResult.Compatibile, "Число свойств в сравниваемом интерфейсе больше чем у эталона");

            foreach (Event fe in reference.AllEvents)
            {
                Event te = a.getEvent(fe.ID);

                if (te == null)
                {
                    rep.report(eReason.EventAbsent, fe.Name);
                    continue;
                }
                compare(fe, te, rep, op);
            }

            rep.reportIf(reference.EventCount < a.EventCount, eResult.Compatibile, "Число событий в сравниваемом интерфейсе больше чем у эталона");

            report.report(rep);
        }

        /// <summary>
        /// Differences in the property's type land in this property's report.
        /// </summary>
        public static void compare(Property reference, Property a, Report report, CompareOptions op)
        {
            Report rep = Report.make(reference, a);

            compareBase(reference, a, rep, op);

            compare(reference.Type, a.Type, rep, op);

            report.report(rep);
        }

        /// <summary>
        /// Checks the name, the return type, then the arguments, all into one report for the
        /// method.
        /// </summary>
        public static void compare(Method reference, Method a, Report report, CompareOptions op)
        {
            Report rep = Report.make(reference, a);

            compareBase(reference, a, rep, op);

            compare(reference.ReturnedType, a.ReturnedType, rep, op);

            compareArgs(reference.Args, a.Args, rep, op);

            report.report(rep);
        }

        /// <summary>
        /// Events have no return type, so only the name and arguments are compared.
        /// </summary>
        public static void compare(Event reference, Event a, Report report, CompareOptions op)
        {
            Report rep = Report.make(reference, a);

            compareBase(reference, a, rep, op);

            compareArgs(reference.Args, a.Args, rep, op);

            report.report(rep);
        }

        /// <summary>
        /// Byte size and sign always count. Min, max and default count only when switched on in the
        /// options.
        /// </summary>
        public static void compare(IntegerType reference, IntegerType a, Report rep, CompareOptions op)
        {
            compareBase(reference, a, rep, op);

            if (a.Bytesize != reference.Bytesize) rep.report(eReason.BinarySizeIsWrong, a.getFullQualifiedName());
            if (a.Signed != reference.Signed) rep.report(eReason.SignIsWrong, a.getFullQualifiedName());

            if (op.CompareTypeMinAttribute
                && reference.Min != a.Min) rep.report(eReason.MinIsWrong, a.getFullQualifiedName());
            if (op.CompareTypeMaxAttribute
                && reference.Max != a.Max) rep.report(eReason.MaxIsWrong, a.getFullQualifiedName());
            if (op.CompareTypeDefaultAttribute
                && reference.Default != a.Default) rep.report(eReason.DefaultIsWrong, a.getFullQualifiedName());
        }

        public static void compare(FixedPointType reference, FixedPointType a, Report rep, CompareOptions op)
        {
            compareBase(reference, a, rep, op);

            if (a.Bytesize != reference.Bytesize)
                rep.report(eReason.BinarySizeIsWrong, a.getFullQualifiedName());
            // A mantissa difference is reported under BinarySizeIsWrong with a "Mantissa on"
            // prefix.
            if (a.Mantissa != reference.Mantissa)
                rep.report(eReason.BinarySizeIsWrong, "Mantissa on " + a.getFullQualifiedName());

            if (op.CompareTypeMinAttribute
                && reference.Min != a.Min) rep.report(eReason.MinIsWrong, a.getFullQualifiedName());
            if (op.CompareTypeMaxAttribute
                && reference.Max != a.Max) rep.report(eReason.MaxIsWrong, a.getFullQualifiedName());
            if (op.CompareTypeDefaultAttribute
                && reference.Default != a.Default) rep.report(eReason.DefaultIsWrong, a.getFullQualifiedName());

        }

        public static void compare(StringType reference, StringType a, Report rep, CompareOptions op)
        {
            compareBase(reference, a, rep, op);

            // A length difference counts as a size difference.
            if (reference.Length != a.Length)
                rep.report(eReason.BinarySizeIsWrong, "Length on " + a.getFullQualifiedName());

            if (op.CompareTypeDefaultAttribute
                && reference.Default != a.Default) rep.report(eReason.DefaultIsWrong, a.getFullQualifiedName());
        }

        public static void compare(ArrayType reference, ArrayType a, Report rep, CompareOptions op)
        {
            compareBase(reference, a, rep, op);

            // Item types are compared before lengths. A length difference is reported with just
            // the message "Length".
            compare(reference.ItemType, a.ItemType, rep, op);

            if (reference.Length != a.Length)
                rep.report(eReason.BinarySizeIsWrong, "Length");
        }

        /// <summary>
        /// Variants are taken by index from the reference and looked up by name in the compared
        /// enum. Reordering therefore does not matter, but renaming makes an item absent. The
        /// underlying integer type is compared too.
        /// </summary>
        public static void compare(EnumType reference, EnumType a, Report report, CompareOptions op)
        {
            Report rep = Report.make(reference, a);

            compareBase(reference, a, rep, op);

            compare(reference.Type, a.Type, rep, op);

            for (int x = 0; x < reference.VariantCount; x++)
            {
                EnumItem refi = reference.getVariant(x);
                EnumItem i = a.getVariant(refi.Name);

                if (i == null)
                {
                    rep.report(eReason.ItemAbsent, refi.getFullQualifiedName());
                    continue;
                }
                compare(refi, i, rep, op);
            }
            // Extra variants in the compared enum make it Compatibile.
            rep.reportIf(a.VariantCount > reference.VariantCount, eResult.Compatibile, "Число элементов перечисления больше чем в эталоне");

            report.report(rep);
        }

        public static void compare(EnumItem reference, EnumItem a, Report rep, CompareOptions op)
        {
            compareBase(reference, a, rep, op);

            // Same-named variants must also have equal values.
            if (reference.Value != a.Value) rep.report(eReason.ValueIsWrong, a.getFullQualifiedName());
        }

        /// <summary>
        /// Fields are walked by index in the reference and found by name in the compared bitfield.
        /// The underlying type is compared first.
        /// </summary>
        public static void compare(BitfieldType reference, BitfieldType a, Report report, CompareOptions op)
        {
            Report rep = Report.make(reference, a);

            compareBase(reference, a, rep, op);

            compare(reference.Type, a.Type, rep, op);

            for (int x = 0; x < reference.FieldCount; x++)
            {
                BitfieldItemType refi = reference.getField(x);
                BitfieldItemType i = a.getField(refi.Name);
                if (i == null)
                {
                    rep.report(eReason.ItemAbsent, refi.getFullQualifiedName());
                    continue;
                }

                compare(refi, i, rep, op);
            }
            // Extra fields only add Compatibile.
            rep.reportIf(a.FieldCount > reference.FieldCount, eResult.Compatibile, "Число элементов битфилда больше эталона");

            report.report(rep);
        }

        public static void compare(BitfieldItemType reference, BitfieldItemType a, Report rep, CompareOptions op)
        {
            compareBase(reference, a, rep, op);

            // A different bit length counts as a size difference.
            if (reference.BitLength != a.BitLength) rep.report(eReason.BinarySizeIsWrong, a.getFullQualifiedName());
            if (op.CompareTypeDefaultAttribute
                && reference.Default != a.Default) rep.report(eReason.DefaultIsWrong, a.getFullQualifiedName());
        }

        /// <summary>
        /// Items are taken by position from the reference and looked up by name in the compared
        /// struct.
        /// </summary>
        public static void compare(StructType reference, StructType a, Report report, CompareOptions op)
        {
            Report rep = Report.make(reference, a);

            compareBase(reference, a, rep, op);

            for (int x = 0; x < reference.ItemCount; x++)
            {
                StructItem refi = reference[x];
                StructItem i = a[refi.Name];

                if (i == null)
                {
                    rep.report(eReason.ItemAbsent, refi.getFullQualifiedName());
                    continue;
                }

                compare(refi, i, rep, op);
            }
            rep.reportIf(a.ItemCount > reference.ItemCount, eResult.Compatibile, "Число элементов структуры больше эталона");

            report.report(rep);
        }

        /// <summary>
        /// Compares the name, then the item's type, writing into the struct's report.
        /// </summary>
        public static void compare(StructItem reference, StructItem a, Report rep, CompareOptions op)
        {
            compareBase(reference, a, rep, op);

            compare(reference.Type, a.Type, rep, op);
        }

        /// <summary>
        /// Interfaces are exempt from the name check, so a renamed interface with a matching ID
        /// still compares Equal. All other objects need equal names when CompareName is set.
        /// </summary>
        private static void compareBase(Object reference, Object a, Report rep, CompareOptions op)
        {
            if (op.CompareName
                && a.MetaType != MetaType.Interface
                && reference.Name != a.Name)
                rep.report(eReason.NameIsWrong, a.getFullQualifiedName());
        }

        /// <summary>
        /// Arguments are matched by position. Only positions present in both lists are
        /// compared; a different count is NotEqual either way.
        /// </summary>
        private static void compareArgs(ArgumentList reference, ArgumentList a, Report rep, CompareOptions op)
        {
            for (int x = 0; x < reference.Count && x < a.Count; x++)
            {
                string name = reference.getName(x);
                Tormeno.UDDB.Type fat = reference.getType(x);

                if (name != a.getName(x)) rep.report(eReason.ArgsNameIsWrong, "Argument " + name);

                // Each argument type gets a scratch report. Only when it differs is the argument
                // flagged ArgsTypeIsWrong and the scratch report nested here. Since any reason
                // means NotEqual, even a difference that alone would be Compatibile, such as an
                // enum with an extra variant, makes the arguments NotEqual.
                Report r = Report.make(fat, a.getType(x));
                compare(fat, a.getType(x), r, op);
                if (r.getResult() != eResult.Equal)
                {
                    rep.report(eReason.ArgsTypeIsWrong, "Argument " + name);
                    rep.report(r);
                }
            }
            // Example: a reference list (x, y) against (x) compares only x, and then this count
            // check adds NotEqual.
            rep.reportIf(reference.Count != a.Count, eResult.NotEqual, "Сравниваемые методы имеют разное число аргументов");
        }
    }
}
