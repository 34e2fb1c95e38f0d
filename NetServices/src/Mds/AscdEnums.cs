namespace Net.Services.ASCD
{
  // The enums of the ASCD device's interface (uddb/ASCD.dev), value for value: the items of each
  // enum there carry these names and numbers.

  /// <summary>The receiver units plugged into the ASCD chassis.</summary>
  public enum EConnectedBlocksEnum { None = 0, Vor = 1, Ils = 2, Both = 3, Unknown = 4 }

  /// <summary>Where the generator's RF output is switched to.</summary>
  public enum EGeneratorCommutationEnum { None = 0, Standby = 1, ILS = 2, Loc = 3, Local = 4, MainLine = 5, Lines = 6, Navigation = 7, Vor = 8, Single_RF = 9 }

  /// <summary>The VOR unit's test point switched to the oscilloscope (or its input).</summary>
  public enum EVorCommutationEnum
  {
    Off = 0, Select = 1, feeder = 2, lf_afu = 3,
    u5v = 4, u15v = 5, u20v = 6, u_15v = 7,
    standby = 8, ILS = 9, Single_RF = 10, Pulses = 11,
    Telephone = 12, LfControl = 13, LfLoc = 14, LfLocScaling = 15,
    LfMarker = 16, LfMarkerControl = 17, MarkerTelephone = 18, Rpm = 19
  }

  /// <summary>The ILS unit's test point switched to the oscilloscope (or its input).</summary>
  public enum EIlsCommutationEnum { Off = 0, ILS = 1, radiosphere_loc = 2, Single_RF = 3, Pulses = 4, Telephone = 5, LfControl = 6, LfLoc = 7, LfLocScaling = 8, LfGp = 9, LfGpScaling = 10 }

  public enum EInputSelectionEnum { Channel1ILS = 0, Channel2ILS = 1, Input1 = 2, Input2 = 3, OutputKit = 4, RruKit = 5 }

  public enum EKitOutputEnum { Kit1 = 0, Kit2 = 1 }

  /// <summary>ARINC-429 source/destination identifier (SDI, bits 9-10).</summary>
  public enum ESourceIDEnum { Kit1 = 0, Kit2 = 1, UPA = 2, Pu = 3 }

  public enum EArincChannelEnum { Channel1 = 0, Channel2 = 1, NoSend = 2 }

  public enum EArincTypeSendEnum { Cyclic = 0, Single = 1, Normal = 2 }

  public enum ESendEnum { Stop = 0, Start = 1, Normal = 2, Single = 3 }

  public enum EControlEnum { Work = 0, Local = 1, ForStation = 2, SelfTest = 3, Off = 4 }

  public enum EPowerDirectionEnum { Off = 0, A = 1, B = 2, Error = 3 }

  public enum ESwitchEnum { Off = 0, On = 1 }

  public enum ERpmBanEnum { Off = 0, On = 1 }

  public enum ERpmSensitivityEnum { Weak = 0, Sensitive = 1 }

  public enum EPkBanEnum { Ban = 0, PkBanDisabled = 1 }

  /// <summary>ARINC-429 sign/status matrix of BNR words (bits 30-31).</summary>
  public enum ESsmBNREnum { Fail = 0, NoComputedData = 1, FunctionalTest = 2, NormalOperation = 3 }

  /// <summary>ARINC-429 sign/status matrix of BCD words (bits 30-31).</summary>
  public enum ESsmBCDEnum { Plus = 0, NoComputedData = 1, FunctionalTest = 2, Minus = 3 }

  public enum EModulationTypeEnum { No = 0, Modulated = 1, Fault = 2 }

  public enum EAfumStateEnum { UnCorrect = 0, Correct = 1 }

  public enum EAfuVorStateEnum { eAfuVorStateOk = 0, eAfuVorStateFail = 1 }

  /// <summary>Direction flag of the frequency word 034.</summary>
  public enum EDirectionEnum { Backward = 0, Forward = 1 }

  public enum ETestResultEnum { SF = 0, Correct = 1 }

  /// <summary>Marker beacon passed (word 222).</summary>
  public enum ESpanMarkerEnum { None = 0, Out = 1, Near = 2, In = 3 }

  public enum EIlsWorkModeEnum { Ils = 0, EWorkMode = 1 }

  public enum ESignEnum { SignPositive = 0, SignNegative = 1 }

  public enum ELandingGearEnum { Up = 0, Down = 1 }

  public enum EModulationStateEnum { Disactive = 0, Active = 1 }
}
