/*
 * Union values carry an enum tag and load from or save to a SerialStream. A factory maps each key
 * to a constructor, and the receiver context holds one factory for each trace enum.
 */
using Tormeno.Net.Libs;
using System;

namespace Tormeno.Net.Service.Trace
{
	public interface iUnionValue<TKey>
	{
		TKey ItemType { get; }
		void load(TKey type, SerialStream st);
		void save(SerialStream st);
	}
	public interface iUnionFactory<TKey>
	{
		void registerFactory(TKey key, Func<iUnionValue<TKey>> factory);
		iUnionValue<TKey> make(TKey key);
		/// <summary>
		/// tryMake reports through its bool whether a value was made, for keys that may lack a
		/// registered factory.
		/// </summary>
		Boolean tryMake(TKey key, out iUnionValue<TKey> result);
		bool contains(TKey key);
	}
	public interface iReceiverContext
	{
		iUnionFactory<eSubjectOption> Subject { get; }
		iUnionFactory<eNamespaceOption> Namespace { get; }
		iUnionFactory<eUserStatus> User { get; }
		iUnionFactory<eActionOption> Action { get; }
		iUnionFactory<eObjectOption> Object { get; }
	}
}
