/*
 * Binds one parameter of one kit of a Glide complex to a grid cell of limits with tracing. The
 * base class passes live statistics to InternalSelectRtt and stored limits to InternalSelectCfg,
 * and each of these picks out this parameter's values. InternalCommitChanges fetches the kit's
 * whole configuration, changes only this parameter's bounds, writes the configuration back and
 * applies it. Successful edits and failed edits are logged with the device path, its name from the
 * map, the kit, the parameter and the current user.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CommonKit;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.GlideModRev3;
using Net.Services.Trace;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
	public class GlideModDeviceLimitCell : LimitGridCellWithTrace<SBasicStats, GlideModRev3SBasicLimits>
	{
		private readonly IGlideV2 _glide;
		private readonly GlideKitEnum _kit;
		private readonly GlideModDeviceParamEnum _param;
		private readonly IAuthService _authService;
		private readonly IMapService _map;
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public GlideModDeviceLimitCell([NotNull] IGlideV2 glide,
			GlideKitEnum kit, GlideModDeviceParamEnum param,
			[NotNull] IAuthService authService, [NotNull] IMapService map, TormenoTracer tracer) : base(tracer, glide.DevicePath, authService)
		{
			if (glide == null)
			{
				throw new ArgumentNullException(nameof(glide));
			}

			if (authService == null)
			{
				throw new ArgumentNullException(nameof(authService));
			}

			if (map == null)
			{
				throw new ArgumentNullException(nameof(map));
			}

			if (!Enum.IsDefined(typeof(GlideKitEnum), kit))
			{
				throw new InvalidEnumArgumentException(nameof(kit), (int)kit, typeof(GlideKitEnum));
			}

			if (!Enum.IsDefined(typeof(GlideModDeviceParamEnum), param))
			{
				throw new InvalidEnumArgumentException(nameof(param), (int)param, typeof(GlideModDeviceParamEnum));
			}

			// The display name joins the kit and parameter names with a comma, and the parameter
			// sets the number format.
			DisplayName = GlideV2Helper.GetDisplayName(kit) + ", " + GlideV2Helper.GetDisplayName(param);
			FormatString = GlideV2Helper.GetFormatString(param);

			_glide = glide;
			_kit = kit;
			_param = param;
			_authService = authService;
			_map = map;
		}

		protected override void LogEditError(Exception ex)
		{
			_logger.Error(ex, "Error to edit complex {0}({1}) configuration '{2}' '{3}' by {4}",
				_glide.DevicePath, _map.GetDevice(_glide.DevicePath)?.DisplayName,
				_kit, _param, _authService.CurrentUser?.UserName);
		}

		protected override void LogEditSuccess(Change<double?> minChange, Change<double?> maxChange, Change<double?> avgChange, Change<double> warnChange, Change<bool> controlChange)
		{
			base.LogEditSuccess(minChange, maxChange, avgChange, warnChange, controlChange);

			// Writes one info entry: a header line, then one line per field as old=>new. For
			// example, a minimum raised from 10 to 12 gives "min:10=>12".
			_logger.Info(string.Format("User '{0}' edit complex {1}({2}) configuration '{3}' '{4}': \n", 
				_authService.CurrentUser?.UserName, _glide.DevicePath, _map.GetDevice(_glide.DevicePath)?.DisplayName,
				_kit, _param) + 
				string.Format("min:{0}=>{1}\n", minChange.OldValue, minChange.NewValue) + 
				string.Format("max:{0}=>{1}\n", maxChange.OldValue, maxChange.NewValue) + 
				string.Format("avg:{0}=>{1}\n", avgChange.OldValue, avgChange.NewValue) +
				string.Format("warn:{0}=>{1}\n", warnChange.OldValue, warnChange.NewValue) +
				string.Format("control:{0}=>{1}\n", controlChange.OldValue, controlChange.NewValue));
		}

		protected override bool InternalSelectRtt(SBasicStats data, out double min, out double max, out double avg)
		{
			GlideModMiniStat stat = GlideV2Helper.GetStatistic(data, _param);
			min = (double)stat.Min;
			max = (double)stat.Max;
			avg = (double)stat.Avg;
			// Always reports that a value was selected.
			return true;
		}

		/// <summary>
		/// The out parameters come in max, min, avg order here, unlike in InternalSelectRtt. Up
		/// feeds max, Down feeds min and Mid feeds avg, and control is true only when the alarm is
		/// enabled.
		/// </summary>
		protected override void InternalSelectCfg(GlideModRev3SBasicLimits data, out double max, out double min, out double avg, out double warn, out bool control)
		{
			GlideV2GlideModBounds bounds = GlideV2Helper.GetConfiguration(data, _param);
			max = (double)bounds.Up;
			min = (double)bounds.Down;
			avg = (double)bounds.Mid;
			warn = bounds.WarningPercent;
			control = bounds.AlarmEnable == GlideModRev3AlarmEnabledEnum.Enable;
		}

		protected override async Task<GlideModRev3SBasicLimits> InternalCommitChanges(double? min, double? max, double? avg, int warn, bool control)
		{
			// Fetches the kit's configuration, then edits only the bounds for this parameter, so
			// the other parameters' bounds are written back as they were read.
			GlideModRev3SBasicLimits c = await GlideV2Helper.GetConfiguration(_glide, _kit);
			GlideV2GlideModBounds cfg = GlideV2Helper.GetConfiguration(c, _param);
			cfg.AlarmEnable = control ? GlideModRev3AlarmEnabledEnum.Enable : GlideModRev3AlarmEnabledEnum.Disable;
			// A null min, max or avg keeps the stored bound, while warn and control are always
			// overwritten. A NaN, infinite or out-of-range double makes the decimal cast throw.
			if (min.HasValue)
			{
				cfg.Down = (decimal)min.Value;
			}

			if (max.HasValue)
			{
				cfg.Up = (decimal)max.Value;
			}

			if (avg.HasValue)
			{
				cfg.Mid = (decimal)avg.Value;
			}

			cfg.WarningPercent = warn;

			// The whole kit configuration is written first, and only then applied.
			await GlideV2Helper.SetConfiguration(_glide, _kit, c);
			await _glide.Cfg.Apply();
			return c;
		}

		protected override async Task<double> InternalManualGetRttValue()
		{
			SBasicStats stats = await GlideV2Helper.GetStatistic(_glide, _kit);
			return (double)GlideV2Helper.GetStatistic(stats, _param).Avg; //получаем текущее значение, надо среднее
		}
	}
}
