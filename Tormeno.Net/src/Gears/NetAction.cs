using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using System;

namespace Tormeno.Net.Gears
{
    /// <summary>
    /// Класс, выполняющий некоторое сетевое действие
    /// </summary>
    public abstract class NetAction : iNetAction
    {
        public NetAction()
        {
            // A new action counts as complete, so the first start() is allowed.
            this.Complete = true;
            this.Result = new ResultCode();
        }

        /// <summary>
        /// юзер
        /// </summary>
        public iUser User { get; protected set; }
        /// <summary>
        /// ВИД на стороне цели
        /// </summary>
        public int VID { get; protected set; }
        /// <summary>
        /// Куда
        /// </summary>
        public iNetAddress Address { get; set; }

        /// <summary>
        /// Завершилась ли операция
        /// </summary>
        public bool Complete { get; private set; }

        /// <summary>
        /// Вызывается при завершении транзакции
        /// </summary>
        public NetActionComplete onComplete { get; set; }

        /// <summary>
        /// Результат
        /// </summary>
        public ResultCode Result { get; private set; }

        /// <summary>
        /// Метод для запуска операции
        /// </summary>
        /// <param name="timeout">время падения по таймаут, 0 - без таймаута</param>
        /// <param name="tag">произвольный параметр</param>
        /// <returns>true, если есть разрешение на запуск (операция не выполняется в данный момент)</returns>
        public virtual bool start(int timeout = 0, object tag = null)
        {
            // Refuses to start while a previous run is still pending. Derived classes rely on this
            // false to skip sending.
            if (!Complete)
                return false;
            Tag = tag;
            Complete = false;
            Result.reset();
            return true;
        }

        public abstract void abort();

        /// <summary>
        /// Произвольный параметр, переданный при запуске
        /// </summary>
        protected object Tag { get; set; }

        /// <summary>
        /// Вызывается при завершении действия
        /// </summary>
        /// <param name="rc">Причина неуспеха/неполного успеха, см. eNetResult</param>
        /// <param name="tag">произвольный параметр</param>
        /// <param name="bp">Обратный путь, при успехе</param>
        /// <param name="timeout">Просрочен ли таймаут, если запрашивался</param>
        protected void stop(ResultCode rc, object tag, NetPath bp = null, bool timeout = false)
        {
            // An explicit code wins. Otherwise the result is Timeout or Ok depending on the flag.
            if (rc != null)
                Result.copyFrom(rc);
            else
                Result.set((timeout) ? eNetResult.Timeout : eNetResult.Ok);
            // Complete is set before the callback so that onComplete can restart the action.
            this.Complete = true;
            if (onComplete != null)
                onComplete(this, Result, bp, tag);
        }
    }

    /// <summary>
    /// Класс чтения свойства
    /// </summary>
    public class GetAction : NetAction, iReplyReceiver<iPropertyRequest>
    {
        private iPropertyRequest request = null;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="prop">свойство</param>
        /// <param name="vid">вид на стороне цели</param>
        /// <param name="user">юзер</param>
        public GetAction(iClientProperty prop, int vid, iUser user)
        {
            init(prop, vid, user);
        }

        /// <summary>
        /// свойство
        /// </summary>
        public iClientProperty Property { get; private set; }

        /// <summary>
        /// Установка основных свойств действия
        /// </summary>
        /// <param name="p">свойство</param>
        /// <param name="vid">вид на стороне цели</param>
        /// <param name="user">юзер</param>
        public void init(iClientProperty p, int vid, iUser user)
        {
            Property = p;
            VID = vid;
            User = user;
            // The request captures Address as it is at this moment. start() assigns Address again,
            // so later changes to Address still take effect.
            request = Property.createGetRequest(User, Address, VID);
        }

        #region Результаты запроса
        /// <summary>
        /// Вернувшейся VID
        /// </summary>
        public int ReplyVID { get; private set; }
        /// <summary>
        /// Вернувшееся значение
        /// </summary>
        public Instance Value { get; private set; }
        #endregion

        #region Методы реализации интерфейса моста
        public override bool start(int timeout = 0, object tag = null)
        {
            if (!base.start(timeout, tag))
                return false;
            request.Address = this.Address;
            request.OnComplete = this;
            request.send(timeout, tag);
            return true;
        }

        public override void abort()
        {
            // Detaching before stop() means a late reply or timeout cannot call stop() a second
            // time.
            request.OnComplete = null;
            if (!Complete)
            {
                stop(new ResultCode(eNetResult.Abort), Tag, null);
            }
        }
        #endregion

        #region Реализация событий iReplyReceiver
        /// <summary>
        /// The tag comes back from the request, so it is the one that was passed to send.
        /// </summary>
        void iReplyReceiver<iPropertyRequest>.reply(iPropertyRequest req, Instance ret_value, int sender_vid, NetPath reply_backpath, object tag)
        {
            ReplyVID = sender_vid;
            Value = ret_value;
            stop(null, tag, reply_backpath);
        }

        bool iReplyReceiver<iPropertyRequest>.delivery(iPropertyRequest req, NetPath backpath, object tag)
        {
            return true;
        }

        void iReplyReceiver<iPropertyRequest>.fail(iPropertyRequest req, eErrorSide side, ResultCode rc, NetPath backpath, object tag)
        {
            Value = null;
            stop(rc, tag, backpath);
        }

        int iReplyReceiver<iPropertyRequest>.timeout(iPropertyRequest req, object tag)
        {
            Value = null;
            stop(null, tag, null, true);
            // Returns -1 for the timeout.
            return -1;
        }
        #endregion

    }

    /// <summary>
    /// Класс записи свойства
    /// </summary>
    public class SetAction : NetAction, iReplyReceiver<iPropertyRequest>
    {
        private iPropertyRequest request = null;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="prop">свойство</param>
        /// <param name="vid">вид на стороне цели</param>
        /// <param name="u">юзер</param>
        public SetAction(iClientProperty prop, int vid, iUser u)
        {
            init(prop, vid, u);
        }

        /// <summary>
        /// свойство
        /// </summary>
        public iClientProperty Property { get; private set; }

        /// <summary>
        /// Установка основных свойств действия
        /// </summary>
        /// <param name="p">свойство</param>
        /// <param name="vid">вид на стороне цели</param>
        /// <param name="user">юзер</param>
        public void init(iClientProperty p, int vid, iUser user)
        {
            Property = p;
            VID = vid;
            User = user;
            // The Value exposed below is the request's own instance, so callers fill it in before
            // calling start().
            request = Property.createSetRequest(User, Address, VID);
        }

        #region Результаты запроса
        /// <summary>
        /// Вернувшейся VID
        /// </summary>
        public int ReplyVID { get; private set; }
        /// <summary>
        /// Записываемое значение. Форматно-логический контроль должен выполнится до акатирования запуска
        /// </summary>
        public Instance Value
        {
            // Reads through the current request, so after init() it refers to the new request's
            // value.
            get { return request.Value; }
        }

        #endregion
        
        #region Методы реализации интерфейса действия
        public override bool start(int timeout = 0, object tag = null)
        {
            if (!base.start(timeout, tag))
                return false;
            request.Address = this.Address;
            request.OnComplete = this;
            request.send(timeout, tag);
            return true;
        }

        public override void abort()
        {
            request.OnComplete = null;
            if (!Complete)
            {
                stop(new ResultCode(eNetResult.Abort), Tag);
            }
        }
        #endregion

        #region Реализация событий iReplyReceiver
        void iReplyReceiver<iPropertyRequest>.reply(iPropertyRequest req, Instance ret_value, int sender_vid, NetPath reply_backpath, object tag)
        {
            ReplyVID = sender_vid;
            stop(null, tag, reply_backpath);
        }

        bool iReplyReceiver<iPropertyRequest>.delivery(iPropertyRequest req, NetPath backpath, object tag)
        {
            return true;
        }

        void iReplyReceiver<iPropertyRequest>.fail(iPropertyRequest req, eErrorSide side, ResultCode rc, NetPath backpath, object tag)
        {
            stop(rc, tag, backpath);
        }

        int iReplyReceiver<iPropertyRequest>.timeout(iPropertyRequest req, object tag)
        {
            stop(null, tag, null, true);
            return -1;
        }
        #endregion
        
    }

    /// <summary>
    /// Класс действия вызова метода
    /// </summary>
    public class CallAction : NetAction, iReplyReceiver<iMethodRequest>
    {
        iMethodRequest request = null;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="method">метод</param>
        /// <param name="vid">вид на стороне цели</param>
        /// <param name="u">юзер</param>
        public CallAction(iClientMethod method, int vid, iUser u)
        {
            init(method, vid, u);
        }

        /// <summary>
        /// Вызываемый метод
        /// </summary>
        public iClientMethod Method { get; private set; }

        /// <summary>
        /// Установка основных свойств действия
        /// </summary>
        /// <param name="m">метод</param>
        /// <param name="vid">вид на стороне цели</param>
        /// <param name="user">юзер</param>
        public void init(iClientMethod m, int vid, iUser user)
        {
            Method = m;
            VID = vid;
            User = user;
            request = Method.createRequest(User, Address, VID);
        }

        /// <summary>
        /// Аргументы вызова. Форматно-логический контроль должен выполнится до акатирования запуска
        /// </summary>
        public Tormeno.Net.Desc.Tuple Args
        {
            get
            {
                return request.Args;
            }
        }

        #region Результаты запроса
        /// <summary>
        /// Возвращаемое значение
        /// </summary>
        public Instance RetValue { get; private set; }
        /// <summary>
        /// Вернувшейся VID
        /// </summary>
        public int ReplyVID { get; private set; }
        #endregion

        #region Методы реализации интерфейса действия
        public override bool start(int timeout = 0, object tag = null)
        {
            if (!base.start(timeout, tag))
                return false;
            request.Address = this.Address;
            request.OnComplete = this;
            request.send(timeout, tag);
            return true;
        }

        public override void abort()
        {
            request.OnComplete = null;
            if (!Complete)
            {
                stop(new ResultCode(eNetResult.Abort), Tag, null);
            }
        }
        #endregion

        #region Реализация событий iReplyReceiver
        void iReplyReceiver<iMethodRequest>.reply(iMethodRequest req, Instance ret_value, int sender_vid, NetPath reply_backpath, object tag)
        {
            ReplyVID = sender_vid;
            RetValue = ret_value;
            stop(null, tag, reply_backpath);
        }

        bool iReplyReceiver<iMethodRequest>.delivery(iMethodRequest req, NetPath backpath, object tag)
        {
            return true;
        }

        void iReplyReceiver<iMethodRequest>.fail(iMethodRequest req, eErrorSide side, ResultCode rc, NetPath backpath, object tag)
        {
            RetValue = null;
            stop(rc, tag, backpath);
        }

        int iReplyReceiver<iMethodRequest>.timeout(iMethodRequest req, object tag)
        {
            RetValue = null;
            stop(null, tag, null, true);
            return -1;
        }
        #endregion
    }

    /// <summary>
    /// Класс действия посылки события
    /// </summary>
    public class EventAction : NetAction, iReplyReceiver<iEventRequest>
    {
        iEventRequest request = null;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="e">событие</param>
        /// <param name="vid">вид на стороне цели</param>
        /// <param name="u">юзер</param>
        public EventAction(iClientEvent e, int vid, iUser u)
        {
            init(e, vid, u);
        }

        /// <summary>
        /// Посылаемое событие
        /// </summary>
        public iClientEvent Event { get; private set; }

        /// <summary>
        /// Установка основных свойств действия
        /// </summary>
        /// <param name="e">событие</param>
        /// <param name="vid">вид на стороне цели</param>
        /// <param name="user">юзер</param>
        public void init(iClientEvent e, int vid, iUser user)
        {
            Event = e;
            VID = vid;
            User = user;
            request = Event.createRequest(User, Address, VID);
        }

        /// <summary>
        /// Посылаемое событие. Форматно-логический контроль должен выполнится до акатирования запуска
        /// </summary>
        public Tormeno.Net.Desc.Tuple Args
        {
            get { return request.Args; }
        }

        #region Методы реализации интерфейса действия
        public override bool start(int timeout = 0, object tag = null)
        {
            if (!base.start(timeout, tag))
                return false;
            request.Address = this.Address;
            request.OnComplete = this;
            request.send(timeout, tag);
            return true;
        }

        public override void abort()
        {
            request.OnComplete = null;
            if (!Complete)
            {
                stop(new ResultCode(eNetResult.Abort), Tag, null);
            }
        }
        #endregion

        #region Реализация событий iReplyReceiver
        void iReplyReceiver<iEventRequest>.reply(iEventRequest req, Instance ret_value, int sender_vid, NetPath reply_backpath, object tag)
        {
            stop(null, tag, reply_backpath);
        }

        bool iReplyReceiver<iEventRequest>.delivery(iEventRequest req, NetPath backpath, object tag)
        {
            return true;
        }

        void iReplyReceiver<iEventRequest>.fail(iEventRequest req, eErrorSide side, ResultCode rc, NetPath backpath, object tag)
        {
            stop(rc, tag, backpath);
        }

        int iReplyReceiver<iEventRequest>.timeout(iEventRequest req, object tag)
        {
            stop(null, tag, null, true);
            return -1;
        }
        #endregion
    }

}
