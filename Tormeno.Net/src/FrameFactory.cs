namespace Tormeno.Net {
	using Net.Libs;
	using System;

	///<summary>Класс создающий все кадры зарегистрированные </summary>
	public static class FrameFactory {
		private static readonly Func<iFrame>[] frames;

		static FrameFactory() {
			frames = new Func<iFrame>[256];
		}

		/// <summary>
		/// The factory is called once just to read the frame ID; IDs are byte-sized, so the table
		/// holds 256 slots.
		/// </summary>
		public static void registerFrameFabric(Func<iFrame> factory) {
			var o = factory.Invoke();
			// A second factory for the same ID throws instead of silently replacing the first.
			if (frames[o.ID] != null) // при регистрации нужно убедиться что на этом месте нет другого кадра 
				throw new Exception("Duplicated frame ID");
			frames[o.ID] = factory;
		}

		public static bool isKnownFrame(byte frame_id) {
			return frames[frame_id] != null;
		}

		/// <summary>
		/// Создает кадр зарегистрированной фабрикой
		/// </summary>
		/// <param name="frame_id">Идентификатор кадра</param>
		/// <returns>Кадр или null</returns>
		public static iFrame create(byte frame_id) {
			// Unregistered IDs yield null, never an exception.
			if (frames[frame_id] == null)
				return null;
			return frames[frame_id].Invoke();
		}
	}
}
