/*
 * Represents one DM object tile and turns its state stream into the tile's rank, visibility and a
 * set of cause view models. The constructor derives the Id from the parent and object ids and
 * creates thirteen DmCauseViewModel children, each fed by its own projection of the state stream
 * and placed in Details. It then subscribes itself, the complex-status and environment groups and
 * a control panel to the same stream. OnNext maps the device rank to State and bubbles a
 * DeviceMissed cause when the missed flag first appears or changes. Hanlde switches ViewContext
 * between Simple, Medium and Detailed depending on where the focused tile sits.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services.DmV4;
using ElbeBex.Core;

namespace ElbeBex.DmRcu
{
    /// <summary>
    /// Модель объекта
    /// </summary>
	public class ObjectBaseViewModel :
        TileViewModel, IWidget,
        IObserver<ObjectArgs>
        
    {
        /// <summary>
        /// This token is passed to every Subscribe call in this class, including those feeding the
        /// cause view models, so one cancellation reaches all of them.
        /// </summary>
        private readonly CancellationToken _cancel;
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private readonly IDm734Object _dmObject;
        /// <summary>
        /// Last update that completed OnNext; it is null until then, which marks the first update.
        /// </summary>
        private ObjectArgs _previousArgs;
        private bool _isVisible;

        /// <summary>
        /// Items shown in the info area; the constructor fills it with the complex-status content
        /// and the environment group.
        /// </summary>
        public IObservableCollection<Screen> Info
        {
            get { return _info; }
            set
            {
                // The collection has no value equality, so only assigning a different instance
                // raises a notification.
                if (Equals(value, _info)) return;
                _info = value;
                NotifyOfPropertyChange(() => Info);
            }
        }

        private IObservableCollection<Screen> _info = new BindableCollection<Screen>();


        /// <summary>
        /// Подготавливает модель к работе (ре-инициализация)
        /// </summary>
        /// <param name="windowManager"></param>
        /// <param name="authService"></param>
        /// <param name="dmObject">Объект DM</param>
        /// <param name="cancel"></param>
        public ObjectBaseViewModel(
            IWindowManager windowManager,
            IAuthService authService, IDm734Object dmObject, CancellationToken cancel)
        {
            _windowManager = windowManager;
            _authService = authService;
            _dmObject = dmObject;
            _cancel = cancel;

            // Ids are concatenated without a separator: parent id 12 and object id 5 give "125";
            // with no parent only "5" remains, because a null interpolates as empty.
            Id = Id = $"{_dmObject.Parent?.Id}{_dmObject.Id}";

            DisplayName = dmObject.DisplayName;
            // Unknown until the first OnNext sets a converted rank.
            State = StateEnum.Unknown;
            CanGoToMe = true;
            // Starting view; Hanlde replaces it when the focused tile changes.
            ViewContext = "Simple";

            // The causes are built and subscribed before the status groups exist and before this
            // view model's own subscription.
            CreateComplexStateCauses(); // Создаем причины составного состояния объекта
            CreateEnviromentCauses(); // Создаем причины состояния свойств среды

            ComplexStatus = new ComplexStatusViewModel();
            Environment = new EnvironmentViewModel();
            Control = new ControlPanelViewModel(_windowManager, _authService, _dmObject);

            // The array element type requires both ComplexStatus.Content and Environment to be
            // GroupValueWithStateViewModel instances.
            Info.AddRange(new GroupValueWithStateViewModel[]
            {
                ComplexStatus.Content,
                Environment
            });

            // Four observers share the stream, and each subscription is tied to the cancel token
            // given to the constructor.
            _dmObject.State.Subscribe(this, _cancel);
            _dmObject.State.Subscribe(ComplexStatus, cancel);
            _dmObject.State.Subscribe(Environment, cancel);
            _dmObject.State.Subscribe(Control, cancel);
        }

        private string _viewContext;

        /// <summary>
        /// Детектор выбора представления
        /// </summary>
        public string ViewContext
        {
            get => _viewContext;
            set
            {
                // Same-value assignments raise no notification, so Hanlde can set the same context
                // again without a refresh.
                if (value == _viewContext) return;
                _viewContext = value;
                NotifyOfPropertyChange(() => ViewContext);
            }
        }

        /// <summary>
        /// Строковое представление состояния
        /// </summary>
        public string StateString { get; set; }
        
        public ControlPanelViewModel Control { get; set; }
        /// <summary>
        /// Группа составного состояния
        /// </summary>
        public ComplexStatusViewModel ComplexStatus { get; set; }
        /// <summary>
        /// Группа состояния среды
        /// </summary>
        public EnvironmentViewModel Environment { get; set; }
        
        /// <summary>
        /// Unlike the IsVisible of the cluster and group tiles, this one notifies, because OnNext
        /// changes it at run time.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        /// <summary>
        /// Описатель инициализации
        /// </summary>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        public Task<bool> Init(CancellationToken cancelToken)
        {
            // Nothing is loaded here; the tile is ready as soon as Init is called, and the result
            // is always true.
            IsInit = true;
            return Task.FromResult(true);
        }

        public bool IsInit { get; set; }

        /// <summary>
        /// Состояние объекта
        /// </summary>
        public override StateEnum State
        {
            get => base.State;
            set
            {
                // StateString has no notifying setter, so its change is announced here after every
                // State assignment, even when the rank is unchanged.
                base.State = value;
                StateString = StateEnumLocalize.GetDisplayName(value);
                NotifyOfPropertyChange(() => StateString);
            }
        }

        /// <summary>
        /// Обработчик события попадания в центр фокуса (изменения представлений)
        /// </summary>
        /// <param name="message"></param>
        public override void Hanlde(RootTileHasChangedEvent message)
        {
            // The self check comes first, so the focused tile itself gets Detailed, its siblings
            // get Medium because their parent is focused, and any other tile gets Simple.
            if (message.New == this)
            {
                ViewContext = "Detailed";
                return;
            }
            if (message.New == Parent)
            {
                ViewContext = "Medium";
                return;
            }
            ViewContext = "Simple";
        }
        
        /// <summary>
        /// Событие обновление свойств
        /// </summary>
        /// <param name="value"></param>
        public void OnNext(ObjectArgs value)
        {
            // ConvertState throws for a rank outside its four cases, so such an update stops here
            // and nothing else is applied.
            State = ConvertState(value.Device_rank);
            // IsDisabled follows the missed flag on every update, before the change check below.
            IsDisabled = value.Device_missed;

            // On the first update a cause is bubbled only when the device is already missed, and
            // State and PrevState are not set on it; a present device bubbles nothing.
            if (_previousArgs == null)
            {
                if (value.Device_missed)
                {
                    var cause = new DmCauseViewModel(this, "DeviceMissed", DmsRS.ObjectBaseViewModel_OnNext_DeviceMissed);
                    Buble(new ItemStateChangedEvent(cause));
                }
            }
            else
            {
                // Later updates bubble only when the missed flag changes; when it is unchanged the
                // method returns here, so IsVisible and _previousArgs keep their earlier values.
                if (_previousArgs.Device_missed == value.Device_missed)
                {
                    return;
                }

                // Example: previous missed false and current true give State Error and PrevState
                // Normal; the reverse case gives Normal after Error.
                var cause = new DmCauseViewModel(this, "DeviceMissed",
                    DmsRS.ObjectBaseViewModel_OnNext_DeviceMissed)
                {
                    State = value.Device_missed ? StateEnum.Error : StateEnum.Normal,
                    PrevState = _previousArgs.Device_missed ? StateEnum.Error : StateEnum.Normal
                };
                Buble(new ItemStateChangedEvent(cause));
            }

            // Reached on the first update and on every change of the missed flag.
            IsVisible = !value.Device_missed;

            // Stored only after the cause has been bubbled, so the next call compares against this
            // update.
            _previousArgs = value;
        }

        public void OnError(Exception error) { }
        public void OnCompleted() { }

        public void Dispose()
        {
            Control?.Dispose();
        }

        /// <summary>
        /// Builds the seven complex-state causes; each is parented to this tile and observes its
        /// own projection of the state stream, so it receives only the fields it shows.
        /// </summary>
        private void CreateComplexStateCauses()
        {
            // Состояние прибора
            var deviceRank = new DmCauseViewModel(this, "ComplexState.DevRank", DmsRS.ObjectBaseViewModel_CreateComplexStateCauses_Rating)
            {
                Parent = this
            };
            _dmObject.State
                .Select(a => a.Device_rank)
                .Subscribe(deviceRank, _cancel);

            // Несоответствие типа
            var deviceTypeMismath = new DmCauseViewModel(this, "ComplexState.DeviceTypeMismath", DmsRS.ObjectBaseViewModel_CreateComplexStateCauses_VID)
            {
                Parent = this
            };

            // The mismatch flag is wrapped in DeviceTypeMismathArg, which gives this cause an
            // argument type of its own.
            _dmObject.State
                .Select(a => new DeviceTypeMismathArg(a.Device_type_missmath))
                .Subscribe(deviceTypeMismath, _cancel);

            // Состояние прибора
            var complexState = new DmCauseViewModel(this, "ComplexState.ComplexState", DmsRS.ObjectBaseViewModel_CreateComplexStateCauses_State)
            {
                Parent = this
            };
            // Both kit states and the overall state arrive together, so this cause sees all three
            // in a single value.
            _dmObject.State
                .Select(a => new ComplexStateArgs(a.Kit1_state, a.Kit2_state, a.State))
                .Subscribe(complexState, _cancel);

            var mode2 = new DmCauseViewModel(this, "ComplexState.Mode2", DmsRS.ObjectBaseViewModel_CreateComplexStateCauses_WorkMode)
            {
                Parent = this
            };
            _dmObject.State
                .Select(a => a.Mode)
                .Subscribe(mode2, _cancel);

            // Состояние связи
            var linkRank = new DmCauseViewModel(this, "ComplexState.LinkState", DmsRS.ObjectBaseViewModel_CreateComplexStateCauses_Connection)
            {
                Parent = this
            };
            _dmObject.State
                .Select(a => a.Link)
                .Subscribe(linkRank, _cancel);
            
            // Первый Комплект
            var kit1Rank = new DmCauseViewModel(this, "ComplexState.Kit1Rank", DmsRS.ObjectBaseViewModel_CreateComplexStateCauses_Kit1)
            {
                Parent = this
            };
            _dmObject.State
                .Select(a => a.Kit1_rank)
                .Subscribe(kit1Rank, _cancel);

            // Второй комплект
            var kit2Rank = new DmCauseViewModel(this, "ComplexState.Kit2Rank", DmsRS.ObjectBaseViewModel_CreateComplexStateCauses_Kit2)
            {
                Parent = this
            };
            _dmObject.State
                .Select(a => a.Kit2_rank)
                .Subscribe(kit2Rank, _cancel);


            // The order in this array is the order in which the causes are added to Details.
            Details.AddRange(new[]
            {
                deviceRank,
                deviceTypeMismath,
                complexState,
                mode2,
                linkRank,
                kit1Rank,
                kit2Rank
            });
        }

        /// <summary>
        /// Builds the six environment causes; every projection carries the controller-missed flag
        /// and Env_valid alongside the sensor value, so each cause receives all three together.
        /// </summary>
        private void CreateEnviromentCauses()
        {
            var tempSensorState = new DmCauseViewModel(this, "Enviroment.TempSensor", DmsRS.ObjectBaseViewModel_CreateEnviromentCauses_TempSensor)
            {
                Parent = this
            };
            _dmObject.State
                .Select(a => new EnvSensorArgs(a.Enviroment_controller_missed, a.Env_temp_sensor, a.Env_valid))
                .Subscribe(tempSensorState, _cancel);

            var smokeSensorState = new DmCauseViewModel(this, "Enviroment.SmokeSensor", DmsRS.ObjectBaseViewModel_CreateEnviromentCauses_SmokeSensor)
            {
                Parent = this
            };
            // The smoke, movement and light sensors use their own argument types, while the
            // temperature sensor and both AC inputs share EnvSensorArgs.
            _dmObject.State
                .Select(a => new EnvSmokeSensorArgs(a.Enviroment_controller_missed, a.Env_smoke_sensor, a.Env_valid))
                .Subscribe(smokeSensorState, _cancel);

            var motionSensorState = new DmCauseViewModel(this, "Enviroment.MovementSensor", DmsRS.ObjectBaseViewModel_CreateEnviromentCauses_MoveSensor)
            {
                Parent = this
            };
            _dmObject.State
                .Select(a => new EnvMovementSensorArgs(a.Enviroment_controller_missed, a.Env_movement_sensor, a.Env_valid))
                .Subscribe(motionSensorState, _cancel);

            var lightSensorState = new DmCauseViewModel(this, "Enviroment.Light", DmsRS.ObjectBaseViewModel_CreateEnviromentCauses_ObstructionLighting)
            {
                Parent = this
            };
            _dmObject.State
                .Select(a => new EnvLightSensorArgs(a.Enviroment_controller_missed,  a.Env_light, a.Env_valid))
                .Subscribe(lightSensorState, _cancel);

            var ac1 = new DmCauseViewModel(this, "Enviroment.Ac1", DmsRS.ObjectBaseViewModel_CreateEnviromentCauses_AC2BackupMains)
            {
                Parent = this
            };
            _dmObject.State
                .Select(a => new EnvSensorArgs(a.Enviroment_controller_missed, a.Env_AC1, a.Env_valid))
                .Subscribe(ac1, _cancel);

            var ac2 = new DmCauseViewModel(this, "Enviroment.Ac2", DmsRS.ObjectBaseViewModel_CreateEnviromentCauses_Ac2)
            {
                Parent = this
            };
            _dmObject.State
                .Select(a => new EnvSensorArgs(a.Enviroment_controller_missed, a.Env_AC2, a.Env_valid))
                .Subscribe(ac2, _cancel);

            // These are added after the complex-state causes, so all six follow them in Details.
            Details.AddRange(new []
            {
                tempSensorState,
                smokeSensorState,
                motionSensorState,
                lightSensorState,
                ac1,
                ac2
            });
        }

        /// <summary>
        /// Maps the four DM rating values one to one onto StateEnum; any other value throws
        /// ArgumentOutOfRangeException with that value attached.
        /// </summary>
        private static StateEnum ConvertState(EDMRatingEnum state)
        {
            switch (state)
            {
                case EDMRatingEnum.NORMAL:
                    return StateEnum.Normal;
                case EDMRatingEnum.WARNING:
                    return StateEnum.Warning;
                case EDMRatingEnum.UNDEFINED:
                    return StateEnum.Unknown;
                case EDMRatingEnum.ERROR:
                    return StateEnum.Error;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
