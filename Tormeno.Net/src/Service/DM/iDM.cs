using Tormeno.Net.Driver.RCU;
using System;

namespace Tormeno.Net.Service.DM
{
	/// <summary>
	/// Rating of value while teh command processing
	/// </summary>
	public delegate DMRating DMHandler<T>(T old_state, T new_state);

	public enum eControlStatus
	{
		Free,                       // free for control
		/// <summary>
		/// Any value other than Free means the property is locked and cannot be controlled yet.
		/// </summary>
		LockedByGroupPolicyStrategy,// group policy strategy for the property is specified
		LockedByStartupTimeout,     // start-up control latency not occured yet
		LockedByManyActivities      // there are many active control locks on the property
	}

	/// <summary>
	/// Reports the full name of the item and how the request ended.
	/// </summary>
	public delegate void AsyncResult(String full_name, eCompleteResultCode rc);

	public enum eNodeType
	{
		Leaf,
		Module,
		Object,
		Group
	}
}
