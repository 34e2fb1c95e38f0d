namespace Net.Services.Gspn1.Cuba
{
  // The enums of the GSPN-1 generator's interface (uddb/GSPN1.dev), value for value.

  /// <summary>The beacon whose signal the generator makes.</summary>
  public enum CurrDevTypeEnum { None = 0, Loc = 1, Glide = 2, Vor = 3, Marker = 4, Rdm = 5, Count = 6 }

  public enum ETurnOnOffEnum { Off = 0, On = 1 }

  /// <summary>Identification signal: made by the generator itself, or keyed in Morse.</summary>
  public enum EModeEnum { Autonomous = 0, Morse = 1 }

  public enum EModeMarkerEnum { Internal = 0, Normal = 1, Work = 2 }

  public enum EDirectionEnum { Backward = 0, Forward = 1 }

  public enum EParamIDEnum { TRF = 0, TRS = 1 }
}
