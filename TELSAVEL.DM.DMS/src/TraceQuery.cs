/*
 * Holds optional filter criteria and copies them to and from an Instance, where the integer fields
 * is a bit mask of which criteria are present: 1 TimeMin, 2 TimeMax, 4 Object, 8 Subject, 16
 * ActionGroup, 32 ActionID. Times pass through UrbClock conversion in both directions.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Gears;
using System;

namespace TELSAVEL.DM.DMS
{
    public class TraceQuery
    {
	public DateTime? TimeMin;
	public DateTime? TimeMax;
	public ushort? Object;
	public ushort? Subject;
	public ushort? ActionGroup;
	public byte? ActionID;

	public TraceQuery(Instance inst)
	{
	    load(inst);
	}

	public TraceQuery()
	{
	}

	/// <summary>
	/// Only flagged properties are assigned; others keep their prior values, so reusing an object
	/// merges queries. For fields = 5, only TimeMin and Object are read.
	/// </summary>
	public void load(Instance src)
	{
	    int fields = (int)src.Value.fields;

	    if ((fields & 1) != 0)
	    {
		TimeMin = UrbClock.urbTime2Native((uint)(int)src.Value.time_min);
	    }

	    if ((fields & 2) != 0)
	    {
		TimeMax = UrbClock.urbTime2Native((uint)(int)src.Value.time_max);
	    }

	    if ((fields & 4) != 0)
	    {
		Object = (ushort)(int)src.getItem("object").Value;
	    }

	    if ((fields & 8) != 0)
	    {
		Subject = (ushort)(int)src.getItem("subject").Value;
	    }

	    if ((fields & 16) != 0)
	    {
		ActionGroup = (ushort)(int)src.Value.action_group;
	    }

	    if ((fields & 32) != 0)
	    {
		ActionID = (byte)(int)src.Value.action_id;
	    }
	}

	/// <summary>
	/// The mask lists only set properties, e.g. Subject and ActionID alone give fields = 8 | 32 =
	/// 40; members of dst for unset properties are left untouched.
	/// </summary>
	public void save(Instance dst)
	{
	    int fields = 0;

	    if (TimeMin.HasValue)
	    {
		fields |= 1;
		dst.Value.time_min = (int)UrbClock.native2urbTime(TimeMin.Value);
	    }

	    if (TimeMax.HasValue)
	    {
		fields |= 2;
		dst.Value.time_max = (int)UrbClock.native2urbTime(TimeMax.Value);
	    }

	    if (Object.HasValue)
	    {
		fields |= 4;
		dst.getItem("object").Value = (int)Object.Value;
	    }

	    if (Subject.HasValue)
	    {
		fields |= 8;
		dst.Value.subject = (int)Subject.Value;
	    }

	    if (ActionGroup.HasValue)
	    {
		fields |= 16;
		dst.Value.action_group = (int)ActionGroup.Value;
	    }

	    if (ActionID.HasValue)
	    {
		fields |= 32;
		dst.Value.action_id = (int)ActionID.Value;
	    }

	    dst.Value.fields = fields;
	}
    }
}
