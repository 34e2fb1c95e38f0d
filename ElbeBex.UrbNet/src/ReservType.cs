/*
 * Maps a reserve type between its enum form, the strings "Cold" and "Hot" in an instance's Value,
 * and the eTypeOfReserve profile enum; any other input throws ArgumentOutOfRangeException.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Driver.CPX;

namespace ElbeBex.UrbNet
{
	public class ReservType : IUrbType, IUrbDeserializable, IUrbSerializable
	{
		public ReservTypeEnum Value { get; set; }

		public void DeserializeFrom(Instance inst)
		{
			// Value must hold a string, and matching is exact and case-sensitive, so "hot" throws.
			switch ((string)inst.Value)
			{
				case "Cold":
					Value = ReservTypeEnum.Cold;
					break;
				case "Hot":
					Value = ReservTypeEnum.Hot;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public void SerializeTo(Instance inst)
		{
			switch (Value)
			{
				case ReservTypeEnum.Hot:
					inst.Value = "Hot";
					break;
				case ReservTypeEnum.Cold:
					inst.Value = "Cold";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Converts straight from the profile enum without going through strings.
		/// </summary>
		public void DeserializeFromProfile(eTypeOfReserve reserve)
		{
			switch (reserve)
			{
				case eTypeOfReserve.Cold:
					Value = ReservTypeEnum.Cold;
					break;
				case eTypeOfReserve.Hot:
					Value = ReservTypeEnum.Hot;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(reserve));
			}
		}
	}
}
