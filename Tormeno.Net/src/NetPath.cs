namespace Tormeno.Net {
    using System;
    using System.Linq;
    using System.Text;
	using Tormeno.Net.Libs;

    /// <summary>
    /// Класс "Сетевой пути"
    /// </summary>
    public class NetPath : IEquatable<NetPath> {
		
		/// <summary>Максимальная длина пути</summary>
		public const int MaxLength = 13;


		/// <summary>
		/// Описание: Получение нет-пути из строки (текст в HEX формате без 0x или без пробелов)
		/// </summary>
		public static NetPath make(String path) {
			// Strict variant: too long or any non-hex character yields null, whereas the string
			// constructor truncates.
			int ln = path.Length;
			if (ln > MaxLength)
				return null;
			Byte[] bytes = new Byte[ln];

			path = path.ToUpper();
			for (int c = 0; c < ln; c++) {
				int val = Array.IndexOf(hex, path[c]);
				if (val < 0)
					return null;
				bytes[c] = (byte)val;
			}

			return new NetPath(bytes);
		}

        #region Constructors


        /// <summary>
        /// Описание: Конструктор по умолчанию - создание пустого пути
        /// </summary>
        public NetPath() {
            clear();
        }

        /// <summary>
        /// Описание: Конструктор копирования
        /// </summary>
        public NetPath(NetPath src) {
            // The path is one value word, so copying it gives an independent copy.
            data = src.data;
        }

        /// <summary>
        /// Описание: Конструктор заполняющий путь одним шагом, по указанному направлению
        /// </summary>
        public NetPath(byte direction) {
            push_back(direction);
        }

        /// <summary>
        /// Описание: Конструктор на основе массива байтов
        /// </summary>
        public NetPath(byte[] p, int count = -1) {
            // A count below one means the whole array; longer input is cut to 13 steps, and each
            // byte keeps only its low nibble.
            if (count < 1)
                count = p.Length;
            if (count > MaxLength)
                count = MaxLength;
            data = 0;
            length = count;
            for (int c = 0; c < count; c++) {
                this[c] = (byte)(p[c] & 0xF);
            }
        }

        /// <summary>
        /// Описание: Конструктор на основе строки в hex формате
        /// </summary>
        public NetPath(string p) {
            int ln = p.Length;
            if (ln > MaxLength)
                ln = MaxLength;

            p = p.ToUpper();
            data = 0;
            for (int c = 0; c < ln; c++) {
                int val = Array.IndexOf(hex, p[c]);
                // Stops at the first non-hex character and leaves the length at zero, so the
                // result is an empty path.
                if (val < 0)
                    return;
                this[c] = (byte)val;
            }
            length = (byte)ln;
        }
        #endregion


        #region Serialize
        public NetPath clone() {
            return new NetPath(this);
        }

        /// <summary>
        /// Описание: Полная очистка нет-пути
        /// </summary>
        public void clear() {
            data = 0; // и длина тоже ноль
        }

        /// <summary>
        /// Описание: Копирование нет-пути
        /// </summary>
        public void copyFrom(NetPath p) {
            data = p.data;
        }

        public bool serialize(byte[] dest, ref int index) {
            // Length nibble plus one nibble per step, rounded up to bytes: 3 steps take (3+2)/2 =
            // 2 bytes.
            int src_sz = (length + 2) / 2; // размер упакованного пути в байтах
            var loc_data = data;
            for (int c = 0; c < src_sz; c++, loc_data >>= 8)
                dest[index++] = (byte)(loc_data & 0xFF);
            return true;
        }

        /// <summary>
        /// Описание: Сериализация
        /// </summary>
        public bool serialize(SerialStream st) {
            int src_sz = (length + 2) / 2; // размер упакованного пути в байтах
            var loc_data = data;
            for (int c = 0; c < src_sz; c++, loc_data >>= 8)
                st.push_byte((byte)(loc_data & 0xFF));
            return true;
        }


        public bool deserialize(byte[] src, ref int index) {
            // размер полноценного пути в байтах
            int path_ln = (src[index]) & 0xF; // длина пути
            int mem_sz = (path_ln + 2) / 2; // требуются выделить
            data = 0;
            for (int c = 0; c < mem_sz; c++)
                data |= ((ulong)src[index++]) << (c * 8); // прочитали следующий байт нет пути

            // An empty path counts as a failure here, but the stream variant accepts it.
            if (path_ln == 0) return false;
            if (path_ln > MaxLength) return false;
            return true;
        }

        /// <summary>
        /// Описание: Десериализация
        /// </summary>
        public bool deserialize(SerialStream st) {
            // размер полноценного пути в байтах
            int path_ln = (st.Host[st.ReadPosition]) & 0xF; // длина пути
            int mem_sz = (path_ln + 2) / 2; // требуются выделить
            data = 0;
            for (int c = 0; c < mem_sz; c++)
                data |= ((ulong)st.pop_byte()) << (c * 8); // прочитали следующий байт нет пути

            if (path_ln > MaxLength) return false;
            return true;
        }
        #endregion Serialize

        #region Путевые вытаскивания/затаскивания
        /// <summary>
        /// Описание: Доступ к первому элементу пути
        /// </summary>
        public byte Front { get { return this[0]; } }

        /// <summary>
        /// Описание: Доступ к последнему элементу пути
        /// </summary>
        public byte Back { get { return this[length - 1]; } }

        /// <summary>
        /// Описание: Вставить элемент в конец пути
        /// </summary>
        public bool push_back(int b) {
            if (length >= MaxLength)
                return false; // отбой
            this[length++] = (byte)b;
            return true;
        }

        /// <summary>
        /// Описание: Вставить элемент в начало пути
        /// </summary>
        public bool push_front(int b) {
            int ln = length;
            if (ln >= MaxLength)
                return false; // отбой

            // Steps move up by one nibble; the old length nibble lands in slot 0 and is
            // overwritten just below.
            this.data <<= 4; // сдвинули
            this[0] = (byte)b;
            length = ln + 1;
            return true;
        }

        /// <summary>
        /// Описание: Извлечь элемент с конца пути
        /// </summary>
        public byte pop_back() {
            var ln = this.length;
            // An empty path gives 0, the same value as a real step 0.
            if (ln == 0)
                return 0;
            byte r = Back;
            ln--;
            // Keeps the length nibble plus the remaining steps: for ln=2, the mask is (1<<12)-1 =
            // 0xFFF.
            data &= ((1UL << ((ln + 1) * 4)) - 1); // очистили убираемый полубайт
            length = ln;
            return r;
        }

        /// <summary>Описание: Извлечь элемент с начала пути
        /// </summary>
        public byte pop_front() {
            var ln = this.length;
            if (ln == 0)
                return 0;
            byte r = Front;
            ln--;
            data >>= 4;
            length = ln;
            return r;
        }

        /// <summary> Оператор индекса для управления любым полубайтом в пути</summary>
        public byte this[int inx] {
            get {
                // Step i lives in nibble i+1: step 0 occupies bits 4 to 7.
                inx++; // потому что нулевой полубайт - зарезервированный для длины
                return (byte)((data >> (inx * 4)) & 0xF);
            }
            set {
                inx++; // потому что нулевой полубайт - зарезервированный для длины
                data = (data & ~(0xFUL << (inx * 4))) | (((ulong)value & 0xFUL) << inx * 4);
            }
        }
        #endregion Путевые вытаскивания/затаскивания

        #region Путевые операции

        /// <summary>
        /// Описание: Метод возвращающий подпуть 
        /// </summary>
        public NetPath getSubPath(int start, int len = -1) {
            // Steps are copied one by one through push_back, so anything past the end of this path
            // reads as zero.
            if (start < 0 || start >= Length)
                return null;
            if (len <= 0)
                len = Length - start;
            NetPath np = new NetPath();
            for (int c = 0; c < len; c++)
                np.push_back(this[c + start]);
            return np;
        }

        /// <summary>
        /// Описание: Проверка на "предка". 
        /// </summary>
        public bool isAncestor(NetPath p) {
            if (p.Length > Length)
                return false;
            // The mask covers p's steps but not the length nibble: for p.Length=2 it is 0xFF0, so
            // a path counts as its own prefix.
            var mask = ((1UL << ((p.Length + 1) * 4)) - 1) & 0xFFFFFFFFFFFFFFF0UL; // мы пропускаем младший полубайт неважно какой он
            return (data & mask) == (p.data & mask); // если это prefix, то true
        }
        #endregion Путевые операции

        public void concat(NetPath o) {
            for (int i = 0; i < o.Length; i++) {
                // push_back already stops at 13 steps, so adding more beyond that leaves the path
                // unchanged.
                if (Length > 14)
                    return;
                push_back(o[i]);
            }
        }

        public void sub(NetPath o) {
            // Drops the leading steps shared with o and stops at the first difference.
            for (int i = Math.Min(Length, o.Length), j=0 ; j< i; j++) {
                if (this[0] != o[j])
                    break;
                pop_front();
            }
        }

        /// <summary>
        /// Описание: Реверс
        /// </summary>
        public NetPath swap() {
            ulong r = 0;
            int ln = this.length;
            for (int c = 0; c < ln; c++) {
                r |= this[c];
                r <<= 4;
            }
            // The loop shifts once after each step, leaving the lowest nibble free for the length;
            // for steps 1,2 the result is 0x122.
            r |= (uint)ln;
            this.data = r;
            return this;
        }

        /// <summary>
        /// Удаление "лидирующих" и "заканчивающихся" нулей
        /// </summary>
        public void normalize() {
            // Only one zero is trimmed from each end, not a whole run.
            if (Length == 0)
                return; // нечего нормализовать
            if (Front == 0)
                pop_front();
            if (Back == 0)
                pop_back();
        }

        public bool Empty { get { return this.length == 0; } }

        #region Методы распространенной работы
        /// <summary>
        /// Описание: Длина 
        /// </summary>
        public int Length { get { return this.length; } }
        #endregion

        #region Реализация IEquatable, переопределение Equals, хэшкод и ToString
        public byte[] asArray() {
            byte[] result = new byte[this.Length];
            for (int i = 0; i < this.Length; ++i)
                result[i] = this[i];
            return result;
        }

        public override bool Equals(object obj) {
            var o = obj as NetPath;
            if (o == null)
                return false;
            // Compares the raw word, length included, so paths differing only in padding zeros are
            // unequal; TrueEquals normalizes first.
            return o.data == data;
        }

        public bool Equals(NetPath other) {
            return other.data == data;
        }

        public override int GetHashCode() {
            // Folds the high bits into the low 32; only the raw word is used, matching Equals.
            return (int)((data >> 28) & 0xFFFFFFFFFFFFFFF0UL ^ data  & 0xffffffff);
        }

        public override string ToString() {
            if (length == 0)
                return "[]";
            var sb = new StringBuilder(20);
            for (int i = length, j = 0; j < i; j++)
                sb.Append(hex[this[j]]);
            return sb.ToString();
        }
        #endregion

		/// <summary>Возвращает или устанавливает состояние регистра</summary>
		public UInt64 Raw { get { return this.data; } set { this.data = value; } }

		/// <summary>
		/// The length nibble holds up to 15, but MaxLength keeps it at 13 or less.
		/// </summary>
		private int length { get { return (int)(this.data & 0xf); } set { this.data &= 0xFFFFFFFFFFFFFFF0; this.data |= (uint)value 	; } }
		/// <summary>
        /// Описание: Хранилище для нет-пути до 16 полубайт + 4 бита на длину
        /// </summary>
        private UInt64 data;

        private static char[] hex = { '0','1','2','3','4','5','6','7','8','9','A', 'B', 'C', 'D', 'E', 'F' };
	}

	public static class NetPathStuff {
		/// <summary>
		/// Описание: Добавить шаг в конец
		/// </summary>
		public static NetPath concat(this NetPath self, int direction) {
			// A path made of one zero step is treated as empty, so the result is just the new
			// step.
			if (self.Length == 1 && self[0] == 0)       // на случай, если путь есть от нас и пуст, его следует тупо сделать
				return new NetPath((byte)direction); // через конструктор по байту
			NetPath np = new NetPath(self);
			np.push_back(direction);
			return np;
		}

		/// <summary>
		/// Описание: Склейка путей
		/// </summary>
		public static NetPath concat(this NetPath self, NetPath p) {
			if (self == null || (self.Length == 1 && self[0] == 0))       // на случай, если путь есть от нас и пуст, его следует тупо сделать
				return new NetPath(p); // через конструктор копирования
			NetPath np = new NetPath(self);
			for (int c = 0; c < p.Length; c++)
				np.push_back(p[c]);
			return np;
		}

		public static NetPath normalize(this NetPath self) {
			NetPath np = new NetPath(self);
			if (np.Length == 0)
				return np;
			if (np.Front == 0)
				np.pop_front();
			if (np.Back == 0)
				np.pop_back();
			return np;
		}

		/// <summary>
		/// Compares after trimming one leading and one trailing zero step, so 0A and A are equal.
		/// </summary>
		public static bool TrueEquals(this NetPath self, NetPath o) {
			NetPath a = NetPathStuff.normalize(self);
			NetPath b = NetPathStuff.normalize(o);
			return a.Equals(b);
		}
	}
}
