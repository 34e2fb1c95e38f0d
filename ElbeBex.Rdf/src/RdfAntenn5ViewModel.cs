/*
 * Holds the self-test state of a five-element antenna as RdfStateEnum properties, one each for the
 * center, A1 to A5, RefChan, ComChan and RdfUk, and raises a change notification when any of them
 * changes. Update copies a self-control snapshot in through the base class ConvertEnums,
 * SetAllToUnknown clears them to Unknown, and DesignModeTick fills them with random states and
 * sets the base busy flag.
 */
using System;

namespace ElbeBex.Rdf
{
    public class RdfAntenn5ViewModel: RdfAntennViewModelBase
    {
        /// <summary>
        /// Backing fields start at the enum's zero value until SetAllToUnknown or Update assigns
        /// them.
        /// </summary>
        private RdfStateEnum _centerState;
        private RdfStateEnum _a1State;
        private RdfStateEnum _a2State;
        private RdfStateEnum _a3State;
        private RdfStateEnum _a4State;
        private RdfStateEnum _a5State;
        private RdfStateEnum _refChanState;
        private RdfStateEnum _comChanState;
        private RdfStateEnum _rdfUkState;

        /// <summary>
        /// Draws each state as an integer from 0 to one less than the number of RdfStateEnum
        /// members and casts it; that gives named states only when the enum values run from 0
        /// without gaps. RdfUkState is left as it was.
        /// </summary>
        protected override void DesignModeTick(Random r)
        {
            var typeArray = Enum.GetValues(typeof(RdfStateEnum));
            var length = typeArray.Length ;
            CenterState = (RdfStateEnum)r.Next(0, length);
            A1State = (RdfStateEnum)r.Next(0,length);
            A2State = (RdfStateEnum)r.Next(0,length);
            A3State = (RdfStateEnum)r.Next(0,length);
            A4State = (RdfStateEnum)r.Next(0,length);
            A5State = (RdfStateEnum)r.Next(0,length);

            RefChanState = (RdfStateEnum)r.Next(0, length);
            ComChanState = (RdfStateEnum)r.Next(0, length);

            // Busy is raised only after all random states are in place.
            IsBusy = true;
        }

        /// <summary>
        /// Resets all nine states, RdfUkState included; properties already Unknown raise no
        /// notification.
        /// </summary>
        public override void SetAllToUnknown()
        {
            CenterState = RdfStateEnum.Unknown;
            A1State = RdfStateEnum.Unknown;
            A2State = RdfStateEnum.Unknown;
            A3State = RdfStateEnum.Unknown;
            A4State = RdfStateEnum.Unknown;
            A5State = RdfStateEnum.Unknown;
            ComChanState = RdfStateEnum.Unknown;
            RefChanState = RdfStateEnum.Unknown;
            RdfUkState = RdfStateEnum.Unknown;
        }

        /// <summary>
        /// The snapshot must not be null. Eight states pass through ConvertEnums; CenterState has
        /// no source value of its own and is derived from HasAntenError, true giving Error and
        /// false giving Ok, so after an update it is never Unknown.
        /// </summary>
        public override void Update(IRdfSelfControlData state)
        {
            A1State = ConvertEnums(state.A1);
            A2State = ConvertEnums(state.A2);
            A3State = ConvertEnums(state.A3);
            A4State = ConvertEnums(state.A4);
            A5State = ConvertEnums(state.A5);

            RefChanState = ConvertEnums(state.RefChan);
            ComChanState = ConvertEnums(state.CompChan);
            RdfUkState = ConvertEnums(state.RdfUkError);
            CenterState = state.HasAntenError ? RdfStateEnum.Error : RdfStateEnum.Ok;
        }

        /// <summary>
        /// Every state property compares with the stored value first, so applying the same snapshot
        /// twice refreshes nothing in the view.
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
        /// Fed from the snapshot's CompChan value.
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
        /// Set only by Update and SetAllToUnknown.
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
