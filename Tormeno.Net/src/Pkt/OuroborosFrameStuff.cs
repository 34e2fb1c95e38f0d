/*
 * Extension methods on OuroborosFrame for three jobs: building replies, rendering frames as text,
 * and decoding their payloads. The reply builders copy addressing from a request and fill Data
 * either with a one-byte result code or through a streamer or pickler. Rendering resolves the
 * device, then the interface, then the element through an iDeviceLibrary. It then asks a data
 * factory for a typed container and loads the payload into it. The load helpers at the end do the
 * same decoding for request handling and report failures as eURBResultCode values.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;
using Tormeno.Net.Pkt;
using Tormeno.UDDB.Libs;
using System;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net.Pkt {
	public static class OuroborosFrameStuff {
		/// <summary>
		/// Turns a request into a result reply in place. The payload is replaced by the single code
		/// byte, so the original arguments are lost.
		/// </summary>
		public static bool tryConvertToReply (this OuroborosFrame self, eURBResultCode code) {
			if (self.Empty) return false;
			// A frame that is already a reply is left untouched and false is returned.
			if (self.ReplyFlag) return false;
			self.ReplyFlag = true;
			self.ResultFlag = true;
			self.Data.clear();
			self.Data.push((byte)code);
			return true;
		}

		public static bool reply (this OuroborosFrame self, OuroborosFrame request, eURBResultCode code, ushort vid = 0) {
			// self is marked empty first, so a rejected request leaves it empty rather than
			// half-filled.
			self.Empty = true;
			if (request.Empty) return false;
			if (request.ReplyFlag) return false;
			self.Empty = false;
			self.ReplyFlag = true;
			self.ResultFlag = true;
			self.InterfaceID = request.InterfaceID;
			self.ElementID = request.ElementID;
			// A vid of zero keeps the request's DeviceID. Any other vid, such as 0x12, replaces
			// it.
			self.DeviceID = vid == 0 ? request.DeviceID : vid;
			self.Cmd = request.Cmd;
			self.Data.clear();
			self.Data.push((byte)code);
			return true;
		}

		public static bool reply (this OuroborosFrame self, OuroborosFrame request, Action<SerialStream> streamer, ushort vid = 0) {
			self.Empty = true;
			if (request.Empty) return false;
			if (request.ReplyFlag) return false;
			self.Empty = false;
			self.ReplyFlag = true;
			// ResultFlag stays false because this reply carries a streamed payload, not a result
			// code.
			self.ResultFlag = false;
			self.Level = request.Level;
			self.InterfaceID = request.InterfaceID;
			self.ElementID = request.ElementID;
			self.DeviceID = vid == 0 ? request.DeviceID : vid;
			self.Cmd = request.Cmd;
			self.Data.clear();
			// If the streamer throws, false is returned, but self keeps its reply header and
			// whatever the streamer had already written.
			try {
				streamer(self.Data);
			} catch {
				return false;
			}
			return true;
		}

		public static bool reply (this OuroborosFrame self, OuroborosFrame request, iPickler pickler, ushort vid = 0) {
			self.Empty = true;
			if (request.Empty) return false;
			if (request.ReplyFlag) return false;
			self.Empty = false;
			self.ReplyFlag = true;
			self.ResultFlag = false;
			self.Level = request.Level;
			self.InterfaceID = request.InterfaceID;
			self.ElementID = request.ElementID;
			self.DeviceID = vid == 0 ? request.DeviceID : vid;
			self.Cmd = request.Cmd;
			self.Data.clear();
			// Unlike the streamer overload, an exception from pickle is not caught and reaches the
			// caller.
			pickler.pickle(self.Data);
			return true;
		}

		/// <summary>
		/// Matches on InterfaceID, ElementID and Cmd only. DeviceID is not compared, so a reply
		/// from another device with the same element and command also matches.
		/// </summary>
		public static bool isReply (this OuroborosFrame self, OuroborosFrame request) {
			if (request.Empty) return false;
			if (self.Empty) return false;
			if (request.ReplyFlag) return false;
			if (!self.ReplyFlag) return false;
			return self.InterfaceID == request.InterfaceID && self.ElementID == request.ElementID && self.Cmd == request.Cmd;
		}
		#region String Rendering
		/// <summary>
		/// Writes "&lt;cmd&gt; &lt;device&gt;.&lt;interface&gt;.&lt;element&gt;" and then a payload
		/// part that depends on Cmd and ReplyFlag. The first lookup that fails writes its "Unknown
		/// ..." text and returns false.
		/// </summary>
		public static bool render (this OuroborosFrame self, StringStream dest, iDeviceLibrary dev_lib) {
			Desc.iDevice dev = dev_lib.getDevice(self.DeviceID);
			if (dev == null) { dest.push("Unknown device"); return false; }
			Desc.iInterface inter_face = dev.getInterface(self.InterfaceID);
			if (inter_face == null) { dest.push("Unknown interface"); return false; }
			Desc.iElement element = inter_face.getElement(self.Cmd, self.ElementID);
			if (element == null) { dest.push("Unknown element"); return false; }
			iDataFactory factory = dev_lib.getDataFactory(self.InterfaceID);
			dest.push(self.Cmd);
			dest.push(' '); dest.push(dev.Name);
			dest.push('.'); dest.push(inter_face.Name);
			dest.push('.'); dest.push(element.Name);
			// Result-code frames stop after the names, and their code byte is not shown.
			if (self.ResultFlag) { return true; }
			if (factory == null) { dest.push(" Error:DataFactory failed"); return false; }
			Exception ex = null;
			switch (self.Cmd) {
				case eURBCommand.Get:
					if (self.ReplyFlag) {
						if (factory.instantiatePropertyValue(dev.VID, element.ID, out Instance v_reply) && OuroborosFrameStuff.load(self.Data, v_reply, out ex)) {
							dest.push(" Value:"); dest.push(v_reply.ToString());
							return true;
						}
					} else { return true; }
					break;
				case eURBCommand.Set:
					if (!self.ReplyFlag) {
						if (factory.instantiatePropertyValue(dev.VID, element.ID, out Instance v_request) && OuroborosFrameStuff.load(self.Data, v_request, out ex)) {
							dest.push(" Value:"); dest.push(v_request.ToString());
							return true;
						}
					} else { return true; }
					break;
				case eURBCommand.Call:
					if (self.ReplyFlag) {
						// The call-reply marker is written before decoding, so it stays in dest
						// even when loading the return value fails.
						dest.push("()");
						if (factory.instantiateMethodRetValue(dev.VID, element.ID, out Instance ret_v) && OuroborosFrameStuff.load(self.Data, ret_v, out ex)) {
							dest.push(" RetValue:"); dest.push(ret_v.ToString());
							return true;
						}
					} else {
						if (factory.instantiateMethodArgs(dev.VID, element.ID, out Tuple args) && OuroborosFrameStuff.load(self.Data, args, out ex)) {
							dest.push('(');
							bool first = true;
							// Arguments are written as name:value separated by commas. For
							// example, two items give "(a:1,b:2)".
							for (int _ = 0; _ < args.ItemsCount; _++) {
								if (!first) dest.push(",");
								first = false;
								dest.push(args[_].Name); dest.push(':'); dest.push(args[_].ToString());
							}
							dest.push(')');
							return true;
						}
					}
					break;
				case eURBCommand.Event:
					if (!self.ReplyFlag) {
						if (factory.instantiateEventArgs(dev.VID, element.ID, out Tuple evargs) && OuroborosFrameStuff.load(self.Data, evargs, out ex)) {
							dest.push('(');
							bool first = true;
							for (int _ = 0; _ < evargs.ItemsCount; _++) {
								if (!first) dest.push(",");
								first = false;
								dest.push(evargs[_].Name); dest.push(':'); dest.push(evargs[_].ToString());
							}
							dest.push(')');
							return true;
						}
					} else { dest.push("()"); return true; }
					break;
				default:
					dest.push("Unknown URB-command");
					return false;
			}
			// Reached when the factory could not create the container or when loading threw. In
			// the first case ex is still null and no message follows the label.
			dest.push(" DeserialisationException: " + (ex==null?null:ex.Message));
			return false;
		}

		/// <summary>
		/// Same walk as the StringStream overload, but it fills the PacketView fields. It uses the
		/// common data factory and shows a result code for result frames.
		/// </summary>
		public static bool render (this OuroborosFrame self, PacketView dest, iDeviceLibrary dev_lib) {
			Desc.iDevice dev = dev_lib.getDevice(self.DeviceID);
			if (dev == null) { dest.args = "Unknown device"; return false; }
			Desc.iInterface inter_face = dev.getInterface(self.InterfaceID);
			if (inter_face == null) { dest.args = "Unknown interface"; return false; }
			Desc.iElement element = inter_face.getElement(self.Cmd, self.ElementID);
			if (element == null) { dest.args = "Unknown element"; return false; }
			iDataFactory factory = dev_lib.getCommonDataFactory(self.InterfaceID);
			dest.inter_face = inter_face.Name;
			dest.element = element.Name;
			if (self.ResultFlag) {
				self.tryGetResultCode(out eURBResultCode code);
				dest.args = new ResultCode(code).ToString();
				return true;
			}
			if (factory == null) { dest.args = "DataFactory failed"; return false; }
			Exception ex = null;
			switch (self.Cmd) {
				case eURBCommand.Get:
					if (self.ReplyFlag) {
						if (factory.instantiatePropertyValue(dev.VID, element.ID, out Instance v_reply) && OuroborosFrameStuff.load(self.Data, v_reply, out ex)) {
							dest.args = v_reply.ToString();
							return true;
						}
					} else { return true; }
					break;
				case eURBCommand.Set:
					if (!self.ReplyFlag) {
						if (factory.instantiatePropertyValue(dev.VID, element.ID, out Instance v_request) && OuroborosFrameStuff.load(self.Data, v_request, out ex)) {
							dest.args = v_request.ToString();
							return true;
						}
					} else { return true; }
					break;
				case eURBCommand.Call:
					if (self.ReplyFlag) {
						if (factory.instantiateMethodRetValue(dev.VID, element.ID, out Instance ret_v) && OuroborosFrameStuff.load(self.Data, ret_v, out ex)) {
							dest.args = ret_v.ToString();
							return true;
						}
					} else {
						if (factory.instantiateMethodArgs(dev.VID, element.ID, out Tuple args) && OuroborosFrameStuff.load(self.Data, args, out ex)) {
							// Unlike the StringStream overload, the argument list is built without
							// surrounding parentheses.
							StringStream ret = new StringStream(1024);
							bool first = true;
							for (int _ = 0; _ < args.ItemsCount; _++) {
								if (!first) ret.push(",");
								first = false;
								ret.push(args[_].Name); ret.push(':'); ret.push(args[_].ToString());
							}
							dest.args = ret.ToString();
							return true;
						}
					}
					break;
				case eURBCommand.Event:
					if (!self.ReplyFlag) {
						if (factory.instantiateEventArgs(dev.VID, element.ID, out Tuple evargs) && OuroborosFrameStuff.load(self.Data, evargs, out ex)) {
							StringStream ret = new StringStream(1024);
							bool first = true;
							for (int _ = 0; _ < evargs.ItemsCount; _++) {
								if (!first) ret.push(",");
								first = false;
								ret.push(evargs[_].Name); ret.push(':'); ret.push(evargs[_].ToString());
							}
							dest.args = ret.ToString();
							return true;
						}
					} else { return true; }
					break;
				default:
					dest.args = "Unknown URB-command";
					return false;
			}
			dest.args = " DeserializationException: " + (ex == null ? null : ex.Message);
			return false;
		}

		/// <summary>
		/// Always reads from the start of the payload and puts ReadPosition back on both paths.
		/// Rendering therefore leaves the frame's read cursor as the caller had it.
		/// </summary>
		private static bool load (SerialStream st, Instance dest, out Exception exception) {
			int read_pos = st.ReadPosition;
			exception = null;
			try {
				st.ReadPosition = 0;
				dest.load(st);
			} catch(Exception ex) {
				exception = ex;
				st.ReadPosition = read_pos;
				return false;
			}
			st.ReadPosition = read_pos;
			return true;
		}
		#endregion
		#region PickUp Request Data
		/// <summary>
		/// Resets ReadPosition to 0 and leaves it wherever loading stopped. A failed instantiation
		/// is reported as UnknownDeviceID, and an exception while loading as ArgsError. On
		/// ArgsError the out value may still hold the partly loaded container from the factory.
		/// </summary>
		public static eURBResultCode loadMethodRetValue(this OuroborosFrame self, iDataFactory factory, out Instance method_ret_value) {
			// The factory is keyed by self.DeviceID here, whereas rendering uses the VID of the
			// device found in the library.
			if (!factory.instantiateMethodRetValue(self.DeviceID, self.ElementID, out method_ret_value)) {
				return eURBResultCode.UnknownDeviceID;
			}
			try {
				self.Data.ReadPosition = 0;
				method_ret_value.load(self.Data);
			} catch (Exception) {
				return eURBResultCode.ArgsError;
			}
			return eURBResultCode.Ok;
		}

		public static eURBResultCode loadMethodArgs(this OuroborosFrame self, iDataFactory factory, out Tuple method_args) {
			if (!factory.instantiateMethodArgs(self.DeviceID, self.ElementID, out method_args)) {
				return eURBResultCode.UnknownDeviceID;
			}
			try {
				self.Data.ReadPosition = 0;
				method_args.load(self.Data);
			} catch (Exception) {
				return eURBResultCode.ArgsError;
			}
			return eURBResultCode.Ok;
		}

		public static eURBResultCode loadPropertyValue(this OuroborosFrame self, iDataFactory factory, out Instance value) {
			if (!factory.instantiatePropertyValue(self.DeviceID, self.ElementID, out value)) {
				return eURBResultCode.UnknownDeviceID;
			}
			try {
				self.Data.ReadPosition = 0;
				value.load(self.Data);
			} catch (Exception) {
				return eURBResultCode.ArgsError;
			}
			return eURBResultCode.Ok;
		}

		public static eURBResultCode loadEventArgs(this OuroborosFrame self, iDataFactory factory, out Tuple event_args) {
			event_args = null;
			// A custom handler registered for this command, interface and element takes precedence
			// over the factory path.
			iCustomUrbDataHandler handler = CustomDataHandlerLibrary.Instance.getDataHandler(self.Cmd, self.InterfaceID, self.ElementID);
			if (handler != null) {
				eURBResultCode code = handler.loadArgs(self, factory, out Instance args);
				if (code != eURBResultCode.Ok) return code;
				// The handler's result is cast to Tuple, so a non-Tuple instance raises
				// InvalidCastException here.
				event_args = (Tuple)args;
				return eURBResultCode.Ok;
			}
			if (!factory.instantiateEventArgs(self.DeviceID, self.ElementID, out Tuple loaded_args)) {
				return eURBResultCode.UnknownDeviceID;
			}
			try {
				self.Data.ReadPosition = 0;
				loaded_args.load(self.Data);
				// event_args is assigned only after a successful load, so it stays null on every
				// failure path.
				event_args = loaded_args;
			} catch (Exception) {
				return eURBResultCode.ArgsError;
			}
			return eURBResultCode.Ok;
		}
		#endregion
	}
}
