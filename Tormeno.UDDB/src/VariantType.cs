/*
 * Defines a variant whose instances hold a raw byte buffer. VariantType itself is fixed (name
 * "variant", ID 1), and its own serialize and deserialize methods throw; VariantInstance handles
 * conversion itself. In text form the buffer is "<" followed by decimal byte tokens and ">"; in
 * binary form it is a length byte followed by the bytes. convertFrom fills the buffer by
 * serializing another instance into it, and convertTo replays the buffer into a target instance.
 */
using System;
using System.Collections.Generic;

using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Вариативный тип. 
    /// Накладывает минус на производительность, но если все остальные
    /// инструментальные средства приходят в негодность (по объективным причинам), то
    /// всегда можно использовать строковый тип.
    /// При записи в формате <...> содержит дамп своей структуры.
    /// </summary>
    public class VariantType : SimpleType
    {
        public VariantType()
        {
            Name = "variant";
            ID = 1;
            Title = "viriant";
            Desc  = "variant type";
        }
        //////////////////////////////
        //////////////////////////////
        public override Instance instantiate()
        {
            return new VariantInstance();
        }
        public override MetaType MetaType
        {
            get { return MetaType.Variant; }
        }
        public override Type clone(Interface new_parent)
        {
            return new VariantType { Parent = new_parent };
        }
        public override bool init(Typedef st, TypeManager tm)
        {
            return true;
        }
        public override bool deserialize(Instance inst, BinaryStream st)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool deserialize(Instance inst, StringStream st)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool serialize(BinaryStream st, Instance inst)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override bool serialize(StringStream st, Instance inst)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void save(XWriteStream st)
        {
            // Written under node tag 3; integer types use 4 and void uses 2.
            st.open(3);
            base.save(st);
            st.close();
        }
        public override void load(XReadStream st)
        {
            base.load(st);
        }
        public override string ToString()
        {
            return Name;
        }
    }
    //////////////////////////////
    //////////////////////////////
    //////////////////////////////
    //////////////////////////////
    /// <summary>
    /// Экземпляр вариативного типа. 
    /// </summary>
    public class VariantInstance : Instance
    {
        private BinaryStream buffer;
        /// <summary>
        /// A single static VariantType is shared by every VariantInstance, and Type always returns
        /// it.
        /// </summary>
        private static Type variantType = new VariantType();

        public VariantInstance() : base(variantType)
        {
            buffer = new BinaryStream();
            resetToDefault();
        }

        public VariantInstance(Instance instance) : this()
        {
            convertFrom(instance);
        }

        public override Type Type
        {
            get { return variantType; }
        }
        //////////////////////////////
        public override Int64 Integer
        {
            // Reads from the start of the buffer. An empty buffer yields 0, the first byte is the
            // declared count, and a buffer shorter than that count also yields 0.
            get
            {
                buffer.ReadPosition = 0;
                if(buffer.Length == 0)
                    return 0;

                byte bufcnt = buffer.pop_byte();
                if(buffer.Length < bufcnt)
                return 0;

                switch(buffer.Length)
                {
                    case 1: return buffer.pop_sbyte();
                    case 2: return buffer.pop_short();
                    case 4: return buffer.pop_int();
                    case 8: return buffer.pop_long();
                    default: break;
                }
                return 0;
            }
            set
            {
                // Stores a count byte of 8 followed by the long, so the buffer holds 9 bytes.
                buffer.clear();
                buffer.push_byte(8);
                buffer.push_long(value);
            }
        }
        public override double Real
        {
            get
            {
                buffer.ReadPosition = 0;
                if(buffer.Length == 0)
                    return 0;

                byte bufcnt = buffer.pop_byte();
                if(buffer.Length < bufcnt)
                return 0;

                switch(buffer.Length)
                {
                    case 8:
                    {
                        double ret = buffer.pop_double();
                        // NaN is reported as 0.
                        if(Double.IsNaN(ret))
                            return 0;
                        else
                            return ret;
                    }
                    default: break;
                }
                return 0;
            }
            set
            {
                // Stores a count byte of 8 followed by the double, 9 bytes in all.
                buffer.clear();
                buffer.push_byte(8);
                buffer.push_double(value);
            }
        }
        public override string String
        {
            get
            {
                // The text is produced by the instance's own text serialize into a scratch stream.
                StringStream st = new StringStream(2048);
                serialize(st);
                return st.ToString();
            }
            set
            {
                // The result of tryParse is ignored. deserialize clears the buffer first, so a
                // failed parse leaves it empty or holding the bytes read before the failure.
                tryParse(value);
            }
        }
        public override bool tryParse(string val)
        {
            // The value is wrapped in a stream so deserialize can tokenize it; a null value throws
            // here.
            StringStream st = new StringStream(val.Length + 4);
            st.push(val);
            return deserialize(st);
        }
        public override void resetToDefault()
        {
            // The default value is an empty buffer.
            buffer.clear();
        }
        public override Instance this[int inx]
        {
            get { return null; }
        }
        public override Instance this[string item_name]
        {
            get { return null; }
        }
        public override int ItemCount
        {
            get
            {
                return 0;
            }
            set
            {
                // Setting the count is ignored.
                return;
            }
        }
        //////////////////////////////
        public override bool deserialize(StringStream st)
        {
            // The first token must be "<". After it, integer tokens become bytes and commas are
            // skipped, and the first token of any other kind must be ">". "<1, 2 3>" gives the
            // bytes 1, 2, 3, while a number above 255 makes byte.Parse throw and the result false.
            buffer.clear();
            string tok;
            StringStream.Token tok_type = st.pop_token(out tok);
            if(tok != "<")
                return false;
            try {
                while(true)
                {
                    tok_type = st.pop_token(out tok);
                    if(tok_type == StringStream.Token.IntegerDigit)
                    {
                        buffer.push_byte(byte.Parse(tok));
                        continue;
                    }
                    if(tok_type == StringStream.Token.Comma)
                        continue;
                    break;
                }
                if(tok != ">")
                    return false;
            } catch { return false;
            }
            return true;
        }
        public override bool serialize(StringStream st)
        {
            st.push('<');

            try {
                buffer.ReadPosition = 0;
                for(int i = 0; i < buffer.Length; i++)
                {
                    st.push(buffer.pop_byte());
                    st.push(' ');
                }
            } catch { return false;
            }
            st.push(' ');
            st.push('>');
            return true;
        }
        public override bool deserialize(BinaryStream st)
        {
            // The length byte is read outside the try, so a failure there is not turned into false
            // here; the next buffer_length bytes are then copied.
            byte buffer_length = st.pop_byte();
            try {
                buffer.clear();
                buffer.push(st, buffer_length);
            } catch { return false;
            }
            return true;
        }
        public override bool serialize(BinaryStream st)
        {
            bool ret_val = true;
            int head = 0;
            
            // Reserves a length byte at head, writes the buffer, then patches the byte with the
            // number of bytes written after it. A 9-byte buffer gets a head byte of 9; more than
            // 255 bytes wrap in the byte cast.
            head = st.WritePosition;
            st.push_byte(0);
            try {
                buffer.ReadPosition = 0;
                st.push(buffer);
            } catch { ret_val = false;
            }
            st[head] = (byte)(st.WritePosition - head - 1);
            return ret_val;
        }
        //////////////////////////////
        /// <summary>
        /// Запустить в этом варианте выбранную структуру, согласно bufferу.
        /// Если buffer пуст - выполняется сброс значения типа. Структура не может ужиматься.
        /// </summary>
        public bool convertTo(Instance inst)
        {
            // Succeeds only if the target parses without error and consumes every byte. A 4-byte
            // integer stored by convertFrom needs exactly those 4 bytes, and anything left over
            // gives false.
            bool ret_val = true;
            try {
                buffer.ReadPosition = 0;
                ret_val = inst.deserialize(buffer);
            } catch { ret_val = false;
            }
            return ret_val && buffer.ReadPosition == buffer.WritePosition;
        }
        /// <summary>
        /// Вкрутить сюда выбранный экземпляр варианта.
        /// </summary>
        public bool convertFrom(Instance inst)
        {
            // The buffer holds the instance's binary form with no length prefix.
            buffer.clear();
            return inst.serialize(buffer);
        }
        //////////////////////////////
        public override bool _offset_walker(iOffsetExtractor builder, Stack<int> index)
        {
            // With no index the variant counts as a variable-size part of the buffer's length.
            // Otherwise one index entry is taken from the stack as a constant offset, and an empty
            // stack adds nothing.
            if(index == null)
                builder.indirect_offset(buffer == null ? 0 : buffer.Length);
            else
            if(index.Count > 0)
            {
                builder.const_offset(index.Peek());
                index.Pop();
            }
            return true;
        }
    }
}
