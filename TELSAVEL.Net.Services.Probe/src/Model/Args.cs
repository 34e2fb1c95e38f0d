using System;
using Tormeno.Net.Desc;
using System.Collections.Generic;
using System.Text;
using Tormeno.Net;
using Tormeno.Net.URB;

namespace TELSAVEL.Net.Services.Probe.Model {

	/// <summary>
	/// Агрегатор описания типов входных параметров функции или выходных ответа.
	/// </summary>
	public class Args {
		public int Count { get { return args.Count; } }

		public struct Argument { 
			public Argument(String name, iType t) {
				Name = name;
				Type = t;
			}
			public String Name;
			public iType Type;
		};
		

		public Argument getArg(int inx) {
			return args[inx];
		}
		
		/// <summary>
		/// Выбирает тип данных используемый аргументом. Если не найдено возвращает null
		/// </summary>
		public iType getArgType(String name) {
			foreach (var a in args) {
				if (a.Name == name)
					return a.Type;
			}
			return null;
		}

		/// <summary>
		/// Получает аргументы по порядку
		/// </summary>
		public IEnumerable<Argument> Arguments { get { return args; } }

		/// <summary>
		/// Добавляет аргумент
		/// </summary>
		public void add(String name, iType type) {
			args.Add(new Argument(name, type));
		}

		/// <summary>
		/// Создает кортеж с пустыми значениями партнерами полями
		/// </summary>
		public Tormeno.Net.Desc.Tuple instantiate() {
			// Fields are created in declaration order, each from its type's instantiate.
			var tp = new Tormeno.Net.Desc.Tuple();
			foreach (var a in args)
				tp.add(a.Type.instantiate(), a.Name);
			return tp;
		}

		public override string ToString() {
			StringBuilder builder=new StringBuilder();
			foreach (var arg in args)
				builder.Append(arg.Type.Name).Append(' ').Append(arg.Name).Append(", ");
			// Removes the trailing ", ": two arguments give "int a, int b".
			if (args.Count>0)
				builder.Length-=2;
			return builder.ToString();
		}

		List<Argument> args=new List<Argument>(); 
	}
}
