/*
 * Connects a configuration repository to a server interface by attaching handlers to named remote
 * methods and property getters. Each handler reads its argument items, runs repository or folder
 * operations, writes a numeric result code (0 success, 1 not existing, 3 error) and then replies.
 * install stores the host and server, runs the optional initiator, then registers every handler.
 * uninstall clears those same handlers and drops host and server. Repository is read when each
 * call arrives, so handlers always use whichever repository is current.
 */
using System;
using System.Linq;
using Tormeno.Net.Log;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;

namespace Tormeno.Net.Driver.CFG
{
	public class RepoServer : iDriver, iSyncObject, iLogger
	{
		/// <summary>
		/// The logger is a child node named "CFGDriver" under the given parent, which may be null.
		/// </summary>
		public RepoServer(iLogNode log = null){	Logger = new LogNode(log, "CFGDriver"); }

		/// <summary>
		/// Only the two property getters check this for null, so it must be set before any method
		/// call arrives.
		/// </summary>
		public iRepo Repository{get; set;}

		public iDriverManager Host{get; private set;}

		public iServerInterface Server{get; private set;}

		public int Version
		{
			get { return 1; }
		}

		public int InterfaceID
		{
			get { return WellKnownStuff.getInterfaceID(WellKnownInterface.Cfg); }
		}

		public bool Installed{get; private set;}
		public bool Initialised{get; private set;}
		/// <summary>
		/// Shared by write and update. It finds the record by descriptor address across the whole
		/// repository and never creates one: a missing record yields 1. Exceptions from rec.write
		/// are not caught here.
		/// </summary>
		private void write(iServerMethodHandle h)
		{
			Descriptor d = Descriptor.load(h.Args.getItem("desc"));
			Record rec = Repository.getRecord(d.Address);
			if(rec == null)
			{
				h.RetValue.Value = 1;					//NotExist
				return;
			}

			rec.write(h.Args.getItem("data") as VariantInstance);
			h.RetValue.Value = 0;
		}

		public void install(iDriverManager host, iServerInterface server, Func<iDriver, bool> initiator)
		{
			Host = host;
			Server = server;

			// The initiator runs before any handler is attached, and its bool result is ignored.
			if(initiator != null) initiator(this);

			// Because write and update share one path, an update of a missing record reports 1
			// rather than creating it.
			Server.Methods.getItem("write").Call = h=>
				{
					write(h);
					h.Method.reply(h);
				};

			Server.Methods.getItem("update").Call = h=>
				{
					write(h);
					h.Method.reply(h);
				};

			// On success the stored record's descriptor is saved into the reply's desc. When the
			// record is missing, only result_code is set and desc and data stay untouched.
			Server.Methods.getItem("read").Call = h =>
				{
					Descriptor d = Descriptor.load(h.Args.getItem("desc"));
					Record rec = Repository.getRecord(d.Address);

					if(rec == null)
						h.RetValue.getItem("result_code").Value = 1;	//NotExist
					else
					{
						rec.Descriptor.save(h.RetValue.getItem("desc"));
						(h.RetValue.getItem("data") as VariantInstance).castFrom(rec.read());
						h.RetValue.getItem("result_code").Value = 0;
					}

					h.Method.reply(h);
				};

			Server.Methods.getItem("create").Call = h =>
				{
					Descriptor d1 = Descriptor.load(h.Args.getItem("desc"));
					// The folder is chosen by the address shifted right by 8, so address 0x0305
					// maps to RepoID 3 and only the low 8 bits address a record within that
					// folder.
					Folder fld = Repository.Folders.FirstOrDefault(f=>f.RepoID == d1.Address >> 8);

					if(fld == null)
					{
						h.RetValue.Value = 1;	//NotExist
						h.Method.reply(h);
						return;
					}

					Record rec = fld.getRecord(d1.Address);

					// This handler creates the record if it is missing and overwrites it if it
					// exists.
					if(rec == null)
					{
						try
						{
							fld.createRecord(d1, h.Args.getItem("data") as VariantInstance);
							h.RetValue.Value = 0;
						}
						catch(Exception)
						{
							h.RetValue.Value = 3;   //Error
						}
					}
					else
					{
						// The descriptor is copied before the guarded write, so if the write
						// throws, the new descriptor stays in place while 3 is reported.
						rec.Descriptor.copyFrom(d1);

						try
						{

							rec.write(h.Args.getItem("data") as VariantInstance);
							h.RetValue.Value = 0;
						}
						catch(Exception)
						{
							h.RetValue.Value = 3;   //Error
						}
					}

					h.Method.reply(h);
				};

			Server.Methods.getItem("readAttribute").Call = h =>
				{
					// No return value is set; only the not-implemented code is sent.
					h.Method.reply(h, eURBResultCode.ItemNotImplemented);
				};

			Server.Methods.getItem("apply").Call = h =>
				{
					// The folder-level apply runs before the repository-level apply for the same
					// RepoID. With no default folder, the reply is still 0.
					if(Repository.DefaultFolder != null)
						Repository.DefaultFolder.apply();

					h.RetValue.Value = 0;
					if(Repository.DefaultFolder != null)
						Repository.apply(Repository.DefaultFolder.RepoID);
					h.Method.reply(h);
				};

			Server.Methods.getItem("rollback").Call = h =>
				{
					// Mirrors apply, using the same order of folder first and repository second.
					if(Repository.DefaultFolder != null)
						Repository.DefaultFolder.rollback();

					h.RetValue.Value = 0;
					if(Repository.DefaultFolder != null)
						Repository.rollback(Repository.DefaultFolder.RepoID);
					h.Method.reply(h);
				};

			Server.Methods.getItem("erase").Call = h =>
				{
					// A missing default folder and a failed erase both produce 1.
					if(Repository.DefaultFolder == null)
						h.RetValue.Value = 1;
					else
					{
						Folder df = Repository.DefaultFolder;
						if(df.erase((int)h.Args.getItem("addr").Value))
							h.RetValue.Value = 0;
						else
							h.RetValue.Value = 1;
					}

					h.Method.reply(h);
				};

			Server.Methods.getItem("format").Call = h =>
				{
					// Reports 0 even when there is no default folder to format.
					if(Repository.DefaultFolder != null)
						Repository.DefaultFolder.format();

					h.RetValue.Value = 0;
					h.Method.reply(h);
				};

			Server.Methods.getItem("reboot").Call = h =>
				{
					Repository.reboot();
					h.RetValue.Value = 0;
					h.Method.reply(h);
				};

			Server.Methods.getItem("createRepo").Call = h =>
				{
					// Arguments go to the Folder constructor in the order rid, capacity, tag,
					// version, and the reply is 0 unconditionally.
					Repository.addFolder(new Folder((int)h.Args.getItem("rid").Value,
													(int)h.Args.getItem("capacity").Value,
													(int)h.Args.getItem("tag").Value,
													(int)h.Args.getItem("version").Value));

					h.RetValue.Value = 0;
					h.Method.reply(h);
				};

			Server.Methods.getItem("removeRepo").Call = h =>
				{
					int rid = h.Args.getItem("rid").Value;

					if(Repository.removeFolder(rid))
						h.RetValue.Value = 0;
					else
						h.RetValue.Value = 3;

					h.Method.reply(h);
				};

			Server.Methods.getItem("getRepositoryCard").Call = h =>
				{
					// simple_mode and valid are always 1, and records counts by enumerating
					// Records. An unknown rid sets only rc to 3.
					int rid = h.Args.getItem("rid").Value;
					Folder fol = Repository.Folders.FirstOrDefault(a=>a.RepoID == rid);

					if(fol != null)
					{
						h.RetValue.getItem("version").Value = fol.Version;
						h.RetValue.getItem("tag").Value = fol.Tag;

						Instance card = h.RetValue.getItem("card");
						card.getItem("simple_mode").Value = 1;
						card.getItem("valid").Value = 1;
						card.getItem("hash").Value = fol.getHash();
						card.getItem("records").Value = fol.Records.Count();
						card.getItem("capacity").Value = fol.Capacity;

						h.RetValue.getItem("rc").Value = 0;
					}
					else
					{
						h.RetValue.getItem("rc").Value = 3; //Error, no such folder
					}

					h.Method.reply(h);
				};

			Server.Methods.getItem("applyV2").Call = h =>
				{
					int rid = h.Args.getItem("rid").Value;

					// Unlike apply, only the repository-level apply runs here, not the folder's
					// own apply.
					if(Repository.Folders.FirstOrDefault(a=>a.RepoID == rid) != null)
					{
						Repository.apply(rid);
						h.RetValue.Value = 0;
					}
					else
						h.RetValue.Value = 3; //Error, no such repository

					h.Method.reply(h);
				};

			Server.Methods.getItem("rollbackV2").Call = h =>
				{
					int rid = h.Args.getItem("rid").Value;

					if(Repository.Folders.FirstOrDefault(a=>a.RepoID == rid) != null)
					{
						Repository.rollback(rid);
						h.RetValue.Value = 0;
					}
					else
						h.RetValue.Value = 3; //Error, no such repository

					h.Method.reply(h);
				};

			Server.Methods.getItem("formatV2").Call = h =>
				{
					int rid = h.Args.getItem("rid").Value;
					Folder fol = Repository.Folders.FirstOrDefault(a=>a.RepoID == rid);

					if(fol != null)
					{
						// Formats the folder found by rid directly, not the default folder.
						fol.format();
						h.RetValue.Value = 0;
					}
					else
						h.RetValue.Value = 3; //Error, no such repository

					h.Method.reply(h);
				};

			// Without a repository or a default folder, hash, records and capacity are left
			// untouched.
			Server.Properties.getItem("RepositoryCard").Get = h =>
				{
					// capacity is the fixed 256, not the folder's Capacity.
					h.Value.Value.simple_mode = true;
					h.Value.Value.valid = Repository != null;

					if(Repository != null && Repository.DefaultFolder != null)
					{
						h.Value.Value.hash = Repository.DefaultFolder.getHash();
						h.Value.Value.records = Repository.DefaultFolder.Count;
						h.Value.Value.capacity = 256;
					}
					h.Property.reply(h);
				};

			Server.Properties.getItem("CfgCard").Get = h =>
				{
					// store_capacity is 0xFFFF (65535) with a repository and 0 without one.
					// free_space subtracts the record counts of all folders; for example, folders
					// holding 10 and 5 records give 65535 - 15 = 65520.
					int capacity = Repository==null ? 0 : 0xFFFF;
					h.Value.Value.store_capacity = capacity;

					if(Repository != null)
					{
						ArrayInstance reps = h.Value.getItem("repo_list") as ArrayInstance;
						// The list is cleared and rebuilt on every read, so it holds the RepoIDs
						// in Folders order with no leftovers from earlier reads.
						reps.clear();
						int rsum = 0;

						foreach(Folder rep in Repository.Folders)
						{
							rsum += rep.Count;
							reps.add();
							reps.getItem(reps.ItemsCount-1).Value = rep.RepoID;
						}

						h.Value.Value.free_space = capacity - rsum;
					}

					h.Property.reply(h);
				};

			// These flags are set only after every handler has been attached.
			Installed = true;
			Initialised = true;
		}

		public void uninstall()
		{
			// Server is dereferenced before it is cleared, so this throws NullReferenceException
			// unless install ran first.
			Server.Methods.getItem("write").Call = null;
			Server.Methods.getItem("update").Call = null;
			Server.Methods.getItem("read").Call = null;
			Server.Methods.getItem("create").Call = null;
			Server.Methods.getItem("readAttribute").Call = null;
			Server.Methods.getItem("apply").Call = null;
			Server.Methods.getItem("rollback").Call = null;
			Server.Methods.getItem("erase").Call = null;
			Server.Methods.getItem("format").Call = null;
			Server.Methods.getItem("reboot").Call = null;
			Server.Methods.getItem("createRepo").Call = null;
			Server.Methods.getItem("removeRepo").Call = null;
			Server.Methods.getItem("getRepositoryCard").Call = null;
			Server.Methods.getItem("applyV2").Call = null;
			Server.Methods.getItem("rollbackV2").Call = null;
			Server.Methods.getItem("formatV2").Call = null;

			Server.Properties.getItem("RepositoryCard").Get = null;
			Server.Properties.getItem("CfgCard").Get = null;

			Host = null;
			Server = null;

			Installed = false;
			Initialised = false;
		}

		/// <summary>
		/// Has no periodic work; the driver acts only on incoming calls.
		/// </summary>
		public void tick(int dt)
		{
		}

		public iLogNode Logger {get;}
	}
}
