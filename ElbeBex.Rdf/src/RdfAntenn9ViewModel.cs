/*
 * Holds the self-test state of a nine-element antenna: center, A1 to A9, RefChan, ComChan and
 * RdfUk, each an RdfStateEnum that notifies the view on change. It follows the same three paths as
 * the five-element view model: Update takes a self-control snapshot through the base ConvertEnums,
 * SetAllToUnknown clears every state, and DesignModeTick draws random states and marks the base
 * class busy. SelfControlWindowViewModel picks this class when the driver reports Ecp9ant.
 */
using System;

namespace ElbeBex.Rdf
{
    public class RdfAntenn9ViewModel: RdfAntennViewModelBase
    {
        /// <summary>
        /// Fields are declared out of numeric order; the order has no effect, and each starts at
        /// the enum's zero value.
        /// </summary>
        private RdfStateEnum _centerState;
        private RdfStateEnum _a1State;
        private RdfStateEnum _a2State;
        private RdfStateEnum _a3State;
        private RdfStateEnum _a4State;
        private RdfStateEnum _a5State;
        private RdfStateEnum _comChanState;
        private RdfStateEnum _refChanState;
        private RdfStateEnum _rdfUkState;
        private RdfStateEnum _a9State;
        private RdfStateEnum _a8State;
        private RdfStateEnum _a6State;
        private RdfStateEnum _a7State;

        /// <summary>
        /// Each call assigns an integer from 0 to the RdfStateEnum member count minus one, cast to
        /// the enum, for example 0 to 2 if the enum had three members; the cast names a real state
        /// only when the values are contiguous from 0. RdfUkState is not drawn.
        /// </summary>
        protected override void DesignModeTick(Random r)
        {
            var typeArray = Enum.GetValues(typeof(RdfStateEnum));
            var length = typeArray.Length;
            CenterState = (RdfStateEnum)r.Next(0, length);
            A1State = (RdfStateEnum)r.Next(0, length);
            A2State = (RdfStateEnum)r.Next(0, length);
            A3State = (RdfStateEnum)r.Next(0, length);
            A4State = (RdfStateEnum)r.Next(0, length);
            A5State = (RdfStateEnum)r.Next(0, length);
            A6State = (RdfStateEnum)r.Next(0, length);
            A7State = (RdfStateEnum)r.Next(0, length);
            A8State = (RdfStateEnum)r.Next(0, length);
            A9State = (RdfStateEnum)r.Next(0, length);
            RefChanState = (RdfStateEnum)r.Next(0, length);
            ComChanState = (RdfStateEnum)r.Next(0, length);

            // Set after the twelve random states, so busy comes on only once they are assigned.
            IsBusy = true;
        }

        /// <summary>
        /// Clears thirteen states to Unknown, RdfUkState included; unchanged properties stay
        /// silent.
        /// </summary>
        public override void SetAllToUnknown()
        {
            CenterState = RdfStateEnum.Unknown;
            A1State = RdfStateEnum.Unknown;
            A2State = RdfStateEnum.Unknown;
            A3State = RdfStateEnum.Unknown;
            A4State = RdfStateEnum.Unknown;
            A5State = RdfStateEnum.Unknown;
            A6State = RdfStateEnum.Unknown;
            A7State = RdfStateEnum.Unknown;
            A8State = RdfStateEnum.Unknown;
            A9State = RdfStateEnum.Unknown;
            ComChanState = RdfStateEnum.Unknown;
            RefChanState = RdfStateEnum.Unknown;
            RdfUkState = RdfStateEnum.Unknown;
        }

        /// <summary>
        /// Requires a non-null snapshot. Twelve states come through ConvertEnums; CenterState is
        /// computed last from HasAntenError alone, true giving Error and false giving Ok, so it
        /// ends as Ok or Error and never Unknown.
        /// </summary>
        public override void Update(IRdfSelfControlData state)
        {
            A1State = ConvertEnums(state.A1);
            A2State = ConvertEnums(state.A2);
            A3State = ConvertEnums(state.A3);
            A4State = ConvertEnums(state.A4);
            A5State = ConvertEnums(state.A5);
            A6State = ConvertEnums(state.A6);
            A7State = ConvertEnums(state.A7);
            A8State = ConvertEnums(state.A8);
            A9State = ConvertEnums(state.A9);

            RefChanState = ConvertEnums(state.RefChan);
            ComChanState = ConvertEnums(state.CompChan);
            RdfUkState = ConvertEnums(state.RdfUkError);
            CenterState = state.HasAntenError ? RdfStateEnum.Error : RdfStateEnum.Ok;
        }

        /// <summary>
        /// Each state setter bails out on an equal value, so a repeated snapshot triggers no
        /// PropertyChanged events.
        /// </summary>
        public RdfStateEnum CenterState
        {
            get { return _centerState; }
            set
            {
                if (value.Equals(_centerState)) return;
                _centerState = value;
                NotifyOfPropertyChange(()=>CenterState);
            }
        }

        /// <summary>
        /// A1 to A5 mirror the same properties in the five-element model.
        /// </summary>
        public RdfStateEnum A1State
        {
            get { return _a1State; }
            set
            {
                if (value.Equals(_a1State)) return;
                _a1State = value;
                NotifyOfPropertyChange(()=>A1State);
            }
        }

        public RdfStateEnum A2State
        {
            get { return _a2State; }
            set
            {
                if (value.Equals(_a2State)) return;
                _a2State = value;
                NotifyOfPropertyChange(()=>A2State);
            }
        }

        public RdfStateEnum A3State
        {
            get { return _a3State; }
            set
            {
                if (value.Equals(_a3State)) return;
                _a3State = value;
                NotifyOfPropertyChange(()=>A3State);
            }
        }

        public RdfStateEnum A4State
        {
            get { return _a4State; }
            set
            {
                if (value.Equals(_a4State)) return;
                _a4State = value;
                NotifyOfPropertyChange(()=>A4State);
            }
        }

        public RdfStateEnum A5State
        {
            get { return _a5State; }
            set
            {
                if (value.Equals(_a5State)) return;
                _a5State = value;
                NotifyOfPropertyChange(()=>A5State);
            }
        }

        /// <summary>
        /// A6 to A9 exist only in this nine-element model.
        /// </summary>
        public RdfStateEnum A6State
        {
            get { return _a6State; }
            set
            {
                if (value.Equals(_a6State)) return;
                _a6State = value;
                NotifyOfPropertyChange(()=>A6State);
            }
        }

        public RdfStateEnum A7State
        {
            get { return _a7State; }
            set
            {
                if (value.Equals(_a7State)) return;
                _a7State = value;
                NotifyOfPropertyChange(()=>A7State);
            }
        }

        public RdfStateEnum A8State
        {
            get { return _a8State; }
            set
            {
                if (value.Equals(_a8State)) return;
                _a8State = value;
                NotifyOfPropertyChange(()=>A8State);
            }
        }

        public RdfStateEnum A9State
        {
            get { return _a9State; }
            set
            {
                if (value.Equals(_a9State)) return;
                _a9State = value;
                NotifyOfPropertyChange(()=>A9State);
            }
        }

        /// <summary>
        /// Mapped from the snapshot's CompChan field.
        /// </summary>
        public RdfStateEnum ComChanState
        {
            get { return _comChanState; }
            set
            {
                if (value == _comChanState) return;
                _comChanState = value;
                NotifyOfPropertyChange(()=>ComChanState);
            }
        }

        public RdfStateEnum RefChanState
        {
            get { return _refChanState; }
            set
            {
                if (value == _refChanState) return;
                _refChanState = value;
                NotifyOfPropertyChange(()=>RefChanState);
            }
        }

        /// <summary>
        /// Written by Update and SetAllToUnknown but never by DesignModeTick.
        /// </summary>
        public RdfStateEnum RdfUkState
        {
            get { return _rdfUkState; }
            set
            {
                if (value == _rdfUkState) return;
                _rdfUkState = value;
                NotifyOfPropertyChange(()=>RdfUkState);
            }
        }

    }
}
