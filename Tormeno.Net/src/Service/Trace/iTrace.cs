/*
 * Each trace enum puts Empty or Unknown at zero, so a default value means no option or an unknown
 * user.
 */
using System;

namespace Tormeno.Net.Service.Trace
{
	public enum eSubjectOption
	{
		Empty = 0,

		DeviceIdentity = 1
	}
	public enum eObjectOption
	{
		Empty = 0,
		
		TraceObject = 1
	}
	public enum eUserStatus
	{
		Unknown = 0,
		System = 1,
		Anonimous = 2,
		LocalUser = 3,
		DomainUser = 4
	}
	public enum eActionOption
	{
		Empty = 0,
		GlobalAction = 1
	}
	public enum eNamespaceOption
	{
		Empty = 0,
		DomainToken=1,
		String = 2
	}
}
