/*
 * Describes a State probe whose states come from an enumeration. load reads two bytes from the
 * stream, the new state and then the previous state, and wraps them as enum instances in a named
 * tuple. validate builds the state list from the enumeration and rejects a probe that has no
 * states or has arguments. Elements outside the byte range are reported to the device instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace TELSAVEL.Net.Services.Probe.Model
{
	public class StateProbe : Probe
	{
		public StateProbe(Int32 id, string name) : base(id, name, eProbeType.State)
        { }
		public StateProbe(Int32 id, string name, EnumType enum_type, EnumTypeItem init) : 
            base(id, name, eProbeType.State)
		{
			Enumeration = enum_type;
			Initial = init;
		}
		public EnumType Enumeration { get; set; }
        public EnumTypeItem Initial { get; set; }
		public override iDataSource load(SerialStream st, out Tuple args, Int32 vid)
		{
			// Enumeration must be set before load; each state takes one byte, with the new state
			// first and the previous state second.
			var arg_1 = (EnumInstance)Enumeration.instantiate();
            arg_1.EnumValue = st.pop_byte();
			EnumInstance arg_2 = (EnumInstance)Enumeration.instantiate();
			arg_2.EnumValue = st.pop_byte();
			args = new Tuple();		
			args.add(arg_1, "new_state");
			args.add(arg_2, "prev_state"); 
			return new DataSource(this, vid);
		}
		
		public override void validate()
		{
			base.validate();
			// The states are built here, so states.Count counts only the elements that passed the
			// byte-range check; a null Enumeration leaves the list empty, and the check below
			// throws.
			createStates();
			if (states.Count == 0)
				throw new ProbeException("Проба " + Name + " не имеет ни одного описанного состояния.")
				{ Probe = this };
			if (Args.Count > 0)
				throw new ProbeException("Проба " + Name + " типа State не может иметь аргументов.",
                    "Попробуйте удалить атрибут PROBE.Args")
				{ Probe = this };
		}

        public override void getAllUsedTypes(Dictionary<string, iType> dst)
        {
            base.getAllUsedTypes(dst);
            safeAddToCollection(dst, Enumeration);
        }
				
		private void createStates()
		{
			if (Enumeration == null)
				return;
			foreach (var iti in Enumeration.Elements)
			{
				try
				{
					// Each state travels as one byte, so its value must be between 0 and 255. A
					// failing element is skipped and its error is added to the device's loading
					// errors, so the loop goes on with the remaining elements.
					if ((iti.Value < 0) || (iti.Value > 255))
						throw new ProbeException("Значение элемента перечисления " + Enumeration.Name
                            + "." + iti.Name
                            + ", используемого для описания состояний пробы " + Name
                            + ", выходит за границы допустимого диапазона [0, 256).")
						{ Probe = this };
					var st = new State((Int32)iti.Value, iti.Name);
					st.Title = iti.Title;
					st.Text = iti.Text;
					states.Add(st);
				}
				catch (ProbeException e)
				{
					e.Device = Device;
					Device._addLoadingException(e);
				}
			}
		}

		public class State
		{
			public State(Int32 id, string name)
			{
				ID = id;
				Name = name;
			}
            public Int32 ID { get; private set; }
			public string Name { get; private set; }
			public string Title { get; set; }
            public string Text { get; set; }
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(Type.ToString()).Append(' ').Append(Name)
				.Append(" pid:").Append(ID).Append(" {");
			// The state names are taken from the enumeration directly, not from the validated
			// states list.
			foreach (EnumTypeItem state in Enumeration.Elements)
			{
				sb.Append(state.Name).Append(' ');
			}
			sb.Append('}');
			return sb.ToString();
		}
		
        private List<State> states = new List<State>();
	}
}
