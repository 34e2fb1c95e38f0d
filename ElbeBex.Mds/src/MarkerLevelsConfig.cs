/*
 * Stores six marker signal levels with defaults. It also exposes, for each level, a getter and a
 * setter delegate that work against the persisted user settings, not the instance they are given.
 * Every getter ignores its argument, loads the stored config (or defaults when none is stored) and
 * formats one value with two decimals in the invariant culture. Every setter parses invariant text
 * and does nothing when parsing fails. Otherwise it fills the passed instance with the five other
 * stored values plus the new one and saves that instance as the whole config.
 */
using System;
using System.Globalization;
using System.Linq;
using Caliburn.Micro;
using ElbeBex.Core;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Уровни сигнала маркера (дБ)
    /// </summary>
    public class MarkerLevelsConfig
    {
        /// <summary>
        /// Уровень сигнала маркера.
        /// </summary>
        public double LandingLevel { get; set; } = 2000;
        /// <summary>
        /// Уровень сигнала маркера.
        /// </summary>
        public double RouteLevel { get; set; } = 400;
        /// <summary>
        /// Уровень от маркера
        /// </summary>
        public double LandingLevelFrom { get; set; } = 900;
        /// <summary>
        /// Уровень до маркера
        /// </summary>
        public double LandingLevelTo { get; set; } = 2000;
        /// <summary>
        /// Уровень от маркера
        /// </summary>
        public double RouteLevelFrom { get; set; } = 100;
        /// <summary>
        /// Уровень до маркера
        /// </summary>
        public double RouteLevelTo { get; set; } = 250;
    }

    /// <summary>
    /// Each pair of delegates reads or writes exactly one MarkerLevelsConfig property through the
    /// shared Provider.
    /// </summary>
    public static class MarkerLevelsConfigHalper
    {
        /// <summary>
        /// Rounds to two decimals and always uses a dot separator, whatever the current culture:
        /// 1234.567 becomes "1234.57".
        /// </summary>
        private static string GetStr(double value) => Math.Round(value, 2).ToString("F2", CultureInfo.InvariantCulture);
        /// <summary>
        /// Parses with the invariant culture and NumberStyles.Any, so "1,234.5" gives 1234.5. Null,
        /// empty or non-numeric text gives NaN. The text "NaN" also gives NaN, so setters ignore it
        /// as well.
        /// </summary>
        private static double GetDouble(string value)
        {
            return !double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var ret) ? double.NaN : ret;
        }

        /// <summary>
        /// Resolved once from the Caliburn IoC container when the class is first used, so the
        /// container must be configured before any getter or setter runs.
        /// </summary>
        private static readonly IUserSettingsProvider Provider = IoC.Get<IUserSettingsProvider>();

        /// <summary>
        /// The argument is not read; each call queries the provider again. With nothing stored, the
        /// default config is used and this returns "2000.00".
        /// </summary>
        public static Func<MarkerLevelsConfig, string> LandingLevelGetter = (a) =>
        GetStr((Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig()).LandingLevel);
        public static Func<MarkerLevelsConfig, string> RouteLevelGetter = (a) =>
        GetStr((Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig()).RouteLevel);
        public static Func<MarkerLevelsConfig, string> LandingLevelFromGetter = (a) =>
        GetStr((Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig()).LandingLevelFrom);
        public static Func<MarkerLevelsConfig, string> LandingLevelToGetter = (a) =>
        GetStr((Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig()).LandingLevelTo);
        public static Func<MarkerLevelsConfig, string> RouteLevelFromGetter = (a) =>
        GetStr((Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig()).RouteLevelFrom);
        /// <summary>
        /// Like the other getters, this reflects the persisted value, not unsaved edits on the
        /// instance being displayed.
        /// </summary>
        public static Func<MarkerLevelsConfig, string> RouteLevelToGetter = (a) =>
        GetStr((Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig()).RouteLevelTo);

        /// <summary>
        /// On a successful parse, every other property of `a` is overwritten with the stored value,
        /// which discards unsaved edits to them. `a` is then saved as the full config. For example,
        /// "1500" with nothing stored saves LandingLevel 1500 and the defaults for the rest. `a`
        /// must be non-null once parsing succeeds.
        /// </summary>
        public static Action<string, MarkerLevelsConfig> LandingLevelSetter = (str, a) =>
        {
            var x = GetDouble(str);
            if (double.IsNaN(x))
            {
                return;
            }
            var tmp = Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig();
            a.LandingLevel = x;
            a.RouteLevel = tmp.RouteLevel;
            a.LandingLevelFrom = tmp.LandingLevelFrom;
            a.LandingLevelTo = tmp.LandingLevelTo;
            a.RouteLevelFrom = tmp.RouteLevelFrom;
            a.RouteLevelTo = tmp.RouteLevelTo;
            Provider.SetAllUserSetting(a);
        };
        /// <summary>
        /// Same pattern as LandingLevelSetter, but only RouteLevel takes the parsed value.
        /// </summary>
        public static Action<string, MarkerLevelsConfig> RouteLevelSetter = (str, a) =>
        {
            var x = GetDouble(str);
            if (double.IsNaN(x))
            {
                return;
            }
            var tmp = Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig();
            a.LandingLevel = tmp.LandingLevel;
            a.RouteLevel = x;
            a.LandingLevelFrom = tmp.LandingLevelFrom;
            a.LandingLevelTo = tmp.LandingLevelTo;
            a.RouteLevelFrom = tmp.RouteLevelFrom;
            a.RouteLevelTo = tmp.RouteLevelTo;
            Provider.SetAllUserSetting(a);
        };

        /// <summary>
        /// Same pattern; only LandingLevelFrom takes the parsed value, and the other five come from
        /// the stored config.
        /// </summary>
        public static Action<string, MarkerLevelsConfig> LandingLevelFromSetter = (str, a) =>
        {
            var x = GetDouble(str);
            if (double.IsNaN(x))
            {
                return;
            }
            var tmp = Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig();
            a.LandingLevel = tmp.LandingLevel;
            a.RouteLevel = tmp.RouteLevel;
            a.LandingLevelFrom = x;
            a.LandingLevelTo = tmp.LandingLevelTo;
            a.RouteLevelFrom = tmp.RouteLevelFrom;
            a.RouteLevelTo = tmp.RouteLevelTo;
            Provider.SetAllUserSetting(a);
        };
        /// <summary>
        /// Same pattern; only LandingLevelTo takes the parsed value.
        /// </summary>
        public static Action<string, MarkerLevelsConfig> LandingLevelToSetter = (str, a) =>
        {
            var x = GetDouble(str);
            if (double.IsNaN(x))
            {
                return;
            }
            var tmp = Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig();
            a.LandingLevel = tmp.LandingLevel;
            a.RouteLevel = tmp.RouteLevel;
            a.LandingLevelFrom = tmp.LandingLevelFrom;
            a.LandingLevelTo = x;
            a.RouteLevelFrom = tmp.RouteLevelFrom;
            a.RouteLevelTo = tmp.RouteLevelTo;
            Provider.SetAllUserSetting(a);
        };
        /// <summary>
        /// Same pattern; only RouteLevelFrom takes the parsed value.
        /// </summary>
        public static Action<string, MarkerLevelsConfig> RouteLevelFromSetter = (str, a) =>
        {
            var x = GetDouble(str);
            if (double.IsNaN(x))
            {
                return;
            }
            var tmp = Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig();
            a.LandingLevel = tmp.LandingLevel;
            a.RouteLevel = tmp.RouteLevel;
            a.LandingLevelFrom = tmp.LandingLevelFrom;
            a.LandingLevelTo = tmp.LandingLevelTo;
            a.RouteLevelFrom = x;
            a.RouteLevelTo = tmp.RouteLevelTo;
            Provider.SetAllUserSetting(a);
        };
        /// <summary>
        /// Same pattern; only RouteLevelTo takes the parsed value.
        /// </summary>
        public static Action<string, MarkerLevelsConfig> RouteLevelToSetter = (str, a) =>
        {
            var x = GetDouble(str);
            if (double.IsNaN(x))
            {
                return;
            }
            var tmp = Provider.GetAllUserSetting<MarkerLevelsConfig>() ?? new MarkerLevelsConfig();
            a.LandingLevel = tmp.LandingLevel;
            a.RouteLevel = tmp.RouteLevel;
            a.LandingLevelFrom = tmp.LandingLevelFrom;
            a.LandingLevelTo = tmp.LandingLevelTo;
            a.RouteLevelFrom = tmp.RouteLevelFrom;
            a.RouteLevelTo = x;
            Provider.SetAllUserSetting(a);
        };
    }
}
