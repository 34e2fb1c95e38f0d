/*
 * Defines a placeholder type that never has instances: instantiate returns null, init accepts any
 * Typedef, and all four serialize and deserialize methods throw. Its name is "void" and its ID is
 * 0, and it is stored only through the base fields under node tag 2.
 */
using System;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Контейнерный тип, не имеющий внятного представления в виде экземпляров. 
    /// Например, контейнер регистра.
    /// </summary>
    public class VoidType : SimpleType
    {
        public VoidType()
        {
            Name = "void";
            ID = 0;
            Title = "void";
            Desc  = "void type";
        }
        //////////////////////////////
        //////////////////////////////
        public override Instance instantiate()
        {
            // Callers get null rather than an instance, so they must check the result before using
            // it.
            return null;
        }
        public override MetaType MetaType
        {
            get { return MetaType.Void; }
        }
        public override Type clone(Interface new_parent)
        {
            return new VoidType { Parent = new_parent };
        }
        public override bool init(Typedef st, TypeManager tm)
        {
            return true;
        }
        public override bool deserialize(Instance inst, Libs.BinaryStream st)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool deserialize(Instance inst, Libs.StringStream st)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool serialize(Libs.BinaryStream st, Instance inst)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool serialize(Libs.StringStream st, Instance inst)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void save(Libs.XWriteStream st)
        {
            // Tag 2 marks a void entry; no fields beyond the base ones are written, and load reads
            // only those.
            st.open(2);
            base.save(st);
            st.close();
        }
        public override void load(Libs.XReadStream st)
        {
            base.load(st);
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
