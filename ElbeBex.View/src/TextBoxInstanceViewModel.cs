/*
 * Edits one scalar instance (a bitfield item, integer, real or string) as text. Each typed
 * constructor first runs the four-argument one, which wires broker handlers and selects decimal
 * display. It then installs a _getter that formats the instance value, a _setter that parses text
 * back, a default text and a validator. Edits go through the Value setter, which validates before
 * calling _setter and publishing ValueChangedByUserEvent. Refreshes from ValueUpdatedEvent and
 * NumberBaseChangeEvent refill _value from _getter without passing through the setter, so they
 * never write back.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using JetBrains.Annotations;
using ElbeBex.Core.Extentions;
using Key = System.Windows.Input.Key;

namespace ElbeBex.View
{
    public class TextBoxInstanceViewModel : SceenWithValidation, IInstanceViewModel
    {
        #region Public Fields

        public BindableCollection<EnumItem> Profiles { get; } = new BindableCollection<EnumItem>();

        #endregion

        #region Constructors

        public TextBoxInstanceViewModel(IEventable parent, string title, string description, string unit)
        {
            Description = string.IsNullOrEmpty(description) ? null : description;
            DisplayName = title;
            // Stores the unit as given. The bitfield, integer and real constructors then replace
            // it with the bracketed form, while the string constructor keeps it raw.
            Units = unit;
            Broker = new DefaultEventBroker(() => parent);
            Broker.OnEvent.OfType<ValueUpdatedEvent>().Subscribe(a =>
            {
                // Writes the backing field rather than Value, so text re-read from the instance is
                // validated and displayed but not parsed and stored again.
                _value = _getter.Invoke();
                var error = this["Value"];
                NotifyOfPropertyChange(() => Value);
            });

            Broker.OnEvent.OfType<SetToUnknownEvent>().Subscribe(_ =>
            {
                SetToUnknown();
            });
            // Base switching is off unless the integer constructor turns it on. Decimal display is
            // chosen here, before any typed constructor has assigned _getter.
            IsOtherNumberBases = false;
            SetDecNumberBase();
        }

        private void SetToUnknown()
        {
            // Goes through the Value setter, so the default text is validated and, if valid,
            // written to the instance with a ValueChangedByUserEvent. If the shown text already
            // equals the default, nothing happens.
            Value = _defaultValue;
        }

        public string Units
        {
            get { return _units; }
            set
            {
                if (value == _units) return;
                _units = value;
                NotifyOfPropertyChange(() => Units);
            }
        }

        public TextBoxInstanceViewModel(IEventable parent, string title, string description, [NotNull] IntegerInstance instance,
            [NotNull] BitfieldTypeItem bitfieldItemType, [NotNull] string unit)
            : this(parent, title, description, unit)
        {
            FillUnits(bitfieldItemType, unit);
            // The default uses current-culture ToString, while the getter below uses the invariant
            // culture.
            _defaultValue = bitfieldItemType.Default.ToString();
            Validate(() => Value,
                Validators.StrIsLong(bitfieldItemType.Min, bitfieldItemType.Max, false));
            _getter = () => instance.IntegerValue.ToString(CultureInfo.InvariantCulture);
            // Called only after the Value setter's validation succeeds, so the text has already
            // passed the validator built from Min and Max.
            _setter = a => instance.IntegerValue = long.Parse(a, NumberStyles.Any, new NumberFormatInfo());
        }

        public TextBoxInstanceViewModel(IEventable parent, string title, string description, [NotNull] IntegerInstance instance,
            [NotNull] IntegerType type, [NotNull] string unit)
            : this(parent, title, description, unit)
        {
            FillUnits(type, unit);
            _defaultValue = type.Default.ToString();
            // Subscribed here rather than in the shared constructor, so only integer editors
            // refresh when the base changes. The SetDecNumberBase call in the shared constructor
            // runs before this subscription exists.
            Broker.OnEvent.OfType<NumberBaseChangeEvent>().Subscribe(a =>
            {
                _value = _getter.Invoke();
                var error = this["Value"];
                NotifyOfPropertyChange(() => Value);
            });
            Validate(() => Value, Validators.StrIsLong(type.Min, type.Max, true));
            _getter = () =>
            {
                // The value is always formatted in decimal first, then converted: 255 gives "255"
                // in decimal, "0xFF" in hex and "0b11111111" in binary. Negative numbers come out
                // in two's complement, so -1 shows as "0xFFFFFFFFFFFFFFFF".
                string val = instance.IntegerValue.ToString(new NumberFormatInfo { });
                switch (_numberBase)
                {
                    case NumberBase.Bin:
                        return ToBinaryString(val);

                    case NumberBase.Dec:
                        return val;

                    case NumberBase.Hex:
                        return ToHexString(val);

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            };
            _setter = a =>
            {
                long outValue;
                // Prefixes decide the base, not the selected display base: "0x1A" stores 26,
                // "0b101" stores 5 and "42" stores 42.
                TryConvertToLong(a, out outValue);
                instance.IntegerValue = outValue;
            };
            IsOtherNumberBases = true;
        }

        public TextBoxInstanceViewModel(IEventable parent, string title, string description, [NotNull] RealInstance instance,
            [NotNull] RealType type, [NotNull] string unit)
            : this(parent, title, description, unit)
        {
            FillUnits(type, unit);
            _defaultValue = type.Default.ToString(CultureInfo.InvariantCulture);
            // add percision to format
            var valueFormat = "F" + type.Precision;
            Validate(() => Value, Validators.StrIsDouble(type.Min, type.Max));
            var prec = type.Precision;
            // Rounds to Precision digits and pads with the F format: Precision 2 turns 3.14159
            // into "3.14" and 2 into "2.00".
            _getter = () => Math.Round(instance.RealValue, prec).ToString(valueFormat, CultureInfo.InvariantCulture);
            _setter = a =>
                instance.RealValue = double.Parse(a, NumberStyles.Any, NumberFormatInfo.InvariantInfo);
        }

        private void FillUnits(iType type, string unit)
        {
            Units = unit.IsNullOrWhiteSpace()
                ? type.Units.IsNullOrWhiteSpace() ? null : $" [{type.Units}]"
                : $" [{unit}]";
        }

        public TextBoxInstanceViewModel(IEventable parent, string title, string description, [NotNull] StringInstance instance,
            [NotNull] StringType type, [NotNull] string unit)
            : this(parent, title, description, unit)
        {
            _defaultValue = type.Default;
            // Only fixed-length strings register a length validator.
            if (type.FixedLength)
                Validate(() => Value, Validators.LimitLengthString(type.Length));
            _getter = () => instance.StringValue;
            _setter = a => instance.StringValue = a;
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                // Re-entering the same text is a no-op, so neither validation nor the write runs.
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
                var error = this["Value"];
                // While validation reports errors, the text stays on screen but the instance keeps
                // its old value and no change event is published.
                if (HasNoErrors)
                {
                    _setter.Invoke(value);
                    Broker.Publish(new ValueChangedByUserEvent());
                }
            }
        }

        /// <summary>
        /// True only for editors built by the integer constructor, the only one whose getter reads
        /// _numberBase.
        /// </summary>
        public bool IsOtherNumberBases
        {
            get { return _isOtherNumberBases; }
            set
            {
                if (value == _isOtherNumberBases) return;
                _isOtherNumberBases = value;
                NotifyOfPropertyChange(() => IsOtherNumberBases);
            }
        }

        public bool IsBinaryNumberBase
        {
            get { return _isBinaryNumberBase; }
            set
            {
                if (value == _isBinaryNumberBase) return;
                _isBinaryNumberBase = value;
                NotifyOfPropertyChange(() => IsBinaryNumberBase);
            }
        }

        public bool IsDecimalNumberBase
        {
            get { return _isDecimalNumberBase; }
            set
            {
                if (value == _isDecimalNumberBase) return;
                _isDecimalNumberBase = value;
                NotifyOfPropertyChange(() => IsDecimalNumberBase);
            }
        }

        public bool IsHexNumberBase
        {
            get { return _isHexNumberBase; }
            set
            {
                if (value == _isHexNumberBase) return;
                _isHexNumberBase = value;
                NotifyOfPropertyChange(() => IsHexNumberBase);
            }
        }

        public void SetBinNumberBase()
        {
            // Each base setter leaves exactly one of the three flags true, then publishes
            // NumberBaseChangeEvent. The integer editor answers that event by re-formatting _value
            // through _getter.
            _numberBase = NumberBase.Bin;
            IsBinaryNumberBase = true;
            IsDecimalNumberBase = false;
            IsHexNumberBase = false;
            Broker.Publish(new NumberBaseChangeEvent());
        }

        public void SetDecNumberBase()
        {
            _numberBase = NumberBase.Dec;
            IsBinaryNumberBase = false;
            IsDecimalNumberBase = true;
            IsHexNumberBase = false;
            Broker.Publish(new NumberBaseChangeEvent());
        }

        public void SetHexNumberBase()
        {
            _numberBase = NumberBase.Hex;
            IsBinaryNumberBase = false;
            IsDecimalNumberBase = false;
            IsHexNumberBase = true;
            Broker.Publish(new NumberBaseChangeEvent());
        }

        public void KeyPress(KeyEventArgs args)
        {
            // Return publishes AcceptChangesEvent; every other key is ignored.
            if (args.Key == Key.Return)
                Broker.Publish(new AcceptChangesEvent());
        }

        public IEventBroker Broker { get; private set; }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                if (value.Equals(_readOnly)) return;
                _readOnly = value;
                NotifyOfPropertyChange(() => ReadOnly);
            }
        }

        public void SetProfile(EnumItem item)
        {
        }
        public bool IsProfilesNotEmpty { get; set; }

        public bool IsHeaderVisible
        {
            get { return _isHeaderVisible; }
            set
            {
                if (value == _isHeaderVisible) return;
                _isHeaderVisible = value;
                NotifyOfPropertyChange(() => IsHeaderVisible);
            }
        }
        #endregion

        #region Methods

        private static bool TryConvertToLong(string value, NumberBase ns, out long outValue)
        {
            outValue = 0;
            switch (ns)
            {
                case NumberBase.Bin:
                    try
                    {
                        outValue = Convert.ToInt64(value.StartsWith("0b", StringComparison.InvariantCultureIgnoreCase)
                            ? value.Substring(2)
                            : value, 2);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }


                case NumberBase.Dec:
                    return long.TryParse(value, NumberStyles.Any, new NumberFormatInfo(), out outValue);

                case NumberBase.Hex:
                    return long.TryParse(value.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase)
                        ? value.Substring(2)
                        : value, NumberStyles.HexNumber, new NumberFormatInfo(), out outValue);

                default:
                    throw new ArgumentOutOfRangeException(nameof(ns), ns, null);
            }
        }

        /// <summary>
        /// Picks the base from a case-insensitive prefix: "0B101" gives 5 and "0x1f" gives 31.
        /// Anything else is read as decimal with NumberStyles.Any, so "1,000" gives 1000.
        /// </summary>
        private static bool TryConvertToLong(string value, out long outValue)
        {
            outValue = 0;

            if (value.StartsWith("0b", StringComparison.InvariantCultureIgnoreCase))
            {
                // Convert.ToInt64 throws rather than returning false on bad digits or overflow, so
                // the exception becomes a false result with outValue left at 0.
                try
                {
                    outValue = Convert.ToInt64(value.Substring(2), 2);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return value.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase)
                ? long.TryParse(value.Substring(2), NumberStyles.HexNumber, new NumberFormatInfo(), out outValue)
                : long.TryParse(value, NumberStyles.Any, new NumberFormatInfo(), out outValue);
        }

        private static string ToDecimalString(string value)
        {
            long val;

            return TryConvertToLong(value, out val)
                ? Convert.ToString(val, CultureInfo.InvariantCulture)
                : Convert.ToString(0L, CultureInfo.InvariantCulture);
        }

        private static string ToHexString(string value)
        {
            long val;

            // Unparsable input yields "0x0"; digits are upper-cased, so 26 becomes "0x1A".
            return TryConvertToLong(value, out val)
                ? "0x" + Convert.ToString(val, 16).ToUpper(CultureInfo.InvariantCulture)
                : "0x" + Convert.ToString(0L, 16).ToUpper(CultureInfo.InvariantCulture);
        }

        private static string ToBinaryString(string value)
        {
            long val;

            // Unparsable input yields "0b0"; 5 becomes "0b101", with no padding to a fixed width.
            return TryConvertToLong(value, out val)
                ? "0b" + Convert.ToString(val, 2)
                : "0b" + Convert.ToString(0L, 2);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Set by each typed constructor: _getter turns the instance value into display text and
        /// _setter parses text back into it. All format-specific behavior lives in these two
        /// closures.
        /// </summary>
        private readonly Func<string> _getter;
        private readonly Action<string> _setter;
        private string _value;
        private string _description;
        private string _units;
        private bool _readOnly;
        private bool _isHeaderVisible;
        /// <summary>
        /// Read by the integer getter on every refresh; set only by the three Set...NumberBase
        /// methods.
        /// </summary>
        private NumberBase _numberBase;
        private bool _isHexNumberBase;
        private bool _isBinaryNumberBase;
        private bool _isDecimalNumberBase = true;
        private bool _isOtherNumberBases;
        /// <summary>
        /// Text form of the type's default, restored by SetToUnknown.
        /// </summary>
        private string _defaultValue;
        #endregion
    }
}
