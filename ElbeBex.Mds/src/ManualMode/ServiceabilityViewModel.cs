/*
 * Shows one serviceability value as eight bit indicators under a title. The caller supplies two
 * functions that pull a title and a BIlsVorServiceability out of its own T. Update applies both
 * and pushes the extracted value to each child that accepts it.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class ServiceabilityViewModel<T> : ConductorAllActiveWithEvents<BitIndicatorViewModel>, IUpdatable<T>
    {
        private readonly Func<T, string> _title;
        private readonly Func<T, BIlsVorServiceability> _service;

        public ServiceabilityViewModel(Func<T, string> title, Func<T, BIlsVorServiceability> service)
        {
            _title = title;
            _service = service;

            // Indicator titles are the bit numbers 0 to 7, each reading the matching Bit property.
            ActivateItem(new BitIndicatorViewModel<BIlsVorServiceability>(_ => "0", a => a.Bit0));
            ActivateItem(new BitIndicatorViewModel<BIlsVorServiceability>(_ => "1", a => a.Bit1));
            ActivateItem(new BitIndicatorViewModel<BIlsVorServiceability>(_ => "2", a => a.Bit2));
            ActivateItem(new BitIndicatorViewModel<BIlsVorServiceability>(_ => "3", a => a.Bit3));
            ActivateItem(new BitIndicatorViewModel<BIlsVorServiceability>(_ => "4", a => a.Bit4));
            ActivateItem(new BitIndicatorViewModel<BIlsVorServiceability>(_ => "5", a => a.Bit5));
            ActivateItem(new BitIndicatorViewModel<BIlsVorServiceability>(_ => "6", a => a.Bit6));
            ActivateItem(new BitIndicatorViewModel<BIlsVorServiceability>(_ => "7", a => a.Bit7));
        }

        public void Update(T value)
        {
            DisplayName = _title(value);

            var values = _service(value);

            // The as cast yields null for any child not implementing
            // IUpdatable<BIlsVorServiceability>; the eight children built in the constructor all
            // implement it.
            foreach (var updatable in Items.Select(a => a as IUpdatable<BIlsVorServiceability>).IgnoreNulls())
            {
                updatable.Update(values);
            }
        }

        /// <summary>
        /// Empty, because the indicators are display only.
        /// </summary>
        public void WriteChanges(T value) { }
    }
}
