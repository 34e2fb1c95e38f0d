/*
 * Version 4 driver that adds nothing to RdfDriverV3V4; the base class picks V4 calls from the
 * interface major version it is given.
 */
using Semver;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Common;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
	public class RdfDriverV4: RdfDriverV3V4
	{
		public RdfDriverV4(IUrbDriver urb, SemVersion interfaceVersion) : base(urb, interfaceVersion)
		{
			
		}
	}
}
