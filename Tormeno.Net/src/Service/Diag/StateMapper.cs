/*
 * Packs a remapping of cause states into one int. It has five 3-bit fields indexed by a cause's
 * combined state (Ok, Warn, Alarm, Unknow, Disable), and each field holds the combined state that
 * one turns into. A field value of 7, or anything above 4, means the cause is dropped. Mappers are
 * built from a string of up to five characters or edited one field at a time with set, and
 * ToString writes them back in the same character form.
 */
using System;
using System.Text;

namespace Tormeno.Net.Service.Diag
{
   public struct StateMapper
   {
      public enum eCombinedState
      {
         Ok = 0,
         Warn = 1,
         Alarm = 2,

         Unknow = 3,
         Disable = 4,
         Ignore = 7
      }

      /// <summary>
      /// Fills the positions a short map string leaves out, so each unspecified field maps its
      /// state to itself.
      /// </summary>
      public const string cOneString = "12345";

      /// <summary>
      /// Default mapper built by make(); IsOne compares against it.
      /// </summary>
      public static readonly StateMapper One;
      public readonly int Map;

      static StateMapper()
      {
         One = make();
      }

      public static StateMapper make()
      {
         return new StateMapper(18056);
      }


      public static StateMapper make(string map)
      {
         if (string.IsNullOrEmpty(map))
            return make();

         if (map.Length > 5)
            throw new Exception(string.Format("Строка карты состояний '{0}' должна быть короче пяти символов.", map));

         int ret = 0;

         // Example: "xw" gives Ignore (7) for Ok and Warn (1) for Warn, and the rest come from
         // "345": 7 | 1<<3 | 2<<6 | 3<<9 | 4<<12 = 18063.
         for (int i = 0; i < 5; ++i)
         {
            eCombinedState cs;

            if (!tryConvert((i < map.Length) ? map[i] : cOneString[i], out cs))
               throw new Exception(string.Format("Строка карты состояний '{0}' содержит недопустимый символ {1}.", map, map[i]));

            ret |= (int)cs << (i * 3);
         }

         return new StateMapper(ret);
      }

      public StateMapper(int mapper)
      {
         Map = mapper;
      }

      public bool IsOne
      {
         get
         {
            return Map == One.Map;
         }
      }

      /// <summary>
      /// Disabled outranks the state when choosing the field. Returns false when the field holds
      /// Ignore or any value above 4, which means drop; out_state is then Unknown and not disabled.
      /// </summary>
      public bool map(eCauseState state, bool disable, out DiagState out_state)
      {
         eCauseState s;
         bool disabled;

         int k = (int)convert(state, disable);

         // Multiplication binds before the shift and the shift before the mask, so this reads bits
         // k*3 to k*3+2.
         var r = convert((byte)(Map >> k * 3 & 7), out s, out disabled);

         out_state = new DiagState(s, disabled);

         return r;
      }

      public bool map(iDiagState st, out DiagState out_state)
      {
         return map(st.State, st.Disabled, out out_state);
      }

      public eCombinedState get(eCombinedState key)
      {
         return (eCombinedState)(Map >> ((int)key * 3) & 7);
      }

      

      public static StateMapper set(StateMapper map, eCombinedState key, eCombinedState value)
      {
         // Clears the key's three bits and writes only the low three bits of value into them,
         // returning a new mapper.
         return new StateMapper( (map.Map & ~(7 << ((int)key * 3))) | (((int)value & 7) << ((int)key * 3)));
      }

      /// <summary>
      /// Any state other than Ok, Warning and Alarm falls into the Unknow field.
      /// </summary>
      static eCombinedState convert(eCauseState state, bool disable)
      {
         if (disable)
            return eCombinedState.Disable;

         switch (state)
         {
         case eCauseState.Ok: return eCombinedState.Ok;
         case eCauseState.Warning: return eCombinedState.Warn;
         case eCauseState.Alarm: return eCombinedState.Alarm;
         }

         return eCombinedState.Unknow;
      }

      static bool convert(eCombinedState cs, out eCauseState state, out bool disable)
      {
         state = eCauseState.Unknown;
         disable = false;

         switch(cs)
         {
         case eCombinedState.Ignore: return false;

         case eCombinedState.Disable: disable = true; break;
         case eCombinedState.Ok: state = eCauseState.Ok; break;
         case eCombinedState.Warn: state = eCauseState.Warning; break;
         case eCombinedState.Alarm: state = eCauseState.Alarm; break;
         }

         return true;
      }

      

      static bool convert(byte v, out eCauseState state, out bool disable)
      {
         if (v > 4)
            v = 7;

         return convert((eCombinedState)v, out state, out disable);
      }


      /// <summary>
      /// Digits 1 to 5 follow the field order, so "12345" parses to each state itself, while '0',
      /// 'x' and 'X' mean Ignore.
      /// </summary>
      public static bool tryConvert(char c, out eCombinedState ret)
      {
         ret = eCombinedState.Unknow;

         switch (c)
         {
         case '1':
         case 'O':
         case 'o':
            ret = eCombinedState.Ok;
            break;

         case '2':
         case 'W':
         case 'w':
            ret = eCombinedState.Warn;
            break;

         case '3':
         case 'A':
         case 'a':
            ret = eCombinedState.Alarm;
            break;

         case '4':
         case 'U':
         case 'u':
            ret = eCombinedState.Unknow;
            break;

         case '5':
         case 'D':
         case 'd':
            ret = eCombinedState.Disable;
            break;

         case '0':
         case 'x':
         case 'X':
            ret = eCombinedState.Ignore;
            break;

         default:
            {
               return false;
            }
         }

         return true;
      }


      /// <summary>
      /// Writes the fields in key order, each as its value plus one, with 7 written as '0'. The
      /// "xw" mapper from make comes back as "02345".
      /// </summary>
      public override string ToString()
      {
         var ret = new StringBuilder(6);

         return ret.Append(toNumChar(Map))
            .Append(toNumChar(Map >> 3))
               .Append(toNumChar(Map >> 6))
                  .Append(toNumChar(Map >> 9))
                     .Append(toNumChar(Map >> 12))
                        .ToString();
      }
      
      char toNumChar(int v)
      {
         return ((v & 7) != 7) ? (char)((v & 7) + '1') : '0';
      }
   }
}
