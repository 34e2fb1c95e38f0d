/*
 * Declares the general contracts shared across the library: identity, color, filters, a staged
 * tick distributor, observers, rectangle geometry, byte streams and queues, a tree node, a
 * chaining printer and validation into an exception log. Byte flows share copyFrom, read and
 * write. Serial streams and collections add single-byte pop, peek and push on top of those.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Libs
{
	public interface iUnique
	{
		int ID { get; }
	}

	public interface iColor
	{
		UInt32 RGBA { get; }
	}

	public interface iFilter<T>
	{
		bool question(T data);
	}

	public interface iGroupFilter<T> : iFilter<T>
	{
		void add(iFilter<T> item);
		void clear();
	}

	public delegate void TickDelegate(int delta_time_ms);

	public interface iTickDistributor
	{
		/// <summary>
		/// Multipler is settable and syncTick returns an Int32. TickDelegate passes the elapsed
		/// time, in milliseconds per its parameter name, to each of the five stage events.
		/// </summary>
		Int32 Multipler { get; set; }
		Int32 syncTick();
		event TickDelegate PrePreTickEvent;
		event TickDelegate PreTickEvent;
		event TickDelegate TickEvent;
		event TickDelegate PostTickEvent;
		event TickDelegate PostPostTickEvent;
	}

	public interface iObservable<out T>
	{
		bool observe(iObserver<T> observator);
	}

	/// <summary>
	/// open and item return bool while close returns nothing; on the producer side, observe also
	/// returns bool.
	/// </summary>
	public interface iObserver<in T>
	{
		bool item(T item);
		bool open();
		void close();
	}

	/// <summary>
	/// iRect combines iPoint2 and iSize2, so it carries X, Y, Width and Height next to Top, Left,
	/// Right and Bottom.
	/// </summary>
	public interface iRect : iPoint2, iSize2
	{
		Int32 Top { get; set; }
		Int32 Left { get; set; }
		Int32 Right { get; set; }
		Int32 Bottom { get; set; }
	}

	public interface iPoint2
	{
		Int32 X { get; set; }
		Int32 Y { get; set; }
	}

	public interface iSize2
	{
		Int32 Width { get; set; }
		Int32 Height { get; set; }
	}

	public interface iNamed
	{
		string Name { get; }
	}

	public interface iBegotten<out T>
	{
		T getParent();
	}

	public interface iMeasurable
	{
		string Units { get; set; }
	}

	public interface iSerialStream : iFlow
	{
		/// <summary>
		/// pop and peek return Int32 while push takes a byte, so their results can hold values
		/// outside the byte range 0 to 255.
		/// </summary>
		Int32 pop();
		Int32 peek();
		bool push(byte value);
		/// <summary>
		/// Empties the stream.
		/// </summary>
		void clear();
	}

	public interface iSerialCollection : iSerialStream, iFlow, IEnumerable<byte>, System.Collections.IEnumerable
	{
		bool Empty { get; }
		bool Full { get; }
		Int32 Length { get; }
		Int32 Capacity { get; }
		byte this[Int32 inx] { get; set; }
		void clear();
	}

	public interface iFlow
	{
		/// <summary>
		/// cnt defaults to -1 when omitted. read and write take a byte array, an offset and a
		/// count, and return an int.
		/// </summary>
		int copyFrom(iFlow src, int cnt = -1);
		int read(Byte[] dest, int offset, int count);
		int write(Byte[] src, int offset, int count);
	}

	public interface iQueue<T>
	{
		Int32 Capacity { get; }
		Int32 Length { get; }
		bool Empty { get; }
		bool Full { get; }
		T peek();
		T pop();
		void push(T v);
		void clear();
	}

	public interface iBufferedFlow : iFlow
	{
		Int32 BytesToRead { get; }
		Int32 BytesToWrite { get; }

		/// <summary>
		/// When TRUE there all datas was be pushed to external streams or opposite side device
		/// </summary>
		bool WriteComplete { get; }
	}

	public interface iDisplayable
	{
		string DisplayTitle { get; }
		string DisplayDetails { get; }
	}

	public interface iUndead
	{
		bool Zombie { get; }
	}

	public enum eResurgentExistentialStatus
	{
		Alive,
		Ghost,
		Void
	}

	/// <summary>
	/// relive returns bool, and onExistentialStatusChanged passes the object itself to its
	/// handlers.
	/// </summary>
	public interface iResurgent
	{
		eResurgentExistentialStatus ExistentialStatus { get; }
		bool relive();
		event Action<iResurgent> onExistentialStatusChanged;
	}

	public interface iNode<T>
	{
		/// <summary>
		/// Parent, Next, Prev and Child are all settable links, so a node can sit in a sibling
		/// chain and hold a child at the same time.
		/// </summary>
		iNode<T> Parent { get; set; }
		iNode<T> Next { get; set; }
		iNode<T> Prev { get; set; }
		iNode<T> Child { get; set; }
		T Value { get; set; }

		iNode<T> insertAfter(iNode<T> list);
		iNode<T> insertBefore(iNode<T> list);
		iNode<T> add(iNode<T> node);
		iNode<T> dettach();
		iNode<T> split();
	}

	public interface iPrinter
	{
		iPrinter write(String s);
		iPrinter writeLine(String s);
		/// <summary>
		/// new_line defaults to true and end's text to null. Every method returns iPrinter, so
		/// calls chain, e.g. p.begin("x").writeLine("y").end().
		/// </summary>
		iPrinter begin(String s, bool new_line = true);
		iPrinter end(String s = null);
	}

	/// <summary>
	/// TException is constrained to Exception. validate writes into an iExceptionLog of that type
	/// instead of returning a result.
	/// </summary>
	public interface iValidable<in T, TException> where TException : Exception
	{
		void validate(T context, iExceptionLog<TException> dst);
	}
}
