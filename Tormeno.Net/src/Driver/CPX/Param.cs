using Tormeno.Net.Desc;

namespace Tormeno.Net.Driver.CPX
{
	public class Param
	{
		/// <summary>
		/// Times are in the units the device record uses. clear() sets defaults such as 1000 and
		/// 5000.
		/// </summary>
		public uint power_on_delay;      // Задержка между включением питания модуля
		public uint not_ready_delay;     // Задержка между последней попыткой распознавания состояния кита
		public uint after_ksp_state_delay;    // Задержка после распознавания первого состояния кита
		public uint first_after_ksp_state_delay;// Задержка после первого распознавания состояния кита
		public uint last_wish_delay;     // Задержка перед замыканием контакта авто-выключения модуля
		public bool reuse_failed_kit;    // Разрешение повторно использовать "неисправные" киты
		public eTypeOfReserve reserve;   // Что делать с "неисправными" китами


		public void copyFrom(Param o)
		{
			power_on_delay = o.power_on_delay;
			not_ready_delay = o.not_ready_delay;
			after_ksp_state_delay = o.after_ksp_state_delay;
			first_after_ksp_state_delay = o.first_after_ksp_state_delay;
			last_wish_delay = o.last_wish_delay;
			reuse_failed_kit = o.reuse_failed_kit;
			reserve = o.reserve;
		}

		/// <summary>
		/// These are the defaults: power-on 1000, not-ready 5000, after-state 3000,
		/// first-after-state 5000, last-wish 1000, hot reserve, and no reuse.
		/// </summary>
		public void clear()
		{
			power_on_delay = 1000;
			not_ready_delay = 5000;
			after_ksp_state_delay = 3000;
			first_after_ksp_state_delay = 5000;
			last_wish_delay = 1000;
			reuse_failed_kit = false;
			reserve = eTypeOfReserve.Hot;
		}

		/// <summary>
		/// This reads the record into the fields (as Complex.load and ComplexProfile call it).
		/// first_ksp_delay feeds after_ksp_state_delay, and unknow_state_delay feeds
		/// first_after_ksp_state_delay.
		/// </summary>
		public void load(Instance v)
		{
			after_ksp_state_delay = v.Value.first_ksp_delay;
			first_after_ksp_state_delay = v.Value.unknow_state_delay;
			last_wish_delay = v.Value.last_wish_delay;
			not_ready_delay = v.Value.not_ready_delay;
			power_on_delay = v.Value.power_on_delay;
			// The reserve value passes through int, so any integer becomes an eTypeOfReserve even
			// if it is not a defined member.
			reserve = (eTypeOfReserve)(int)v.Value.reserve;
			reuse_failed_kit = (int)v.Value.reuse_failed_kit != 0;
		}


		/// <summary>
		/// This writes the fields into the record, using the same pairing of names as load().
		/// </summary>
		public void save(Instance v)
		{
			v.Value.first_ksp_delay = after_ksp_state_delay;
			v.Value.unknow_state_delay = first_after_ksp_state_delay;
			v.Value.last_wish_delay = last_wish_delay;
			v.Value.not_ready_delay = not_ready_delay;
			v.Value.power_on_delay = power_on_delay;
			v.Value.reserve = (int)reserve;
			v.Value.reuse_failed_kit = reuse_failed_kit ? 1 : 0;
		}
	}
}
