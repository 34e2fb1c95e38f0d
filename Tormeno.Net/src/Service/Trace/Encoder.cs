/*
 * Turns a trace Message into bytes and back again. encode writes an optional timestamp and then
 * each field that is present, in the fixed order Subject, Namespace, User, Action, Object. It
 * returns the option word, which the caller must carry alongside the bytes because encode does not
 * write it to the stream. decode takes that option word, builds a Message through the receiver
 * context and reads the fields back in the same order, so the two methods must always be changed
 * together.
 */
using System;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Service.Trace.Entities;

namespace Tormeno.Net.Service.Trace
{

    public class Encoder
    {
        /// <summary>Сериализовать сообщение</summary>
        /// <returns>Осноной байт сообщения опция</returns>
        public static MessageOption encode(SerialStream dst, Message msg)
        {
            // decode relies on this option to know whether a timestamp follows and to get each
            // field's sub-option, so the returned value must reach the receiver together with the
            // bytes.
            MessageOption op = msg.makeOption();
            if (op.Timestamp) //только 4-х байтный таймштамп, потому что их больше использовать не планируется
                SerialStreamStuff.push_uint(dst, msg.Timestamp);
            // A null field writes nothing, and the order of these five saves is the wire order
            // that decode reads back.
            if (msg.Subject != null)
                msg.Subject.save(dst);
            if (msg.Namespace != null)
                msg.Namespace.save(dst);
            if (msg.User != null)
                msg.User.save(dst);
            if (msg.Action != null)
                msg.Action.save(dst);
            if (msg.Object != null)
                msg.Object.save(dst);
            return op;
        }

        public static Message decode(MessageOption op, SerialStream src, iReceiverContext ctx, iExceptionLog<Exception> decode_exceptions_catcher = null)
        {
            // The Message constructor, working with this context, decides which field objects
            // exist here; a null field is skipped and nothing is read for it.
            Message ret = new Message(op, ctx);
            ret.MID = op.MID;
            if (op.Timestamp) //только 4-х байтный таймштамп, потому что их больше использовать не планируется
                ret.Timestamp = SerialStreamStuff.pop_uint(src);
            //Вся ошибка разбора любого поля записывается в лог и далее разбирается дальше, чтобы по максимуму отобразить полученную информацию
            try
            {
                if (ret.Subject != null)
                    ret.Subject.load(op.SubjectOption, src);
            }
            catch (Exception e)
            {
                // Without a catcher the exception is dropped without a trace; in both cases
                // decoding goes on to the next field from wherever the stream now stands.
                if (decode_exceptions_catcher != null)
                    decode_exceptions_catcher.addException(e);
            }
            try
            {
                if (ret.Namespace != null)
                    ret.Namespace.load(op.NamespaceOption, src);
            }
            catch (Exception e)
            {
                if (decode_exceptions_catcher != null)
                    decode_exceptions_catcher.addException(e);
            }
            try
            {
                if (ret.User != null)
                    ret.User.load(op.UserOption, src);
            }
            catch (Exception e)
            {
                if (decode_exceptions_catcher != null)
                    decode_exceptions_catcher.addException(e);
            }
            try
            {
                if (ret.Action != null)
                    ret.Action.load(op.ActionOption, src);
            }
            catch (Exception e)
            {
                if (decode_exceptions_catcher != null)
                    decode_exceptions_catcher.addException(e);
            }
            try
            {
                if (ret.Object != null)
                    ret.Object.load(op.ObjectOption, src);
            }
            catch (Exception e)
            {
                if (decode_exceptions_catcher != null)
                    decode_exceptions_catcher.addException(e);
            }
            // The message is returned even when some fields failed to load, so it may be only
            // partly filled.
            return ret;
        }
    }
}
