using System;

using Tormeno.Net;
using Tormeno.Net.Libs;
using Tormeno.Net.Gears;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.Service;
using Tormeno.Net.Service.Trace;
using Tormeno.Net.Service.Trace.Entities;

namespace TELSAVEL.DM.DMS {
	/// <summary>
	/// Класс сообщения для хранения в таблице базы данных trace_store
	/// </summary>
	public class DmsTraceStoreMessage: IEquatable<DmsTraceStoreMessage> {
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="msg">Инстанс полученного сообщения</param>
		public DmsTraceStoreMessage(ReceivedMessage msg) {
			Message=msg;
			}

		/// <summary>
		/// Инстанс полученного сообщения
		/// </summary>
		public ReceivedMessage Message { get; }
		/// <summary>
		/// Метод для получения идентификатора субъкта
		/// </summary>
		/// <returns>Экземпляр идентификатора</returns>
		public Identity getSubjectIdentity() {
			// Returns null when the message has no subject. Otherwise a known subject device
			// supplies name and identity, and without one only the identity fields carried in the
			// message are copied, leaving infra_title unset.
			if(Message.Message.Subject.ItemType==eSubjectOption.Empty) return null;

			Identity iden=new Identity();
			if(Message.SubjectDevice!=null) {
				iden.infra_title=Message.SubjectDevice.InstanceCard.Name;
				iden.sn=Message.SubjectDevice.InstanceCard.SN;
				iden.vid=Message.SubjectDevice.InstanceCard.VID;
				iden.cid=Message.SubjectDevice.InstanceCard.CID; }
			else {
				SubjectField sf=(Message.Message.Subject as SubjectField);
				iden.sn=sf.Identity.SN;
				iden.vid=sf.Identity.VID;
				iden.cid=sf.Identity.CID; }
			return iden;
			}
		/// <summary>
		/// Метод для получения идентификатора объекта
		/// </summary>
		/// <returns>Экземпляр идентификатора</returns>
		public Identity getObjectIdentity() {
			// Mirrors getSubjectIdentity for the object side: null when there is no object, device
			// card when known, else identity from the message field.
			if(Message.Message.Object.ItemType==eObjectOption.Empty) return null;

			Identity iden=new Identity();
			if(Message.ObjectDevice!=null) {
				iden.infra_title=Message.ObjectDevice.InstanceCard.Name;
				iden.sn=Message.ObjectDevice.InstanceCard.SN;
				iden.vid=Message.ObjectDevice.InstanceCard.VID;
				iden.cid=Message.ObjectDevice.InstanceCard.CID; }
			else {
				ObjectField of=(Message.Message.Object as ObjectField);
				iden.sn=of.Identity.SN;
				iden.vid=of.Identity.VID;
				iden.cid=of.Identity.CID; }
			return iden;
			}
		public void assignIdentityIndex(ushort? _subj,ushort? _obj) {
			subj=_subj;
			obj=_obj;
			}
		ushort? subj;
		ushort? obj;

		/// <summary>
		/// Метод для сохранения сообщения в массив байт, для помещения в БД
		/// </summary>
		/// <returns>Массив байт</returns>
		public byte[] save() {
			// Layout is the option word, then the timestamp, subject index and object index only
			// when the options mark them present, then the namespace, user and action fields.
			// decode reads in this same order, so both must change together.
			SerialStream stream=new SerialStream(256);
			Message msg=Message.Message;
			var opt=msg.makeOption();
			stream.push_uint(opt.save());
			if(opt.Timestamp) stream.push_uint(msg.Timestamp);
			if(opt.SubjectOption!=eSubjectOption.Empty) {
				// Subject and object indexes come from assignIdentityIndex. Saving a message that
				// has a subject or object without them throws instead of writing a record decode
				// would misread.
				if(!subj.HasValue) throw new ArgumentOutOfRangeException("subj","Ты забыл присвоить SubjectIdentityIndex перед сохранением");
				stream.push_ushort(subj.Value); }
			if(opt.ObjectOption!=eObjectOption.Empty) {
				if(!obj.HasValue) throw new ArgumentOutOfRangeException("obj","Ты забыл присвоить ObjectIdentityIndex перед сохранением");
				stream.push_ushort(obj.Value); }
			msg.Namespace?.save(stream);
			msg.User?.save(stream);
			msg.Action?.save(stream);

			// Only the bytes actually pushed are copied out, so the 256 passed to SerialStream
			// does not cap or pad the record.
			byte[] raw=new byte[stream.Length];
			stream.read(raw,0,stream.Length);
			return raw;
			}

		#region IEquatable<DmsTraceStoreMessage> Members

		public bool Equals(DmsTraceStoreMessage other) {
			if(ReferenceEquals(null,other)) return false;
			if(ReferenceEquals(this,other)) return true;

			// Two wrappers are equal only when both assigned indexes match and the wrapped
			// messages are equal. Two unassigned (null) indexes count as equal.
			return (subj==other.subj) && (obj==other.obj) && Equals(Message,other.Message);
			}

		public override bool Equals(object obj) {
			if(ReferenceEquals(null,obj)) return false;
			if(ReferenceEquals(this,obj)) return true;
			if(obj.GetType()!=this.GetType()) return false;
			return Equals((DmsTraceStoreMessage)obj);
			}

		/// <summary>
		/// Combines the same three members as Equals, so equal instances always hash alike.
		/// unchecked lets the multiply by 397 wrap instead of throwing on overflow.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				var hashCode=subj.GetHashCode();
				hashCode=(hashCode*397)^obj.GetHashCode();
				hashCode=(hashCode*397)^(Message!=null? Message.GetHashCode(): 0);
				return hashCode; }
			}

		#endregion
		}

	/// <summary>
	/// Класс сообщения для отображения в Трейс-вювере
	/// </summary>
	public class DmsTraceViewerMessage {
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="ts">Экземпляр класса DateTime метки времени</param>
		/// <param name="subj">Идентификатор субъкта</param>
		/// <param name="obj">Идентификатор объекта</param>
		public DmsTraceViewerMessage(DateTime ts,ushort? subj,ushort? obj) {
			Timestamp=ts;
			SubjectIdentityIndex=subj;
			ObjectIdentityIndex=obj;
			}

		/// <summary>
		/// Метка времени
		/// </summary>
		public DateTime Timestamp { get; }
		/// <summary>
		/// Номер записи субъкта в таблице идентификаторов
		/// </summary>
		public ushort? SubjectIdentityIndex { get; }
		/// <summary>
		/// Номер записи объекта в таблице идентификаторов
		/// </summary>
		public ushort? ObjectIdentityIndex { get; }
		/// <summary>
		/// Экземпляр класса субъкта идентификатора
		/// </summary>
		public Identity SubjectIdentity { get; set; }
		/// <summary>
		/// Экземпляр класса объкта идентификатора
		/// </summary>
		public Identity ObjectIdentity { get; set; }
		/// <summary>
		/// Инстанс Namespace
		/// </summary>
		public iUnionValue<eNamespaceOption> Namespace { get; set; }
		/// <summary>
		/// Инстанс User
		/// </summary>
		public iUnionValue<eUserStatus> User { get; set; }
		/// <summary>
		/// Инстанс Action
		/// </summary>
		public iUnionValue<eActionOption> Action { get; set; }
		/// <summary>
		/// Текст сообщения
		/// </summary>
		public string Text { get; set; }
		}

	/// <summary>
	/// Класс кодера сообщения
	/// </summary>
	public class DmsTraceEncoder {
		#region Конструкторы

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="lib">Библиотека глобальных действий</param>
		public DmsTraceEncoder(GlobalActionLibrary lib) {
			ReceiverContext c=new ReceiverContext{GlobalActionLibrary=lib};
			// Exceptions held back in the library's log are raised here, so construction fails
			// rather than producing an encoder over a library that did not load cleanly.
			c.GlobalActionLibrary.ExceptionLog.defferedThrow();
			MessageFieldsFactory=c;
			}

		/// <summary>
		/// Констурктор
		/// </summary>
		/// <param name="message_fields_factory">Фабрика сообщений</param>
		public DmsTraceEncoder(iReceiverContext message_fields_factory) {
			MessageFieldsFactory=message_fields_factory;
			}

		#endregion

		/// <summary>
		/// Инстанс фабрики сообщений
		/// </summary>
		public iReceiverContext MessageFieldsFactory { get; set; }

		/// <summary>
		/// Метод распаковки из массива байт в DmsTraceViewerMessage
		/// </summary>
		/// <param name="src">Поток байт SerialStream</param>
		/// <param name="decode_exceptions_catcher">Ловец исключений</param>
		/// <returns>Инстанс DmsTraceViewerMessage</returns>
		public DmsTraceViewerMessage decode(SerialStream src,iExceptionLog<Exception> decode_exceptions_catcher=null) {
			// Выемка опций
			MessageOption mo=new MessageOption(src.pop_uint());
			// A record without a stored timestamp shows decode time instead.
			DateTime ts=DateTime.Now;
			ushort? subj=null;
			ushort? obj=null;
			if(mo.Timestamp) ts=UrbClock.urbTime2Native(src.pop_uint());
			// Indexes are popped only when the options say they were written, keeping the stream
			// aligned with save.
			if(mo.SubjectOption!=eSubjectOption.Empty) subj=src.pop_ushort();
			if(mo.ObjectOption!=eObjectOption.Empty) obj=src.pop_ushort();

			DmsTraceViewerMessage msg=new DmsTraceViewerMessage(ts,subj,obj);

			// Each field is decoded in its own try, so a failure in one is passed to the catcher
			// and the rest still decode. A field that fails stays null or partly loaded, and a
			// failed read may leave the stream position inside that field.
			try {
				msg.Namespace=MessageFieldsFactory.Namespace.make(mo.NamespaceOption);
				msg.Namespace?.load(mo.NamespaceOption,src);
			} catch(Exception e) {
				decode_exceptions_catcher?.addException(e);
				}
			try {
				msg.User=MessageFieldsFactory.User.make(mo.UserOption);
				msg.User?.load(mo.UserOption,src);
			} catch(Exception e) {
				decode_exceptions_catcher?.addException(e);
				}
			try {
				msg.Action=MessageFieldsFactory.Action.make(mo.ActionOption);
				msg.Action?.load(mo.ActionOption,src);
			} catch(Exception e) {
				decode_exceptions_catcher?.addException(e);
				}

			msg.Text=renderText(msg,decode_exceptions_catcher);

			return msg;
			}

		string renderText(DmsTraceViewerMessage message,iExceptionLog<Exception> decode_exceptions_catcher=null) {
			string text=null;
			// Only global actions get text. The description's Text is used, falling back to Title
			// when Text is empty, then interpolated with the action's arguments.
			if(message.Action?.ItemType==eActionOption.GlobalAction) {
				iGlobalAction action=((GlobalActionField)message.Action).Action;
				text=StringInterpolator.interpolate(string.IsNullOrEmpty(action.Description.Text)? action.Description.Title: action.Description.Text,
							action.Args,decode_exceptions_catcher); }
			return text;
			}
		}
	}
