namespace Net.Services.ASCD
{
  // The enums of the ASCD device's interface (uddb/ASCD.dev), value for value: the items of each
  // enum there carry these names and numbers. Each enum carries every name the tool's files use;
  // a name given as another name (Ils85 = Ils) is the same value under the name one file uses,
  // and the description lists each value once, under its first name (the tool lists an enum's
  // values by number, one entry each).

  /// <summary>The receiver units plugged into the ASCD chassis. 0 (Unknown) is the state before
  /// the chassis has told it, None that no unit is plugged in.</summary>
  public enum EConnectedBlocksEnum
  {
    Unknown = 0, Vor = 1, Ils = 2, Both = 3, None = 4,
    Not = None, Disconnected = None, UrbA = None, Rtpa = None, Bkpc30Bpr1Pzk1 = None,
    Vor85 = Vor, VorSelected = Vor, VOR_MDS = Vor, ВОР = Vor, Vor85_436 = Vor, First = Vor, Host = Vor, Bkpc30Bpr2 = Vor, OnlyMrm = Vor,
    Ils85 = Ils, IlsSelected = Ils, ILS = Ils, Block70 = Ils, Second = Ils, HostAndMeasurable = Ils, AscdDpmvvvd = Ils,
    OnlyRpm = Ils, Bkpc30Bpr1OneIrsRdrNoRef = Ils,
    AllBlocks = Both, IlsAndVor = Both, VorAndIlsConnected = Both, Multiple = Both, Measurable = Both, IlsSC = Both, UrbArinc = Both,
    Bkpc30Bpr1TwoIrsRdrNoRef = Both,
    NotChassis = Unknown, Error = Unknown, Failed = Unknown, Dme = Unknown, MarkerSC = Unknown, AscdDmi = Unknown,
    VorAndIls = Unknown, OnlyRprm = Unknown, Bkpc30Bpr1Pzk3 = Unknown
  }

  /// <summary>Where the generator's RF output is switched to.</summary>
  public enum EGeneratorCommutationEnum
  {
    None = 0, Standby = 1, ILS = 2, Loc = 3, Local = 4, MainLine = 5, Lines = 6, Navigation = 7, Vor = 8, Single_RF = 9,
    LocCuba = 10, Vra_1 = 11,
    NonCommutation = None, Off = None, gcOff = None, EGeneratorNull = None, DpmOff = None, Нет = None, Отключен = None,
    standby = Standby, MAIN = MainLine, raars_answer = Single_RF,
    Ils = ILS, ILS_UHF = ILS, ILS_VHF = ILS, ILS180 = ILS, Auto = ILS, AutoRfSynthesyzerOnly = ILS, EGenerator1 = ILS, Etalon = ILS,
    GP = ILS, Power = ILS, SKZ2 = ILS, Да = ILS,
    VOR_AM = Vor, VOR_FM = Vor, gcVor = Vor, ANALOG = Vor, ControlVOR = Vor, DUT = Vor, Fidelity = Vor, Izm3 = Vor,
    SpiresMeasurerMarker = Vor, Маркер = Vor
  }

  /// <summary>The VOR unit's test point switched to the oscilloscope (or its input). The supply
  /// points of the three supply checks (CheckingSpm, CheckingSpmLow, CheckingSpmHigh) are each
  /// their own point.</summary>
  public enum EVorCommutationEnum
  {
    Off = 0, Select = 1, feeder = 2, lf_afu = 3,
    CheckU5v = 4, CheckU15v = 5, CheckU20v = 6, CheckUM15v = 7,
    standby = 8, ILS = 9, Single_RF = 10, Pulses = 11,
    Telephone = 12, LfControl = 13, LfLoc = 14, LfLocScaling = 15,
    LfMarker = 16, LfMarkerControl = 17, MarkerTelephone = 18, Rpm = 19,
    u5vl = 20, u15vl = 21, u20vl = 22, u_15vl = 23,
    Vor5VOkh = 24, Vor15VOkh = 25, Vor20VOkh = 26, VorMinus15VOkh = 27,
    NonCommutation = Off, None = Off, Disable = Off, ldbz_answer = Single_RF, OscPulses = Pulses, EN_CONTROL = Telephone,
    ControlAndMark = LfControl, Osc2 = LfLoc, CourseAndMark = LfLocScaling, LocCourse = LfLocScaling, C4 = LfMarker, VOR = LfMarker,
    VorContainer = LfMarkerControl, Dme = MarkerTelephone, Dvor90 = MarkerTelephone, F = Rpm, V9v13_R = Rpm
  }

  /// <summary>The ILS unit's test point switched to the oscilloscope (or its input).</summary>
  public enum EIlsCommutationEnum
  {
    Off = 0, ILS = 1, radiosphere_loc = 2, Single_RF = 3, Pulses = 4, Telephone = 5, LfControl = 6, LfLoc = 7, LfLocScaling = 8,
    LfGp = 9, LfGpScaling = 10, Bit55 = 11,
    NAcdIls = Off, Disable = Off, ldbz_answer = Single_RF, CurrentCounter = Pulses, КПрд = Telephone, ON_4 = LfControl,
    Ils2_GPRMK = LfLoc, ScalingInput = LfLoc, Wskz = LfLocScaling, nch = LfLocScaling, OControl = LfGp, nchGp = LfGp,
    GPOnStb = LfGpScaling, ON_3 = LfGpScaling
  }

  public enum EInputSelectionEnum
  {
    Channel1ILS = 0, Channel2ILS = 1, Input1 = 2, Input2 = 3, OutputKit = 4, RruKit = 5,
    RruIls = Channel1ILS, ilsSelector1 = Channel1ILS, Вход_1 = Input1, InChannel1 = Input1, RruA = Input1,
    Вход_2 = Input2, InChannel2 = Input2, RruB = Input2
  }

  public enum EKitOutputEnum
  {
    Kit1 = 0, Kit2 = 1,
    типаКомплект1 = Kit1, EN_KOMPL_1 = Kit1, OutputKitOne = Kit1, типаКомплект2 = Kit2, EN_KOMPL_2 = Kit2
  }

  /// <summary>ARINC-429 source/destination identifier (SDI, bits 9-10): four codes.</summary>
  public enum ESourceIDEnum
  {
    Kit1 = 0, Kit2 = 1, UPA = 2, Pu = 3,
    типаКомплект1 = Kit1, EN_1 = Kit1, Ils = Kit1, типаКомплект2 = Kit2, EN_2 = Kit2, NorthRoute = UPA, UVS = Pu, MB = Pu
  }

  public enum EArincChannelEnum
  {
    Channel1 = 0, Channel2 = 1, NoSend = 2,
    ARINC_Out1 = Channel1, Arinc1 = Channel1, Output1 = Channel1, Канал_1 = Channel1, Ch1 = Channel1,
    Output2 = Channel2, Канал_2 = Channel2
  }

  public enum EArincTypeSendEnum
  {
    Cyclic = 0, Single = 1, Normal = 2,
    Period = Cyclic, Dis = Cyclic, eCyclic = Cyclic, Once = Single, Icao = Single, Common = Normal
  }

  public enum ESendEnum { Stop = 0, Start = 1, Normal = 2, Single = 3, eYes = Start }

  public enum EControlEnum
  {
    Work = 0, Local = 1, ForStation = 2, SelfTest = 3, Off = 4, Контроль_по_приемнику_2 = 5,
    Normal = Work, Remote = Work, State1 = Work, РДУ = Work, РУС = Local, ForIls = ForStation,
    State2 = SelfTest, Контроль_по_приемнику_1 = SelfTest, Breakdown = Off
  }

  public enum EPowerDirectionEnum
  {
    Off = 0, A = 1, B = 2, Error = 3,
    Not = Off, None = Off, Disabled = Off, off = Off,
    To115 = A, FromNetworkToLoad = A, PowerOnToRpu = A, on = A,
    From115 = B, FromLoadToNetwork = B, PowerOnToRpum = B, backupPower = B,
    Timeout = Error, Both = Error, Reserve = Error, notReady = Error
  }

  public enum ESwitchEnum { Off = 0, On = 1, off = Off, Disabled = Off, Disconnected = Off, on = On, Enabled = On }

  public enum ERpmBanEnum
  {
    Off = 0, On = 1,
    Disable = Off, Standart = Off, На_основе_оборотов = Off, Banned = On, GdAndZpm = On, Да = On, Запрет_по_священию = On
  }

  public enum ERpmSensitivityEnum
  {
    Weak = 0, Sensitive = 1, Normal = 2, Dependent_per_incident = 3,
    Слабый = Weak, Off = Weak, Level1 = Weak, Minimum = Weak, R05 = Weak, t4mkV = Weak,
    Чувствительный = Sensitive, On = Sensitive, Approach = Sensitive, МаксимальнаяРПМ = Sensitive
  }

  public enum EPkBanEnum
  {
    Ban = 0, PkBanDisabled = 1,
    PkBanEnabled = Ban, Запрещено = Ban, OpenArcPcBan = Ban, PKmodeDVTMG1 = Ban,
    Disable = PkBanDisabled, Skip = PkBanDisabled, Разрешено = PkBanDisabled
  }

  /// <summary>ARINC-429 sign/status matrix of BNR words (bits 30-31): four codes, 00 failure
  /// warning, 01 no computed data, 10 functional test, 11 normal operation (Ssm00..Ssm11).</summary>
  public enum ESsmBNREnum
  {
    Fail = 0, NoComputedData = 1, FunctionalTest = 2, NormalOperation = 3,
    Ssm00_FT_TestFail = Fail, Failure = Fail, FailureCondition = Fail, MalfunctionWarning = Fail, NotWorking = Fail,
    PM48_14_4 = Fail, Removal = Fail, TestFail = Fail,
    Ssm01_NCD_Standby = NoComputedData, NO_COMPUTED_DATA = NoComputedData, NoCalculatedData = NoComputedData,
    Standby = NoComputedData, StandBy = NoComputedData, Invalid = NoComputedData,
    Ssm10_NO = FunctionalTest, FUNCTIONAL_TEST = FunctionalTest, FunctionalTestCondition = FunctionalTest,
    SsmOk = FunctionalTest, Standard = FunctionalTest, TestOk = FunctionalTest,
    Ssm11_Normal = NormalOperation, NORMAL = NormalOperation, Нормальная_работа = NormalOperation, ClockTics = NormalOperation,
    NoComputeData = NormalOperation, Nd = NormalOperation, PlusminusSign = NormalOperation, TriggerVOR = NormalOperation,
    Triggered = NormalOperation, типаOpenCircuit = NormalOperation
  }

  /// <summary>ARINC-429 sign/status matrix of BCD words (bits 30-31): four codes. Work mode is 0
  /// (ClockTics) and self-test 2 (SsmOk), the two the word 033 editor offers.</summary>
  public enum ESsmBCDEnum
  {
    Plus = 0, NoComputedData = 1, FunctionalTest = 2, Minus = 3,
    PLUS = Plus, EN_BCD_Normal = Plus, Нормальная_работа = Plus, ClockTics = Plus, SsmOk = FunctionalTest, Service = FunctionalTest
  }

  /// <summary>0 is no modulation (the VOR indicator lights on any other value).</summary>
  public enum EModulationTypeEnum
  {
    No = 0, Modulated = 1, Fault = 2,
    Нет = No, eUndefined = No, Модуляция_3000_Гц = Modulated, Task = Modulated, eControl = Modulated, Synthesized15dDDM = Modulated
  }

  public enum EAfumStateEnum { UnCorrect = 0, Correct = 1, eAfumStateFail = UnCorrect, eAfumStateOk = Correct, Enable = Correct }

  public enum EAfuVorStateEnum { eAfuVorStateOk = 0, eAfuVorStateFail = 1 }

  /// <summary>Direction flag of the frequency word 034.</summary>
  public enum EDirectionEnum { Backward = 0, Forward = 1, Направо = Forward, Receive = Forward }

  public enum ETestResultEnum { SF = 0, Correct = 1 }

  /// <summary>Marker beacon passed (word 222), and the marker receiver's ban state (On, Reverse).</summary>
  public enum ESpanMarkerEnum { None = 0, Out = 1, Near = 2, In = 3, On = 4, Reverse = 5 }

  public enum EIlsWorkModeEnum { Ils = 0, EWorkMode = 1, Работа = Ils }

  public enum ESignEnum { SignPositive = 0, SignNegative = 1 }

  public enum ELandingGearEnum { Up = 0, Down = 1 }

  public enum EModulationStateEnum { Disactive = 0, Active = 1 }
}
