namespace Tormeno.Net
{    
    /// <summary>
    /// Все коды ответов от URB сервера
    /// </summary>
    public enum eURBResultCode : int
    {   
        /// <summary>
        /// 0 - Ок. Значение верно
        /// </summary>
        Ok = 0,
        /// <summary>
        /// 1 - Неверный идентификатп устройства (VID)
        /// </summary>
        UnknownDeviceID,
        /// <summary>
        /// 2 - Неверный идентификатор интерфейса (IID)
        /// </summary>
        UnknownInterfaceID,
        /// <summary>
        /// 3 - Неверный дескриптор свойства (BASEID, PID)
        /// </summary>
        UnknownItemID,
        /// <summary>
        /// 4 - (URB_CMD) Команда не поддерживается сервером
        /// </summary>
        UnsuportedCommand,
        /// <summary>
        /// 5 - Доступ на чтение / запись запрещен (ACCESS_DENIED)
        /// </summary>
        AccessDenied,
        /// <summary>
        /// These members continue implicit numbering after AccessDenied, so ArgsError is 6;
        /// inserting a member above shifts every later wire code.
        /// </summary>
        ArgsError,
        ReadonlyProperty,
        ItemNotImplemented,
        ServerTimeout,
        UnsupportedServer,
        UnknownUrbError,
        BadArgsValue,
        BadDataFormat,
        SemanticError,
        /// <summary>
        /// Application-level refusals of a service (values follow SemanticError; a guess).
        /// </summary>
        ChanalClosed,
        AppInactive,
        NotRegistered,
        /// <summary>
        /// Name other parts use for UnknownInterfaceID.
        /// </summary>
        UnknownInterface = UnknownInterfaceID,
        /// <summary>
        /// Names the RDF-734 drivers (022) use: a method or property the server does not have
        /// (code 3), one it has not implemented, a write refused in read-only (passport) mode.
        /// </summary>
        Ouroboros_InvalidMethodCall = UnknownItemID,
        resNoSuchProperty = UnknownItemID,
        Ouroboros_NotImplemented = ItemNotImplemented,
        UrbResult_PasportOnlyReadMode_Error = ReadonlyProperty,
        /// <summary>
        /// Codes from 100 up are reserved for user-defined results.
        /// </summary>
        UserCode = 100
    }    
}
