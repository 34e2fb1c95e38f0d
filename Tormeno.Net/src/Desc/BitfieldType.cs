/*
 * Describes a bitfield type made of named unsigned integer fields packed into one integer base
 * type. BitfieldType keeps its fields in order and places each new one directly after the previous
 * one, rejecting fields that would overflow the base type's bit width. Each BitfieldTypeItem acts
 * as an integer type whose range comes from its bit count, and it may be bound to an enumeration
 * whose values must fit that range. The constructors that take UDDB descriptions build the field
 * list from the description. An enumeration attribute on a field is resolved later through the
 * interface's late-binding requests.
 */
using System;
using System.Collections.Generic;

using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Tormeno.UDDB.Libs;

namespace Tormeno.Net.Desc
{
    public static class BitfieldStuff
    {
        public static BitfieldTypeItem addItem(this iBitfieldType self, string name, int bit_size)
        {
            // The host's addItem then assigns the real offset, so the item is appended after the
            // existing fields.
            return self.addItem(new BitfieldTypeItem { Name = name, BitSize = bit_size, Host = self });
        }
    }

    // IntegerType
    public class BitfieldTypeItem : iTypeProxy, iEntity, iIntegerType,iMeasurable
    {
        public BitfieldTypeItem()
        {
            Attributes = new AttributeList();
        }

        public BitfieldTypeItem(UDDB.BitfieldItemType t, iInterface ifc)
                      : this()
        {
            this.copyFrom(t);
            BitSize = t.BitLength;
            // When the item is added through the BitfieldType constructor, the host's addItem
            // replaces this offset with the packed position.
            Offset = t.Offset;
            Units = t.Unit;
              
            try
            {
              var ea = Attribute.EnumerationAttribute.tryGet(Attributes);
              if (ea != null)
              {
                                   // The enumeration is looked up only when the interface runs its
                                   // late-binding requests, and it is attached only if that lookup
                                   // returns one.
                                   ifc.addLateBindingRequest((_dev, _ifc) =>
                                   {
                                            var inst = ea.load(_dev, _ifc);
                                            if (inst != null)
                                                     associateWithEnum(inst);
                                              });
              }
            }
            catch (DescException ex)
            {
              // A failure here is logged with the interface and this field instead of thrown, so
              // construction still completes.
              ex.Interface = ifc;
              ex.Entity = this;
              ifc.ExceptionLog.addException(ex);
        }
    }
        public iBitfieldType Host { get; set; }

        // Размер битового поля
        public int BitSize { get; set; }

        // Смещение поля в битфилде
        public int Offset { get; set; }

        // Ассоциированное с элементом битфилда перечисление
        public EnumType AssocEnum { get; private set; }

        public void associateWithEnum(EnumType en)
        {
            if (en == null)
            {
                // Null removes any existing association.
                AssocEnum = null;
            }
            else
            {
                foreach (var ei in en.Elements)
                {
                    // Every enumeration value must lie in 0..Max; for a 3-bit field Max is 7, so a
                    // value of 8 throws and the previous association stays.
                    if (ei.Value < 0)
                        throw new Exception(
                            "Элемент перечисления " + en.Name + "." + ei.Name
                            + " проаcсоциированный с элементов битфилда " + Host.Name + "." + Name
                            + " имеет отрицательное значение, что недопустимо.");
                    if (ei.Value > Max)
                        throw new Exception(
                            "Элемент перечисления " + en.Name + "." + ei.Name + " проасcоциированный с элементов битфилда "
                            + Host.Name + "." + Name + " имеет значение превышаюшее максимально возможное для данного элемента битфилда.");
                }
                AssocEnum = en;
            }
        }

        public iType Type
        {
            // Fields have no type of their own and report the host's base integer type; the setter
            // ignores its value.
            get { return Host.UnderlayingType; }
            set { }
      }

      public int ID { get; set; }

      public string Name { get; set; }

      public string Title { get; set; }

      public string Text { get; set; }

      public AttributeList Attributes { get; set; }

      /// <summary>
      /// Byte size of the field. This is BitSize/8 rounded up, so 8 bits give 1 and 9 bits give
      /// 2.
      /// </summary>
      public int Size
      {
              get { return (BitSize + 7)/8; }
              set { }
      }

      public bool Signed
      {
              // Fields are always unsigned with a default of 0, and these setters ignore their
              // values.
              get { return false; }
              set { }
      }

      public long Default
      {
              get { return 0; }
              set { }
      }

      public Instance instantiate()
      {
              return new IntegerInstance(this);
      }

      public string Units { get; set; }

      public iType SuperType
      {
              get { return null; }
      }

      public bool Polymorphous
      {
              get { return false; }
      }

      public eMetaType MetaType
      {
              get { return eMetaType.Integer; }
      }

      public bool DuckEqual(iType o)
      {
                // Any integer type with the same byte size and signedness matches, so a 9-bit
                // field matches an unsigned 2-byte integer.
                var type = o as iIntegerType;
              if (type == null) return false;
              return type.Size == Size && type.Signed == Signed;
      }

      public long Min
      {
              get { return 0; }
      }
        
      public long Max
      {
              // For a BitSize of 3 this gives (1<<3)-1 = 7.
              get { return ((long)1 << BitSize) - 1; }
      }

      public int check(long value, out long saturated_value)
      {
            // Returns -1, 0 or 1 for below, inside or above the range and clamps the output value;
            // for a 3-bit field, 10 gives 7 and returns 1.
            saturated_value = value;
            if(value<Min)
            {
                      saturated_value = Min;
                      return -1;
            }
            if (value > Max)
            {   
                 saturated_value = Max;
                      return 1;
            }
            return 0;
      }

      public void calcTypeHash(Hash hash)
      {
        // Adds this field's base hash, offset and bit size to the host's running hash, while
        // getTypeHash computes the same values into a fresh hash.
        TypeStuff.__calcHash(this, hash);
        hash.add(Offset);
        hash.add(BitSize);
      }

      public ulong getTypeHash()
      {
        var hash = new Hash();
        TypeStuff.__calcHash(this,hash);
        hash.add(Offset);
        hash.add(BitSize);
        return hash.Value;
      }

        public override string ToString()
        {
              return "bitfield item " + Name + "[" + BitSize + "]";
        }
    }

    public class BitfieldType : iBitfieldType
    {
        private List<BitfieldTypeItem> items;
        private bool polymorph;
        private Hash hash = new Hash();
        public BitfieldType()
        {
              Attributes = new AttributeList();
            items = new List<BitfieldTypeItem>();
            polymorph = false;
          }

      public BitfieldType(iInterface ifc, UDDB.BitfieldType t)
              : this()
        {
              this.copyFrom(t);
              // The list is recreated empty before the fields are added.
              items = new List<BitfieldTypeItem>();
              Default = 0;
              // The as-cast leaves UnderlayingType null if the resolved type is not an
              // IntegerType.
              UnderlayingType = InterfaceStuff.resolve(ifc, t.Type) as IntegerType;
              SuperType = InterfaceStuff.resolve(ifc, t.BaseType);
              Units = t.Unit;
              polymorph = t.isOverridingRequired();
              // Fields are added in description order through addItem, which also checks that each
              // one fits.
              for (var i = 0; i < t.FieldCount; ++i)
                addItem(new BitfieldTypeItem(t.getField(i), ifc));
        }

        public long Default { get; set; }

        public IntegerType UnderlayingType { get; set; }

        public BitfieldTypeItem addItem(BitfieldTypeItem item)
        {
            // UnderlayingType must be set before this call, because the width check reads its
            // size.
            if (item == null)
                throw new ArgumentNullException();
            if (item.BitSize < 1)
                throw new ArgumentException("Попытка добавить поле нулевой длинны.");
            var offset = 0;
            if (items.Count != 0)
                offset = items[items.Count - 1].Offset + items[items.Count-1].BitSize;
            item.Host = this;
            item.Offset = offset;
            if (offset + item.BitSize > UnderlayingType.Size*8)
                throw new ArgumentException("Суммарная длинна полей битфилда превышает размер базового типа");
            items.Add(item);
            return item;
        }
        public void clearItem()
        {
            // After this the next added field starts again at offset 0.
            items.Clear();
        }

        public IEnumerable<BitfieldTypeItem> BitfieldItems
        {
            get { return items; }
        }


        public Instance instantiate()
        {
            return new BitfieldInstance(this);
        }

        public string Units { get; set; }

        public iType SuperType { get; set; }

        public bool Polymorphous
        {
              get { return polymorph; }
              set { polymorph = value; }
        }

        public eMetaType MetaType
        {
              get { return eMetaType.Bitfield; }
        }

        public bool DuckEqual(iType o)
        {
              var type = o as iBitfieldType;
              if (type == null) return false;
                // Only the base types are compared; field names, sizes and count are not.
                return type.UnderlayingType.DuckEqual(UnderlayingType);
        }

        public int ID { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public AttributeList Attributes { get; set; }

        public int ItemsCount
        {
              get { return items.Count; }
        }

        public IEnumerable<iTypeProxy> Items
        {
              get { return items; }
        }

        public iTypeProxy getItem(int index)
        {
              return items[index];
        }

        public ulong getTypeHash()
        {
            // The hash is built on the first call and reused afterward, so fields added or cleared
            // later do not change the returned value.
            if (hash.isZero)
            {
                TypeStuff.__calcHash(this, hash);
                hash.add(UnderlayingType);
                foreach (var item in items)
                item.calcTypeHash(hash);
            }
          return hash.Value;
        }

        public override string ToString()
        {
                   return Name + " - bitfield type with " + ItemsCount + " items";
        }
    }
}
