/*
 * Typed wrappers over UDDB struct and array instances: SRadiationPatternSpec holds two real
 * arrays, W and Gamma, an integer countAnt and a real RdivLambda. Each accessor goes to the
 * wrapped instance, so reads and writes act on it directly, and ValidateGeneratedTypeWithUddb
 * checks that a UDDB type description has the names and kinds these accessors cast to. Equality
 * and hashing defer to the wrapped instance, and Clone wraps a clone of it.
 */
using Tormeno.Net.Desc;
using Net.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ElbeBex.Rdf.RdfV5
{
    /// <summary>
    /// The array wrappers are cached on first access, while the scalar properties look their item
    /// up on every access.
    /// </summary>
    public class SRadiationPatternSpec : UrbType, IEquatable<SRadiationPatternSpec>
    {
        /// <summary>
        /// Once set, _W keeps the wrapper for the item found then; nothing resets it, so later
        /// reads reuse it.
        /// </summary>
        private AComplexW _W;
        private AGamma _Gamma;
 
        /// <summary>
        /// Wraps the given instance without checking its class; ValidateGeneratedTypeWithUddb works
        /// on type descriptions, not instances.
        /// </summary>
        public SRadiationPatternSpec(Instance instance) : base(instance) { }
        public SRadiationPatternSpec() { }

        /// <summary>
        /// The copy starts with no cached wrappers, so its W and Gamma wrap items of the cloned
        /// instance, not this one.
        /// </summary>
        public SRadiationPatternSpec Clone()
        {
            return new SRadiationPatternSpec(_instance.clone());
        }

        /// <summary>
        /// Throws InvalidCastException if the wrapped instance's class is not a StructType.
        /// </summary>
        public StructType GetUrbClass()
        {
            return (StructType)_instance.Class;
        }

        /// <summary>
        /// Hashes the wrapped instance, matching Equals, which also defers to it.
        /// </summary>
        public override int GetHashCode()
        {
            return _instance.GetHashCode();
        }

        /// <summary>
        /// Requires the exact runtime type, so a subclass wrapper never equals a base wrapper over
        /// the same instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((SRadiationPatternSpec)obj);
        }

        /// <summary>
        /// other == null uses the operator below, which calls object.Equals(other, null); that
        /// returns false for a non-null other without calling back into Equals, so there is no
        /// recursion.
        /// </summary>
        public bool Equals(SRadiationPatternSpec other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return _instance.Equals(other._instance);
        }

        /// <summary>
        /// object.Equals returns true for the same reference or two nulls, false if only one is
        /// null, and otherwise calls left.Equals(right).
        /// </summary>
        public static bool operator ==(SRadiationPatternSpec left, SRadiationPatternSpec right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(SRadiationPatternSpec left, SRadiationPatternSpec right)
        {
            return !object.Equals(left, right);
        }

        /// <summary>
        /// Checks run in order: type name, element-name set, then metatype and type name per
        /// element; the first mismatch throws, so getItem is only reached after all four names are
        /// known to exist.
        /// </summary>
        [Localizable(false)]
        public static void ValidateGeneratedTypeWithUddb(iType type)
        {
            if (type.Name != "sRadiationPatternSpec")
                throw new Exception(string.Format("UDDB type name not equal with generated. UDDB({0})!=C#({1})", type.Name, "sRadiationPatternSpec"));

            // Throws InvalidCastException if the type is not a struct.
            var urbStruct = (iStructType)type;

            var urbProps = new HashSet<string>(urbStruct.Items.Select(d => d.Name));
            var compProps = new HashSet<string>(new[] { 
                "W",
                "Gamma",
                "countAnt",
                "RdivLambda"
            });
            // Order-free comparison: a struct with an extra element, or one lacking RdivLambda,
            // fails here before any per-element check.
            if (!urbProps.SetEquals(compProps))
                throw new Exception(string.Format("UDDB struct type 'RDF734v4.RDF734v4.sRadiationPatternSpec' not equal C# generated type {0} by elements name. UDDB({1})!=C#({2}) ", "SRadiationPatternSpec", string.Join(",", urbProps), string.Join(",", compProps)));

            // Each metatype check comes before the name check; the name check casts the item type
            // to iEntity.
            if (urbStruct.getItem("W").Type.MetaType != eMetaType.Array)
                throw new Exception(string.Format("UDDB element 'W' of struct 'RDF734v4.RDF734v4.sRadiationPatternSpec' has wrong metatype. Want 'Array' , get '{0}' ", urbStruct.getItem("W").Type.MetaType));

            if (((iEntity)urbStruct.getItem("W").Type).Name != "aComplexW")
                throw new Exception(string.Format("UDDB element 'W' of struct 'RDF734v4.RDF734v4.sRadiationPatternSpec' has wrong type name. Want 'aComplexW' , get '{0}' ", ((iEntity)urbStruct.getItem("W").Type).Name));

            if (urbStruct.getItem("Gamma").Type.MetaType != eMetaType.Array)
                throw new Exception(string.Format("UDDB element 'Gamma' of struct 'RDF734v4.RDF734v4.sRadiationPatternSpec' has wrong metatype. Want 'Array' , get '{0}' ", urbStruct.getItem("Gamma").Type.MetaType));

            if (((iEntity)urbStruct.getItem("Gamma").Type).Name != "aGamma")
                throw new Exception(string.Format("UDDB element 'Gamma' of struct 'RDF734v4.RDF734v4.sRadiationPatternSpec' has wrong type name. Want 'aGamma' , get '{0}' ", ((iEntity)urbStruct.getItem("Gamma").Type).Name));

            // countAnt must be an Integer named u8 and RdivLambda below a Real named fp22; both
            // names are compared as exact strings.
            if (urbStruct.getItem("countAnt").Type.MetaType != eMetaType.Integer)
                throw new Exception(string.Format("UDDB element 'countAnt' of struct 'RDF734v4.RDF734v4.sRadiationPatternSpec' has wrong metatype. Want 'Integer' , get '{0}' ", urbStruct.getItem("countAnt").Type.MetaType));

            if (((iEntity)urbStruct.getItem("countAnt").Type).Name != "u8")
                throw new Exception(string.Format("UDDB element 'countAnt' of struct 'RDF734v4.RDF734v4.sRadiationPatternSpec' has wrong type name. Want 'u8' , get '{0}' ", ((iEntity)urbStruct.getItem("countAnt").Type).Name));

            if (urbStruct.getItem("RdivLambda").Type.MetaType != eMetaType.Real)
                throw new Exception(string.Format("UDDB element 'RdivLambda' of struct 'RDF734v4.RDF734v4.sRadiationPatternSpec' has wrong metatype. Want 'Real' , get '{0}' ", urbStruct.getItem("RdivLambda").Type.MetaType));

            if (((iEntity)urbStruct.getItem("RdivLambda").Type).Name != "fp22")
                throw new Exception(string.Format("UDDB element 'RdivLambda' of struct 'RDF734v4.RDF734v4.sRadiationPatternSpec' has wrong type name. Want 'fp22' , get '{0}' ", ((iEntity)urbStruct.getItem("RdivLambda").Type).Name));
        }

        /// <summary>
        /// The first read wraps the W item and stores it in _W through the assignment inside ??;
        /// later reads return the same wrapper.
        /// </summary>
        [Localizable(false)]
        public AComplexW W
        {
            get
            {
                return _W ?? (_W = new AComplexW(_instance.getItem("W")));
            }
        }

        /// <summary>
        /// Cached the same way as W, in _Gamma.
        /// </summary>
        [Localizable(false)]
        public AGamma Gamma
        {
            get
            {
                return _Gamma ?? (_Gamma = new AGamma(_instance.getItem("Gamma")));
            }
        }

        /// <summary>
        /// Reads and writes pass straight to the countAnt item; nothing is cached, so a change made
        /// through CountAntInstance is seen here at once.
        /// </summary>
        [Localizable(false)]
        public long CountAnt
        {
            get { return this.CountAntInstance.IntegerValue; }
            set { this.CountAntInstance.IntegerValue = value; }
        }

        /// <summary>
        /// Looked up by name on each access and cast to IntegerInstance, which throws if the item
        /// has another instance class.
        /// </summary>
        public IntegerInstance CountAntInstance
        {
            get { return (IntegerInstance)this._instance.getItem("countAnt"); }
        }

        public IntegerType CountAntClass
        {
            get { return (IntegerType)this.CountAntInstance.Class; }
        }

        /// <summary>
        /// Same pass-through as CountAnt, on the RdivLambda real item.
        /// </summary>
        [Localizable(false)]
        public double RdivLambda
        {
            get { return this.RdivLambdaInstance.RealValue; }
            set { this.RdivLambdaInstance.RealValue = value; }
        }

        public RealInstance RdivLambdaInstance
        {
            get { return (RealInstance)this._instance.getItem("RdivLambda"); }
        }

        public RealType RdivLambdaClass
        {
            get { return (RealType)this.RdivLambdaInstance.Class; }
        }
    }


    /// <summary>
    /// Wraps a UDDB array of reals; the indexer reads and writes items in place and Length resizes
    /// the array.
    /// </summary>
    public class AComplexW : UrbType, IEquatable<AComplexW>
    {
        public AComplexW(Instance instance) : base(instance) { }
        public AComplexW() { }

        public AComplexW Clone()
        {
            return new AComplexW(_instance.clone());
        }

        public ArrayType GetUrbClass()
        {
            return (ArrayType)_instance.Class;
        }

        public override string ToString()
        {
            return _instance.ToString();
        }

        public override int GetHashCode()
        {
            return _instance.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AComplexW)obj);
        }

        public bool Equals(AComplexW other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return _instance.Equals(other._instance);
        }

        /// <summary>
        /// The getter counts items on any instance, but the setter casts to ArrayInstance and
        /// throws InvalidCastException on any other kind.
        /// </summary>
        public int Length
        {
            get { return _instance.ItemsCount; }
            set { ((ArrayInstance)_instance).Length = value; }
        }

        /// <summary>
        /// Checks only the name and that items are Real, not the item type name or length, so any
        /// real item type passes; the cast to iArrayType throws for a non-array type.
        /// </summary>
        [Localizable(false)]
        public static void ValidateGeneratedTypeWithUddb(iType type)
        {
            if (type.Name != "aComplexW")
                throw new Exception(string.Format("UDDB type name not equal with generated. UDDB({0})!=C#({1})", type.Name, "aComplexW"));

            var array = (iArrayType)type;

            if (array.ItemType.MetaType != eMetaType.Real)
                throw new Exception(string.Format("UDDB array item type of 'RDF734v4.RDF734v4.aComplexW' not equal C# generated type {0}. UDDB({1})!=C#({2}) ", "AComplexW", array.ItemType.MetaType, eMetaType.Real));
        }

        /// <summary>
        /// Index bounds are left to getItem; each access casts the item to RealInstance.
        /// </summary>
        [Localizable(false)]
        public double this[int index]
        {
            get { return ((RealInstance)_instance.getItem(index)).RealValue; }
            set { ((RealInstance)_instance.getItem(index)).RealValue = value; }
        }

        /// <summary>
        /// Null-safe like SRadiationPatternSpec's operators: two null wrappers compare equal.
        /// </summary>
        public static bool operator ==(AComplexW left, AComplexW right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(AComplexW left, AComplexW right)
        {
            return !object.Equals(left, right);
        }
    }

    /// <summary>
    /// Same shape as AComplexW, validated against the UDDB name aGamma.
    /// </summary>
    public class AGamma : UrbType, IEquatable<AGamma>
    {
        public AGamma(Instance instance) : base(instance) { }
        public AGamma() { }

        public AGamma Clone()
        {
            return new AGamma(_instance.clone());
        }

        public ArrayType GetUrbClass()
        {
            return (ArrayType)_instance.Class;
        }

        public override string ToString()
        {
            return _instance.ToString();
        }

        public override int GetHashCode()
        {
            return _instance.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AGamma)obj);
        }

        public bool Equals(AGamma other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return _instance.Equals(other._instance);
        }

        /// <summary>
        /// As in AComplexW, setting Length throws unless the instance is an ArrayInstance.
        /// </summary>
        public int Length
        {
            get { return _instance.ItemsCount; }
            set { ((ArrayInstance)_instance).Length = value; }
        }

        [Localizable(false)]
        public static void ValidateGeneratedTypeWithUddb(iType type)
        {
            if (type.Name != "aGamma")
                throw new Exception(string.Format("UDDB type name not equal with generated. UDDB({0})!=C#({1})", type.Name, "aGamma"));

            var array = (iArrayType)type;

            if (array.ItemType.MetaType != eMetaType.Real)
                throw new Exception(string.Format("UDDB array item type of 'RDF734v4.RDF734v4.aGamma' not equal C# generated type {0}. UDDB({1})!=C#({2}) ", "AGamma", array.ItemType.MetaType, eMetaType.Real));
        }

        [Localizable(false)]
        public double this[int index]
        {
            get { return ((RealInstance)_instance.getItem(index)).RealValue; }
            set { ((RealInstance)_instance.getItem(index)).RealValue = value; }
        }

        public static bool operator ==(AGamma left, AGamma right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(AGamma left, AGamma right)
        {
            return !object.Equals(left, right);
        }
    }
}
