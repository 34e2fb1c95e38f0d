using System;
using Tormeno.Net;
using Tormeno.Net.URB;

namespace TELSAVEL.Net.Services.Probe.UQL {
	public class RecipeReader {
	}

	/// <summary>
	/// Записывает в сообщение формата эталонных функций обращения к базе ингредиентов. Используется для создания запроса доставки ингредиентов в нужном количестве. 
	/// </summary>
	public class RecipeWriter {
		public void write(eIngredient ing, int items) {
		}
	}

	/// Фрейм в базе данных - структура где сохраняются переменные и адрес возврата
	/// при обработке сообщения.
	/// Каждое сообщение получает свой фрейм, который удаляется после выполнения базой любого сообщения (зарегистрирован цикл или нет)
	public class Var {
		public Var(eTypeTag t) {
			Type=t;
		}
		public eTypeTag Type{ get; private set; }
		public int Integer;
		public Object Reference;
	}
}
