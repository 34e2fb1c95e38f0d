/*
 * Presents one export target as a tab. At construction it copies the title and the name/value
 * pairs of the target's directions. It then follows the export's observable state, keeping the
 * reason code, tooltip and connection flag in step until Dispose ends the subscription. Direction
 * is a change-notifying pair that lets each direction be bound into the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Net.Services.DmV4;
using ElbeBex.Core.Extentions;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    public class Direction : PropertyChangedBase
    {
        private string _name;
        private string _value;

        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }
    }

    public class ExportViewModel : ScreenWithEvents, IDisposable
    {
        /// <summary>
        /// Held so that Dispose can stop the state updates.
        /// </summary>
        private readonly IDisposable _ipSubscription;

        private readonly BindableCollection<Direction> _directions =
            new BindableCollection<Direction>
            {
            };

        public ExportViewModel(Dm734Export export)
        {
            DisplayName = export.Title;
            Export = export;

            // The starting reason and tooltip are copied from the state's current value as they
            // are. Only later updates turn a blank tooltip into null.
            IPReason = export.State.Value.Key;
            ToolTip = export.State.Value.Value;

            // The directions are copied once, so this collection holds what export.Directions
            // contained at construction.
            _directions.AddRange(export.Directions.Select(a => new Direction { Name = a.Key, Value = a.Value }));

            _ipSubscription = export
                .State
                .Subscribe(a =>
                {
                    IPReason = a.Key;
                    ToolTip = string.IsNullOrWhiteSpace(a.Value) ? null : a.Value;
                    // Ok maps to connected, and NotAssigned or NotResponding map to disconnected.
                    // Any other reason throws inside the subscription callback after IPReason and
                    // ToolTip are set but before IsConnected is touched.
                    switch (IPReason)
                    {
                        case IPReasonEnum.Ok:
                            IsConnected = true;
                            break;
                        case IPReasonEnum.NotAssigned:
                        case IPReasonEnum.NotResponding:
                            IsConnected = false;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                });
        }

        /// <summary>
        /// Stays false after construction until the subscription delivers an Ok state, because the
        /// constructor sets only the reason and the tooltip.
        /// </summary>
        private bool _isConnected;

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (value == _isConnected) return;
                _isConnected = value;
                NotifyOfPropertyChange(() => IsConnected);
            }
        }

        private IPReasonEnum _ipReason;

        public IPReasonEnum IPReason
        {
            get { return _ipReason; }
            set
            {
                if (value == _ipReason) return;
                _ipReason = value;
                NotifyOfPropertyChange(() => IPReason);
            }
        }

        private string _toolTip;

        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                if (value == _toolTip) return;
                _toolTip = value;
                NotifyOfPropertyChange(() => ToolTip);
            }
        }

        public Dm734Export Export { get; }

        public BindableCollection<Direction> Directions
        {
            get { return _directions; }
        }

        /// <summary>
        /// Ends the state subscription so that later state changes no longer reach this view model.
        /// </summary>
        public void Dispose()
        {
            _ipSubscription?.Dispose();
        }
    }
}
