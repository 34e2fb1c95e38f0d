namespace Net.Services.Gspn1.Cuba
{
  // The enums of the GSPN-1 generator's interface (uddb/GSPN1.dev), value for value. As in
  // Net.Services.ASCD, a name given as another name is the same value under the name one file
  // uses; the description lists each value once.

  /// <summary>The beacon whose signal the generator makes. ILS is a beacon type of its own in
  /// the ILS unit's state check (neither word 173 nor 174).</summary>
  public enum CurrDevTypeEnum
  {
    None = 0, Loc = 1, Glide = 2, Vor = 3, Marker = 4, Rdm = 5, Count = 6, ILS = 7,
    Unknown = None, Undefined = None, Откл = None, CU_BEACON_TYPE_EMPTY = None,
    CU_BEACON_TYPE_LOC = Loc, Gsn = Loc, Ils = Loc, EIls = Loc, Mds = Loc, Ascd = Loc, VorIls = Loc, CYBA_MAIN = Loc,
    CurrDevTypeMain = Loc, IlsLocGlideModulation = Loc, undefinedCourse = Loc,
    CU_BEACON_TYPE_GLIDE = Glide, Gs = Glide, GP = Glide, Gp = Glide, gp = Glide, Gspn1 = Glide, RPN_P = Glide,
    Calibration = Glide, undefinedGlissade = Glide,
    CU_BEACON_TYPE_VOR = Vor, VOR = Vor, Cuba = Vor, CYBA_VOR = Vor, Cuu = Vor, RRU = Vor, VorLocMain = Vor, VorLocStandart = Vor,
    CU_BEACON_TYPE_MARKER = Marker, Markers = Marker, MarkR = Marker, Bpm = Marker, CUBA_M_400 = Marker, Generator = Marker,
    NAV = Marker, Рпм_3000 = Marker,
    CU_BEACON_TYPE_RDM = Rdm, CU_BEACON_TYPE_COUNT = Count
  }

  public enum ETurnOnOffEnum { Off = 0, On = 1, OFF = Off, Выключить = Off, ON = On, EOn = On, Enable = On }

  /// <summary>Identification signal: made by the generator itself, or keyed in Morse.</summary>
  public enum EModeEnum { Autonomous = 0, Morse = 1, Морзе = Morse }

  public enum EModeMarkerEnum { Internal = 0, Normal = 1, Work = 2, Нет = Internal, Menu = Internal, R = Normal, Return = Normal }

  public enum EDirectionEnum { Backward = 0, Forward = 1 }

  public enum EParamIDEnum { TRF = 0, TRS = 1 }
}
