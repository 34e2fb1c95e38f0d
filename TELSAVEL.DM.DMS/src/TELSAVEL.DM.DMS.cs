/*
 * Declares the shared vocabulary of the DM service: enums for result codes, states, groups, roles,
 * port types, trouble identifiers and navigation events, plus the interfaces the service consumes
 * and exposes. iDmDependencies gathers the stores, libraries, providers and log channels handed to
 * the service. iHistoryDatabase and iTraceStore are storage contracts whose queries report back
 * through completer callbacks rather than return values. Exporters pair an iExportPort with an ID
 * and title, and the navigation exporter also takes bearing, state and link updates as an
 * iNavListener.
 */
namespace TELSAVEL.DM.DMS
{
	/// <summary>
	/// Ok is 0, so an unset IPReason reads as Ok.
	/// </summary>
	public enum IPReason : int
	{
		Ok = 0,
		Offline = 1,
		UnknownPort = 2
	}

	/// <summary>
	/// Ok is 0, so an unset eControlResultCode reads as success and a failure must be assigned
	/// explicitly.
	/// </summary>
	public enum eControlResultCode : int
	{
		Ok = 0,
		EpicFail = 1,
		DMReseved = 2,
		UnknownHandle = 3,
		GroupLocked = 4,
		Denied = 5
	}

	/// <summary>
	/// An unset eDMState is NotConfigured (0), and Disposed has the highest value.
	/// </summary>
	public enum eDMState : int
	{
		NotConfigured = 0,
		ConfigurationFailed = 1,
		Work = 2,
		Disposed = 3
	}

	/// <summary>
	/// None is 6 rather than 0, so default(eGroup) is Item0, not None, and "no group" must be
	/// assigned explicitly.
	/// </summary>
	public enum eGroup : int
	{
		Item0 = 0,
		Item1 = 1,
		Item2 = 2,
		Item3 = 3,
		Item4 = 4,
		Item5 = 5,
		None = 6
	}

	/// <summary>
	/// Same layout as eGroup: Item0 is the default and None is 6.
	/// </summary>
	public enum eGroupCluster : int
	{
		Item0 = 0,
		Item1 = 1,
		Item2 = 2,
		Item3 = 3,
		Item4 = 4,
		Item5 = 5,
		None = 6
	}

	/// <summary>
	/// Same layout as eGroup: Item0 is the default and None is 6.
	/// </summary>
	public enum eGroupControlPolicy : int
	{
		Item0 = 0,
		Item1 = 1,
		Item2 = 2,
		Item3 = 3,
		Item4 = 4,
		Item5 = 5,
		None = 6
	}

	/// <summary>
	/// Has one member, so any value other than 0 falls outside the named set.
	/// </summary>
	public enum eGroupStrategy : int
	{
		MutuallyExclusive = 0
	}

	public enum eHistoryResultCode : int
	{
		Ok = 0,
		EpicFail = 1,
		AccessDenied = 2,
		QueryFailed = 3
	}

	/// <summary>
	/// Disabled is 0, so an unset rating reads as Disabled rather than Norm.
	/// </summary>
	public enum eLightRating : int
	{
		Disabled = 0,
		Norm = 1,
		Warn = 2,
		Alarm = 3
	}

	public enum eNavKitState : int
	{
		Ok = 0,
		NotSpecified = 1,
		LinkTrouble = 2,
		IncompatibleDevice = 3,
		DeviceOff = 4,
		RankTrouble = 5,
	}

	/// <summary>
	/// Disabled is 0, so an unset source reads as Disabled.
	/// </summary>
	public enum eNavSource : int
	{
		Disabled = 0,
		N1 = 1,
		N2 = 2
	}

	public enum ePortType : int
	{
		None = 0,
		Rs232 = 1,
		Usb = 2,
		Udp = 3,
		TcpServer = 4
	}

	public enum eRole : int
	{
		/// <summary>
		/// Reserve is 0, so an unset role reads as Reserve rather than Active.
		/// </summary>
		Reserve = 0,
		Active = 1
	}

	public enum eTraceResult : int
	{
		Ok = 0,
		EpicFail = 1,
		UnknownKey = 2
	}

	/// <summary>
	/// Supply faults come in _1/_2 pairs with adjacent values; for example, SupACFail_1 is 12 and
	/// SupACFail_2 is 13.
	/// </summary>
	public enum eTroubleIDExt : int
	{
		None = 0,
		DeviceTypeMissmath = 1,
		DeviceMissed = 2,
		MissedEnviromentController = 3,
		EnvSmokeSensorFail = 4,
		EnvMovementSensorFail = 5,
		EnvAC1Fail = 6,
		EnvAC2Fail = 7,
		EnvLightBarrierFail = 8,
		UnexpectedActivityInGroup = 9,
		EnvTempSensorFail_Less = 10,
		EnvTempSensorFail_Great = 11,
		SupACFail_1 = 12,
		SupACFail_2 = 13,
		SupBatteryLow_1 = 14,
		SupBatteryLow_2 = 15,
		SupDCLow_1 = 16,
		SupDCLow_2 = 17,
		Sup24VFail_1 = 18,
		Sup24VFail_2 = 19,
		ComplexMode_Service = 20,
		ComplexMode_LC = 21,
		ComplexMode_Debug = 22,
		ComplexRating_Warn = 23,
		ComplexRating_Unknown = 24,
		ComplexRating_Alarm = 25,
		ComplexLinkDeg = 26,
		ComplexLinkAlarm = 27,
		ComplexRCFail = 28,
		GroupRatingNotOk = 29
	}

	/// <summary>
	/// Collects everything the service takes from its host: config and history stores, libraries, a
	/// status provider and five log channels.
	/// </summary>
	public interface iDmDependencies
	{
		Tormeno.Net.Driver.CFG.iRepoStore CfgStore { get; }

		Tormeno.Net.Service.Diag.Library DiagLibrary { get; }

		Tormeno.Net.Desc.Profile.GlobalActionLibrary GlobalActionLibrary { get; }

		int TraceServiceListeningEcho { get; }

		System.Collections.Generic.IReadOnlyList<TELSAVEL.DM.DMS.PortConf> OverridedPortList { get; }

		TELSAVEL.DM.DMS.iHistoryDatabase HistoryStore { get; }

		TELSAVEL.DM.DMS.iTraceStore TraceStore { get; }

		/// <summary>
		/// The only method in this contract; every other member is a property.
		/// </summary>
		Tormeno.Net.Desc.Instance getInternalStatus();

		/// <summary>
		/// Maps an int to a pair of a CapsServer result code and a string.
		/// </summary>
		System.Func<int, System.Collections.Generic.KeyValuePair<CapsServer.eResultCode, string>> CapsDataProvider { get; }

		Tormeno.Net.Log.iLogNode SystemLogChannel { get; }
		Tormeno.Net.Log.iLogNode DMServiceLogChannel { get; }
		Tormeno.Net.Log.iLogNode PortsLogChannel { get; }
		Tormeno.Net.Log.iLogNode NavTraceLogChannel { get; }
		Tormeno.Net.Log.iLogNode NavLogChannel { get; }


	}

	public interface iHistoryDatabase
	{
		void insert(TELSAVEL.DM.DMS.HistoryRecord rec);

		/// <summary>
		/// skip is unsigned while take is signed; the outcome comes through completer as a bool and
		/// an iHistoryQueryResult.
		/// </summary>
		void query(string query,
					uint skip,
					int take,
					System.Action<bool, TELSAVEL.DM.DMS.iHistoryQueryResult> completer);

		void clear();
	}

	/// <summary>
	/// Reports counts at each stage: all records, those matching the filter, those skipped and
	/// those taken.
	/// </summary>
	public interface iHistoryQueryResult
	{
		System.Collections.Generic.IEnumerable<TELSAVEL.DM.DMS.HistoryRecord> Records { get; }
		uint AllRecordsCount { get; }
		uint FilteredCount { get; }
		uint SkipedCount { get; }
		uint TakedCount { get; }
	}

	public interface iTraceStore
	{
		/// <summary>
		/// Returns a ushort directly and also reports a bool, a ushort and the Identity through
		/// completer.
		/// </summary>
		ushort resolveIdentity(ushort id_inx,
								System.Action<bool, ushort, TELSAVEL.DM.DMS.Identity> completer);

		void insert(TELSAVEL.DM.DMS.DmsTraceStoreMessage msg);

		/// <summary>
		/// The completer receives a bool, three uint values and the result as raw bytes.
		/// </summary>
		void query(TELSAVEL.DM.DMS.TraceQuery query,
					uint skip,
					System.Action<bool, uint, uint, uint, byte[]> completer);

		void clear();
	}
}

namespace TELSAVEL.DM.DMS.Export
{
	using TELSAVEL.DM.DMS.Export.Port;
	public interface iExporter : Tormeno.Net.iSyncObject, System.IDisposable
	{
		TELSAVEL.DM.DMS.Export.Port.iExportPort Port { get; }
		int ID { get; }
		string Title { get; }
		Tormeno.Net.Service.Diag.Server.Cause Diagnostic { get; }
	}

	public interface iIlsExporter : TELSAVEL.DM.DMS.Export.iExporter, Tormeno.Net.iSyncObject, System.IDisposable
	{
		void groupStatusUpdated(TELSAVEL.DM.DMS.Group g);
		void objectRankUpdated(TELSAVEL.DM.DMS.Object ob);
	}

	/// <summary>
	/// Inheriting iNavListener lets a navigation exporter be handed bearing, state and link updates
	/// directly.
	/// </summary>
	public interface iNavExporter : TELSAVEL.DM.DMS.Export.iExporter, Tormeno.Net.iSyncObject, System.IDisposable, TELSAVEL.DM.DMS.Nav.iNavListener
	{
		TELSAVEL.DM.DMS.eNavSource Source { get; }
	}
}

namespace TELSAVEL.DM.DMS.Export.Port
{
	public interface iExportPort : Tormeno.Net.iSyncObject, System.IDisposable
	{
		string Title { get; }
		bool Online { get; }
		bool IsReadyToSend { get; }
		System.Text.Encoding Encoding { get; set; }
		/// <summary>
		/// Two overloads, one for text and one for raw bytes, each returning a bool.
		/// </summary>
		bool trySend(string s);
		bool trySend(byte[] st);
	}
}

namespace TELSAVEL.DM.DMS.Nav
{
	/// <summary>
	/// Parameter types match iNavListener.updateBearing, so a listener method can take an event's
	/// values unchanged.
	/// </summary>
	public delegate void NavEvent(TELSAVEL.DM.DMS.Nav.eNavigationEvents e, int freq, float angle, int channel_id);

	public enum eNavComplexKitStatus : int
	{
		Off = 0,
		A = 1,
		B = 2
	}

	public enum eNavComplexType : int
	{
		Unspecifed = 0,
		Uno = 1,
		Duo = 2,
		Usual = 3
	}

	public enum eNavigationEvents : int
	{
		Rise = 0,
		OnAir = 1,
		Fall = 2
	}

	public enum eRdfState : int
	{
		Ok = 0,
		Offline = 1,
		IncompatibleDevice = 2
	}

	public interface iAirModel
	{
		event TELSAVEL.DM.DMS.Nav.NavEvent OnEvent;

		/// <summary>
		/// Takes the same freq, angle and channel as NavEvent but no event kind; only OnEvent
		/// carries Rise, OnAir or Fall.
		/// </summary>
		void update(int freq, float angle, int channel_id);
	}

	public interface iNavListener
	{
		void updateBearing(TELSAVEL.DM.DMS.Nav.eNavigationEvents eve, int freq, float angle, int channel);
		void updateState(Tormeno.Net.Service.DM.Rating rating, Tormeno.Net.Service.DM.ComplexState state);
		void updateLink(Tormeno.Net.Service.DM.LinkState link);
	}

	public interface iRdf
	{
		bool Active { get; set; }
		TELSAVEL.DM.DMS.Nav.AirModel Model { get; }
		Tormeno.Net.Gears.iLinkState Link { get; }
		TELSAVEL.DM.DMS.Nav.eRdfState State { get; }
		Tormeno.Net.Service.DM.Rating ComplexRating { get; }
		Tormeno.Net.Service.DM.ComplexState ComplexState { get; }

		/// <summary>
		/// Passes the sender, so one handler subscribed to several iRdf instances can tell which
		/// one changed.
		/// </summary>
		event System.Action<TELSAVEL.DM.DMS.Nav.iRdf> onChanged;
	}
}
