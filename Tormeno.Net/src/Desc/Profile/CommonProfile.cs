/*
 * Searches a device library for defines whose type matches a given type, optionally narrowed by an
 * attribute, that attribute's first argument and a device VID. Each public find builds an Observer
 * that holds the filters and an empty result list, passes it to DatabaseScanner.rescan, and
 * returns whatever the observer collected. tryFind takes the key from the type's own profile
 * attribute and then delegates to find.
 */
using System;
using System.Collections.Generic;

using Tormeno.UDDB;

namespace Tormeno.Net.Desc.Profile
	{
	using Attribute = Tormeno.UDDB.Attribute;

	public class CommonProfile
		{
		/// <summary>
		/// Native-prefixed attribute named profile, created with no arguments; lookups use only its
		/// Prefix and Name.
		/// </summary>
		public static Attribute DefaultProfileAttribute { get; private set; }

		static CommonProfile()
			{
			DefaultProfileAttribute = new Attribute(Attribute.ePrefix.Native, "profile", 0);
			}

		public CommonProfile(iDeviceLibrary dbl)
			{
			db = dbl;
			}

		/// <summary>
		/// Returns null rather than an empty list when the type has no profile attribute. A profile
		/// attribute with first argument "x" becomes key "x", so only defines whose own profile
		/// attribute starts with "x" match.
		/// </summary>
		public List<iDefine> tryFind(iType type)
			{
			if (type == null)
				throw new ArgumentNullException("type");
				
			Attribute attr = type.Attributes[DefaultProfileAttribute.Prefix, DefaultProfileAttribute.Name];
			if (attr == null)
				return null;

			return find(type, ((attr.ArgsCount == 0) ? null : attr[0].Value));			
			}

		public List<iDefine> find(iType type, string key = null)
			{
			if (type == null)
				throw new ArgumentNullException("type");

			Observer v = new Observer()
				{
				type = type,
				result = new List<iDefine>(),
				vid = -1,
				attr = DefaultProfileAttribute,
				key = key
				};

			DatabaseScanner.rescan(db, v);
			return v.result;
			}

		/// <summary>
		/// A null attr turns off attribute filtering and leaves only the type match; otherwise the
		/// attribute's first argument, if any, becomes the key.
		/// </summary>
		public List<iDefine> find(iType type, Attribute attr)
			{
			if (type == null)
				throw new ArgumentNullException("type");

			Observer v = new Observer()
				{
				type = type,
				result = new List<iDefine>(),
				vid = -1,
				attr = attr,
				key = (attr == null) ? null :
				      (attr.ArgsCount == 0) ? null : attr[0].Value
				};

			DatabaseScanner.rescan(db, v);
			return v.result;
			}

		/// <summary>
		/// A vid of zero or less accepts every device, like the -1 the other overloads pass; a
		/// positive vid accepts only the device with that VID.
		/// </summary>
		public List<iDefine> find(iType type, int vid, Attribute attr)
			{
			if (type == null)
				throw new ArgumentNullException("type");

			Observer v = new Observer()
				{
				type = type,
				result = new List<iDefine>(),
				vid = vid,
				attr = attr,
				key = (attr == null) ? null :
					  (attr.ArgsCount == 0) ? null : attr[0].Value
				};

			DatabaseScanner.rescan(db, v);
			return v.result;
			}

		private iDeviceLibrary db;

		internal class Observer : iDatabaseVisitor
			{
			public iType type;
			public List<iDefine> result;
			public int vid;
			public Attribute attr;
			public string key;
			public int finded;

			public Observer()
				{
				this.finded = 0;
				}

			/// <summary>
			/// The define is kept only if it carries an attribute with the filter's prefix and
			/// name, that attribute's first argument equals key when key is set, and its type
			/// duck-equals the searched type.
			/// </summary>
			public void visit(iDefine t)
				{
				if (attr != null)
					{
					Attribute attr = t.Attributes[this.attr.Prefix, this.attr.Name];
					if (attr == null)
						return;

					if (key != null)
						{
						if (attr.ArgsCount < 1)
							return;
						if (attr[0].Value != key)
							return;
						}
					}

				if (t.Type.DuckEqual(type) == false)
					return;

				result.Add(t);
				++finded;
				}

			public void begin()
				{
				this.finded = 0;
				}

			public void complete()
				{
				}

			public bool visit(iDevice dev)
				{
				return ((vid <= 0) || (vid == dev.VID));
				}

			public bool visit(iInterface ifc)
				{
				return ifc.ID == 255;
				}

			public void visit(iMethod mtd)
				{
				}

			public void visit(iProperty prop)
				{
				}

			public void visit(iEvent eve)
				{
				}

			public void visit(iType t)
				{
				}
			}
		}
	}
