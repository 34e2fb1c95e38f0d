/*
 * Server-side model of diagnostic causes grouped into channels. Each Cause holds the state,
 * disabled flag and optional reason for one cause description. Every real change goes through
 * change(), which reports the cause to the owning channel's DiagnosticMap. Channel builds its
 * causes from its description and keeps them sorted so they can be found by binary search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Service.Diag.Model;

namespace Tormeno.Net.Service.Diag.Server
{
   public class Cause : iDiagState, iUnique
   {
      public Cause(Channel ch, Tormeno.Net.Service.Diag.Model.Cause desc)
      {
         Description = desc;
         Channel = ch;

         // Causes whose description has an ArgType start with a fresh reason instance; the others
         // keep a null reason.
         if (HasReason)
            reason = desc.ArgType.instantiate();

         state = eCauseState.Unknown;
         disabled = false;
      }

      public Model.Cause Description { get; private set; }
      public Channel Channel { get; private set; }

      public string Name { get { return Description.Name; } }
      public int ID { get { return Description.ID; } }

      /// <summary>
      /// The channel ID sits above the low byte holding the cause ID: channel 3, cause 5 gives 773.
      /// </summary>
      public int Address { get { return (Channel.ID << 8) + ID; } }

      public int Attr
      {
         get
         {
            // One bit chosen by the state's numeric value, plus bit 4 when disabled. For example,
            // a disabled state of value 2 gives 4 + 16 = 20.
            return (1 << (int)state) + (disabled ? (1 << 4) : 0);
         }
      }

      bool disabled;
      public bool Disabled
      {
         get
         {
            return disabled;
         }
         set
         {
            if (disabled == value)
               return;

            // Setters go through change so the map is notified of every real change.
            change(state, reason, value);
         }
      }

      eCauseState state;
      public eCauseState State
      {
         get
         {
            return state;
         }
         set
         {
            if (value == state)
               return;

            change(value, reason, disabled);
         }
      }

      Instance reason;
      public Instance Reason
      {
         get
         {
            return reason;
         }
         set
         {
            // A cause with an ArgType must always carry a reason; null is allowed only when it has
            // none.
            if (value == null && HasReason)
               throw new ArgumentNullException("reason");

            change(state, value, disabled);
         }
      }

      public bool HasReason
      {
         get
         {
            return Description.ArgType != null;
         }
      }

      public bool change(eCauseState state, bool disabled)
      {
         return change(state, reason, disabled);
      }

      /// <summary>
      /// Returns false and notifies no one when the state, the disabled flag and the reason (by
      /// Equals, or both null) all match. Otherwise it stores all three and reports the change to
      /// the map.
      /// </summary>
      public bool change(eCauseState _state, Instance _reason, bool _disabled)
      {
         if (state == _state && disabled == _disabled)
         {
            if (reason == null ? _reason == null : reason.Equals(_reason))
               return false;
         }

         state = _state;
         disabled = _disabled;
         reason = _reason;

         Channel.Map.onChanged(this);
         return true;
      }


      /// <summary>
      /// Passes when Attr shares at least one bit with include_mask and none with exclude_mask. For
      /// example, exclude 0x10 rejects every disabled cause.
      /// </summary>
      public bool filter(ushort include_mask, ushort exclude_mask)
      {
         var t = Attr;

         if ((t & include_mask) == 0)
            return false;

         if ((t & exclude_mask) != 0)
            return false;

         return true;
      }

      
      public bool save(Encoder dst)
      {
         return dst.save(Address, state, disabled, reason);
      }
   }

   public class Channel : iUnique
   {
      private readonly List<Cause> causes;

      public Channel(DiagnosticMap map, Tormeno.Net.Service.Diag.Model.Channel desc)
      {
         Description = desc;
         Map = map;

         causes = new List<Cause>(desc.CausesDict.Count);

         foreach (var cause in desc.Causes)
            causes.Add(new Cause(this, cause));
         
         // getCause(int) and tryFindCauseGE binary-search this list, so it is sorted here with the
         // comparer they depend on.
         causes.Sort(UniqueExtension.Comparer);
      }

      public Tormeno.Net.Service.Diag.Model.Channel Description { get; private set; }

      public int ID
      {
         get
         {
            return Description.ID;
         }
      }

      public string Name
      {
         get
         {
            return Description.Name;
         }
      }

      public DiagnosticMap Map { get; private set; }

      /// <summary>
      /// Linear scan by name; returns null when no cause matches.
      /// </summary>
      public Cause getCause(string name)
      {
         return causes.FirstOrDefault((c) => c.Description.Name == name);
      }

      public Cause getCause(int id)
      {
         var pos = causes.binarySearch(id);

         if (pos >= 0)
            return causes[pos];

         return null;
      }

      public IReadOnlyList<Cause> Causes
      {
         get
         {
            return causes;
         }
      }

      /// <summary>
      /// inx is the found position cast to byte, and is meaningful only when the method returns
      /// true.
      /// </summary>
      public bool tryFindCauseGE(byte id, out byte inx)
      {
         var pos = causes.binarySearchGE(id);

         inx = (byte)pos;

         return pos >= 0;
      }
   }
}
