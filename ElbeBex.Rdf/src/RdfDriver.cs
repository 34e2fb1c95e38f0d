/*
 * The extension methods get the RDF driver and export services from the UrbNet singleton.
 * RdfAppConfig keeps a map from a packed channel/pelengator key to a named brush, guarded by one
 * lock. It loads and saves that map through user settings as brush names only, and falls back to a
 * palette colour chosen by channel number when a channel is unset. The palette brushes are created
 * lazily on the UI thread.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Common;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
	public static class RdfUrbNetHelper
	{
		/// <summary>
		/// The svc argument is not used; the service always comes from UrbNetService.Instance.
		/// </summary>
		public static IRdfDriver GetRdf(this IUrbNetService svc)
		{
			return UrbNetService.Instance.CreateService<IRdfDriver>();
		}
		public static IRdfExportService GetRdfExport(this IUrbNetService svc)
		{
			return UrbNetService.Instance.CreateService<IRdfExportService>();
		}
	}

	/// <summary>
	/// Persisted form of the channel colours: packed channel key mapped to brush key string, as
	/// written by SaveSettings.
	/// </summary>
	public class ChannelConfigDtoV2 : Dictionary<long, string>
	{

	}

	public static class RdfAppConfig
	{
		/// <summary>
		/// Fixed palette; CreateAvalabelBrushes turns each entry into a keyed brush and
		/// DefaultColor cycles through it by channel number.
		/// </summary>
		private static readonly System.Windows.Media.Color[] AvalableColors; 

		static RdfAppConfig()
		{
			AvalableColors = new[]
			{
				System.Windows.Media.Color.FromRgb(0, 191, 255),
				System.Windows.Media.Color.FromRgb(0, 0, 255),
				System.Windows.Media.Color.FromRgb(138, 43, 226),
				System.Windows.Media.Color.FromRgb(218, 165, 32),
				System.Windows.Media.Color.FromRgb(139, 0, 0),
				System.Windows.Media.Color.FromRgb(255, 69, 0),
				System.Windows.Media.Color.FromRgb(255, 0, 255),
				System.Windows.Media.Color.FromRgb(154, 205, 50),
				System.Windows.Media.Color.FromRgb(95, 158, 160),
				System.Windows.Media.Color.FromRgb(34, 139, 34),
				System.Windows.Media.Color.FromRgb(255, 20, 147),
				System.Windows.Media.Color.FromRgb(65, 105, 225),
				System.Windows.Media.Color.FromRgb(0, 0, 0),
				System.Windows.Media.Color.FromRgb(255, 0, 0),
				System.Windows.Media.Color.FromRgb(70, 130, 180),
				System.Windows.Media.Color.FromRgb(0, 0, 139),
				System.Windows.Media.Color.FromRgb(75, 0, 130),
				System.Windows.Media.Color.FromRgb(139, 0, 139),
				System.Windows.Media.Color.FromRgb(72, 61, 139),
				System.Windows.Media.Color.FromRgb(233, 150, 122),
				System.Windows.Media.Color.FromRgb(255, 140, 0),
				System.Windows.Media.Color.FromRgb(210, 105, 30),
				System.Windows.Media.Color.FromRgb(165, 42, 42),
				System.Windows.Media.Color.FromRgb(178, 34, 34),
				System.Windows.Media.Color.FromRgb(127, 255, 0),
				System.Windows.Media.Color.FromRgb(143, 188, 143),
				System.Windows.Media.Color.FromRgb(0, 128, 0),
				System.Windows.Media.Color.FromRgb(0, 206, 209),
				System.Windows.Media.Color.FromRgb(0, 139, 139),
				System.Windows.Media.Color.FromRgb(85, 107, 47),
				System.Windows.Media.Color.FromRgb(0, 100, 0),
				System.Windows.Media.Color.FromRgb(47, 79, 79),
				System.Windows.Media.Color.FromRgb(105, 105, 105),
				System.Windows.Media.Color.FromRgb(0, 128, 128),
				System.Windows.Media.Color.FromRgb(128, 128, 128),
				System.Windows.Media.Color.FromRgb(255, 105, 180),
				System.Windows.Media.Color.FromRgb(205, 92, 92),
				System.Windows.Media.Color.FromRgb(255, 160, 122),
				System.Windows.Media.Color.FromRgb(32, 178, 170),
				System.Windows.Media.Color.FromRgb(135, 206, 250),
				System.Windows.Media.Color.FromRgb(119, 136, 153),
				System.Windows.Media.Color.FromRgb(176, 196, 222),
				System.Windows.Media.Color.FromRgb(128, 0, 0),
				System.Windows.Media.Color.FromRgb(102, 205, 170),
				System.Windows.Media.Color.FromRgb(186, 85, 211),
				System.Windows.Media.Color.FromRgb(147, 112, 219),
				System.Windows.Media.Color.FromRgb(60, 179, 113),
				System.Windows.Media.Color.FromRgb(123, 104, 238),
				System.Windows.Media.Color.FromRgb(0, 250, 154),
				System.Windows.Media.Color.FromRgb(72, 209, 204),
				System.Windows.Media.Color.FromRgb(25, 25, 112),
				System.Windows.Media.Color.FromRgb(0, 0, 128),
				System.Windows.Media.Color.FromRgb(128, 128, 0),
				System.Windows.Media.Color.FromRgb(107, 142, 35),
				System.Windows.Media.Color.FromRgb(255, 165, 0),
				System.Windows.Media.Color.FromRgb(218, 112, 214),
				System.Windows.Media.Color.FromRgb(219, 112, 147),
				System.Windows.Media.Color.FromRgb(205, 133, 63),
				System.Windows.Media.Color.FromRgb(221, 160, 221),
				System.Windows.Media.Color.FromRgb(128, 0, 128),
				System.Windows.Media.Color.FromRgb(188, 143, 143),
				System.Windows.Media.Color.FromRgb(139, 69, 19),
				System.Windows.Media.Color.FromRgb(250, 128, 114),
				System.Windows.Media.Color.FromRgb(244, 164, 96),
				System.Windows.Media.Color.FromRgb(46, 139, 87),
				System.Windows.Media.Color.FromRgb(160, 82, 45),
				System.Windows.Media.Color.FromRgb(135, 206, 235),
				System.Windows.Media.Color.FromRgb(106, 90, 205),
				System.Windows.Media.Color.FromRgb(112, 128, 144),
				System.Windows.Media.Color.FromRgb(0, 255, 127),
				System.Windows.Media.Color.FromRgb(210, 180, 140),
				System.Windows.Media.Color.FromRgb(255, 99, 71),
				System.Windows.Media.Color.FromRgb(64, 224, 208)
			};

		}

		/// <summary>
		/// Key packs the channel number in the low 32 bits and the pelengator number in the high 32
		/// bits; every access takes _sync.
		/// </summary>
		private static Dictionary<long, KeyValuePair<string, System.Windows.Media.Brush>> _settings = new Dictionary<long, KeyValuePair<string, System.Windows.Media.Brush>>();
		private static object _sync = new object();

		public static void LoadSettings()
		{
			var provider = IoC.Get<IUserSettingsProvider>();
			var cfg = provider.GetAllUserSetting<ChannelConfigDtoV2>();
			// A missing settings object leaves the current map as it is instead of clearing it.
			if (cfg == null)
			{
				return;
			}
			lock (_sync)
			{
				_settings.Clear();
				foreach (var setting in cfg)
				{
					// Each saved name is looked up in the palette; a name not found gives a
					// default pair with null key and null brush.
					_settings.Add(setting.Key, AvalableBrushes.FirstOrDefault(d => d.Key == setting.Value));
				}
			}
		}

		public static void SaveSettings()
		{
			var provider = IoC.Get<IUserSettingsProvider>();
			var cfg = new ChannelConfigDtoV2();
			// Only the brush key string is saved; the brush itself is rebuilt from the palette on
			// load.
			lock (_sync)
			{
				foreach (var setting in _settings)
				{
					cfg.Add(setting.Key, setting.Value.Key);
				}
			}
			provider.SetAllUserSetting(cfg);
		}

		private static KeyValuePair<string, System.Windows.Media.Brush>[] _avalableBrushes;

		/// <summary>
		/// Built on first access and cached in _avalableBrushes.
		/// </summary>
		public static KeyValuePair<string, System.Windows.Media.Brush>[] AvalableBrushes => _avalableBrushes ?? (_avalableBrushes = CreateAvalabelBrushes());

		private static KeyValuePair<string, System.Windows.Media.Brush>[] CreateAvalabelBrushes()
		{
			KeyValuePair<string, System.Windows.Media.Brush>[] brushes = null;

			// Caliburn's Execute.OnUIThread runs the delegate and waits for it, so brushes is
			// filled before it is returned.
			Execute.OnUIThread(() =>
			{
				// The key joins decimal A, R, G and B with no separators, e.g. FromRgb(0, 191,
				// 255) has A = 255 and gives "#2550191255".
				brushes = AvalableColors.Select(d => new
				{
					color = d,
					key = $"#{d.A}{d.R}{d.G}{d.B}"
				}).Select(d => new KeyValuePair<string, System.Windows.Media.Brush>(d.key, new System.Windows.Media.SolidColorBrush(d.color))).ToArray();
			});
			return brushes;
		}

		public static System.Windows.Media.Brush GetBrush(int channelNumber, int pelengatorNumber)
		{
			// Example: channel 3 on pelengator 2 gives (2 << 32) | 3 = 8589934595; a negative
			// channel number is sign-extended to long and sets all high bits.
			var key = channelNumber | ((long)pelengatorNumber << 32);
			lock (_sync)
			{
				if (_settings.TryGetValue(key, out var value))
				{
					return value.Value;
				}
			}
			// Channels without a stored setting get the palette default for their channel number.
			return DefaultColor(channelNumber).Value;
		}
		public static void SetBrushKey(int channelNumber, int pelengatorNumber, string channelBrushKey)
		{
			var key = channelNumber | ((long)pelengatorNumber << 32);
			// A key not in the palette stores a pair with null key and null brush, so GetBrush
			// later returns null for that channel.
			var bv = AvalableBrushes.FirstOrDefault(d=>d.Key == channelBrushKey);
			lock (_sync)
			{
				if (!_settings.ContainsKey(key))
				{
					_settings.Add(key, bv);
				}
				else
				{
					_settings[key] = bv;
				}
			}
		}

		public static string GetBrushKey(int channelNumber, int pelengatorNumber)
		{
			var key = channelNumber | ((long)pelengatorNumber << 32);
			lock (_sync)
			{
				if (_settings.TryGetValue(key, out var value))
				{
					return value.Key;
				}
			}
			return DefaultColor(channelNumber).Key;
		}

		private static KeyValuePair<string, System.Windows.Media.Brush> DefaultColor(int channelNumber)
		{
			// Example: channel 0 or 1 picks index 0, channel 2 index 1, and numbers beyond the
			// palette size wrap around by modulo.
			if (channelNumber < 1)
			{
				channelNumber = 1;
			}

			channelNumber--;
			return AvalableBrushes[channelNumber % AvalableBrushes.Length];
		}
	}

}
