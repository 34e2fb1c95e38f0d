/*
 * Describes the configuration of a service that polls grouped network devices as a tree of plain
 * objects: service settings, group control policies, groups, clusters, devices, telemetry, and
 * environment and supply reactions. DMConf.validate walks the tree top-down, passing one ConfSpec
 * of numeric ranges to each child's validate, fills in defaults for absent optional values and
 * copies service-wide refresh and link thresholds into devices that set none. Every failure is a
 * ConfException subclass. As it travels up through Device.validate and Group.validate, their catch
 * blocks attach the offending device and group so ToString can say where the error sits.
 * IDValidator supplies the name-format check and per-list, case-insensitive uniqueness tracking,
 * and the static Example properties build a sample tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormeno.Net;

namespace Tormeno.Net.Service.DM
{
    /// <summary>
    /// Базовое исключение
    /// при разборе конфигурации
    /// </summary>
    public class ConfException : Exception
    {
        /// <summary>
        /// Only the parameter name is set here; the Device, Group, Cluster and Policy context
        /// properties start null and are filled later by object initializers or by the catch blocks
        /// in Device.validate and Group.validate as the exception propagates.
        /// </summary>
        public ConfException(string param)
        {
            ParamName = param;
        }

        public string ParamName { get; set; }

        /// <summary>
        /// Set by Device.validate's catch for any ConfException raised inside that device,
        /// including ones from its Telemetry, Enviroment and SupplyState children.
        /// </summary>
        public DMConf.Device Device { get; set; }
        /// <summary>
        /// Set by Group.validate's catch, so an error from a device inside a group carries both
        /// Device and Group.
        /// </summary>
        public DMConf.Group Group { get; set; }
        public DMConf.GroupCluster Cluster { get; set; }
        public DMConf.GroupControlPolicy Policy { get; set; }

        /// <summary>
        /// Uses the shared ToString(StringBuilder) overload, so the generic prefix is followed by
        /// the same context suffix the subclasses produce.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Исключение при разборе параметров DM:");
            ToString(sb);
            return sb.ToString();
        }
        /// <summary>
        /// Appends only the context parts that are present, in fixed order: parameter, device,
        /// group, policy, cluster. For a missing Title in device "loc" of group "group1" the suffix
        /// reads " для параметра Title в устройстве loc в группе group1". Subclasses call this
        /// between their own prefix and their value text.
        /// </summary>
        public void ToString(StringBuilder sb)
        {
            if(!string.IsNullOrEmpty(ParamName))
            {
                sb.Append(string.Format(" для параметра {0}", ParamName ?? "?"));
            }
            if(Device != null)
            {
                sb.Append(string.Format(" в устройстве {0}", Device.Name ?? "?"));
            }
            if(Group != null)
            {
                sb.Append(string.Format(" в группе {0}", Group.Name ?? "?"));
            }
            if(Policy != null)
            {
                sb.Append(string.Format(" в правиле {0}", Policy.Name ?? "?"));
            }
            if(Cluster != null)
            {
                sb.Append(string.Format(" в кластере {0}", Cluster.Name ?? "?"));
            }
        }
    }
    /// <summary>
    /// Значение параметра
    /// за пределами диапазона
    /// </summary>
    public class RangeConfException : ConfException
    {
        /// <summary>
        /// The value is taken as double so int and uint parameters checked by Range.hit can all be
        /// reported through this one constructor; ValidRange keeps the range object used for the
        /// check.
        /// </summary>
        public RangeConfException(string param, double wrong_value, Range valid_range) :
            base(param)
        {
            WrongValue = wrong_value;
            ValidRange = valid_range;
        }

        public double WrongValue { get;  set; }
        /// <summary>
        /// Диапазон допустимых значений
        /// </summary>
        public Range ValidRange { get;  set; }

        /// <summary>
        /// Output is the prefix, the context suffix, then the wrong value and the range as
        /// formatted by Range.ToString, for example "(1000, 60000)".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Выход за пределы:");
            ToString(sb);
            sb.Append(string.Format(" Значение: {0}, друстимый диапазон: {1} ",
                WrongValue, ValidRange
                ));
            return sb.ToString();
        }
    }
    /// <summary>
    /// В конфигурации не указано значение 
    /// обязательного параметра
    /// </summary>
    public class MissingParamConfException : ConfException
    {
        /// <summary>
        /// Raised when a required string is null or empty or a required list is null; the message
        /// has no value part, only the prefix and context.
        /// </summary>
        public MissingParamConfException(string param)
            : base(param)
        {
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Отсутствует значение");
            ToString(sb);
            return sb.ToString();
        }
    }
    /// <summary>
    /// Значение не соответствует
    /// формату
    /// </summary>
    public class ParseParamConfException : ConfException
    {
        /// <summary>
        /// Raised when a value is present but rejected by a format check: a name failing
        /// IDValidator.parse, a NetPath for which NetPath.make returns null, or a GroupPolicy that
        /// the resolver does not find.
        /// </summary>
        public ParseParamConfException(string param, string wrong_value)
            : base(param)
        {
            WrongValue = wrong_value;
        }
        public string WrongValue { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Ошибка парсинга ");
            ToString(sb);
            sb.Append(string.Format(" значение: {0}", WrongValue));
            return sb.ToString();
        }
    }
    /// <summary>
    /// Заданное имя объекта неуникально
    /// </summary>
    public class NameUniqueConfException : ConfException
    {
        /// <summary>
        /// ParamName is fixed to "Name" because uniqueness is only checked on object names; the
        /// duplicate itself goes into NotUniqueName.
        /// </summary>
        public NameUniqueConfException(string wrong_value)
            : base("Name")
        {
            NotUniqueName = wrong_value;
        }

        public string NotUniqueName { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Не уникальное имя объекта ");
            ToString(sb);
            sb.Append(string.Format(" name: {0}", NotUniqueName));
            return sb.ToString();
        }
    }

    /// <summary>
    /// Конфигурация сервиса DM
    /// загружается из XML
    /// </summary>
    public class DMConf
    {
        /// <summary>
        /// Fixed text copied into Comment by the Example property.
        /// </summary>
        public const string CommentText = "Настройки сервиса DM";
        public string Comment { get; set; }

        public string Title { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Service-wide polling period in ms, required to lie in ConfSpec.RefreshTimeRange; left at
        /// 0 it fails validation because the default range starts at 1000.
        /// </summary>
        public uint RefreshTimeMs { get; set; }

        /// <summary>
        /// Null means "not given": validate replaces null with 1 here and 3 for LinkFailThresold,
        /// otherwise checks against LinkThresolds (1..10), then copies the result into every device
        /// without its own override.
        /// </summary>
        public uint? LinkDegradationThresold { get; set; }
        public uint? LinkFailThresold { get; set; }

        /// <summary>
        /// Доп сервисы
        /// </summary>
        public class MetricsService
        {
            /// <summary>
            /// Флаг запуска
            /// </summary>
            public bool Enable { get; set; }
            /// <summary>
            /// Интревал обновления статистики
            /// </summary>
            public uint UpdateTimeoutMs { get; set; }
        }
        /// <summary>
        /// Сервис синхронизации времени
        /// </summary>
        public class NetTimeService
        {
            /// <summary>
            /// Флаг запуска
            /// </summary>
            public bool Enable { get; set; }
            /// <summary>
            /// Как часто обновлять (в мс)
            /// </summary>
            public uint UpdateTimeoutMs { get; set; }
        }
        /// <summary>
        /// Сервис мониторинга состояния ОПСП
        /// </summary>
        public MetricsService MetricsServer { get; set; }
        /// <summary>
        /// Сервис синхронизации времени
        /// </summary>
        public NetTimeService NetTimeServer { get; set; }
        /// <summary>
        /// Доступные правила управления группами
        /// </summary>
        public List<GroupControlPolicy> GroupPolicyList { get; set; }
        /// <summary>
        /// Группы радионавигационных средств
        /// </summary>
        public List<Group> GroupList { get; set; }

        /// <summary>
        /// Checks the whole tree and also completes it in place: absent thresholds, policy
        /// strategies and startup timeouts get defaults, and device overrides are filled from
        /// service-wide values. The first failure throws and stops the walk, so parts later in the
        /// tree may stay unfilled. Passing null uses a fresh ConfSpec with its default ranges.
        /// </summary>
        public void validate(ConfSpec spec = null)
        {
            if(spec == null)
            {
                spec = new ConfSpec();
            }
            // Title is required, while Text and Comment are never checked.
            if(string.IsNullOrEmpty(Title))
            {
                throw new MissingParamConfException("Title");
            }
            if(!spec.RefreshTimeRange.hit(RefreshTimeMs))
            {
                throw new RangeConfException("RefreshTime", RefreshTimeMs, spec.RefreshTimeRange);
            }

            // Defaults are written back into the object, so after this block both thresholds have
            // values and the propagation loop at the end copies a non-null value.
            if(!LinkDegradationThresold.HasValue)
            {
                LinkDegradationThresold = 1;
            }
            else
            if(!spec.LinkThresolds.hit(LinkDegradationThresold.Value))
            {  
                throw new RangeConfException("LinkDegradationThresold", LinkDegradationThresold.Value, spec.LinkThresolds);
            }
            if (!LinkFailThresold.HasValue)
            {
                LinkFailThresold = 3;
            }
            else
            if (!spec.LinkThresolds.hit(LinkFailThresold.Value))
            {
                throw new RangeConfException("LinkFailThresold", LinkFailThresold.Value, spec.LinkThresolds);
            }
            // Each auxiliary service block is optional; when present only its UpdateTimeoutMs is
            // range-checked (60000..86400000 ms by default), and Enable is not inspected here.
            if(MetricsServer != null)
            {
                if(!spec.MetricsServiceUpdateTimeoutRange.hit(MetricsServer.UpdateTimeoutMs))
                {
                    throw new RangeConfException("MetricsServer.UpdateTimeoutMs", MetricsServer.UpdateTimeoutMs, spec.MetricsServiceUpdateTimeoutRange);
                }
            }
            if(NetTimeServer != null)
            {
                if(!spec.NetTimeServiceUpdateTimeoutRange.hit(NetTimeServer.UpdateTimeoutMs))
                {
                    throw new RangeConfException("NetTimeServer.UpdateTimeoutMs", NetTimeServer.UpdateTimeoutMs, spec.NetTimeServiceUpdateTimeoutRange);
                }
            }

            // Each policy is validated before its name goes into the IDValidator, so Name is known
            // non-empty when isUniqueID lowercases it. "Runway1" and "runway1" in the same list
            // count as duplicates. Groups use a separate IDValidator, so a policy and a group may
            // share a name.
            if(GroupPolicyList != null)
            {
                IDValidator ids = new IDValidator();
                foreach(var policy in GroupPolicyList)
                {
                    policy.validate(spec);
                    if(!ids.isUniqueID(policy.Name))
                    {
                        throw new NameUniqueConfException(policy.Name) { Policy = policy };
                    }
                }
            }

            // Unlike the policy list, the group list is mandatory; an empty list passes.
            if(GroupList == null)
            {
                throw new MissingParamConfException("GroupList");
            }
            IDValidator groups_vl = new IDValidator();
            foreach(var group in GroupList)
            {
                // The resolver tells whether a policy name exists in GroupPolicyList using ==, an
                // ordinal case-sensitive match, so a group naming "runway1" fails against a policy
                // "Runway1" even though uniqueness checks ignore case. With no policy list, every
                // non-empty reference fails.
                group.validate(spec, (name) =>
                {
                    if(GroupPolicyList != null)
                    {
                        foreach(var policy in GroupPolicyList)
                        {
                            if(policy.Name == name)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                });

                // Group.validate has already run, so the name is non-empty and well formed before
                // it is recorded; the duplicate exception carries the group.
                if(!groups_vl.isUniqueID(group.Name))
                {
                    throw new NameUniqueConfException(group.Name) { Group = group };
                }
            }

            // Runs only after every group has validated, which guarantees each DeviceList is
            // non-null and the service-wide thresholds have been defaulted. A device that set
            // OverrideRefreshTimeMs keeps it; otherwise it inherits, so RefreshTimeMs 5000 becomes
            // the device's 5000. Once filled, the overrides stay set, so a later validate call
            // does not re-inherit changed service values.
            foreach(var g in GroupList)
            {
                foreach(var d in g.DeviceList)
                {
                    if(!d.OverrideRefreshTimeMs.HasValue)
                    {
                        d.OverrideRefreshTimeMs = RefreshTimeMs;
                    }
                    if (!d.OverrideLinkDegradationThresold.HasValue)
                    {
                        d.OverrideLinkDegradationThresold = LinkDegradationThresold;
                    }
                    if (!d.OverrideLinkFailThresold.HasValue)
                    {
                        d.OverrideLinkFailThresold = LinkFailThresold;
                    }
                }
            }
        }
        /// <summary>
        /// Builds a new sample tree on every get. Each Group.Example call yields fresh groups,
        /// clusters and devices, so setting Cluster.Color on one group does not affect the other.
        /// </summary>
        public static DMConf Example
        {
            get
            {
                DMConf conf = new DMConf();
                conf.Comment = CommentText;
                conf.Title = "Аэропорт";
                conf.Text = "";
                conf.RefreshTimeMs = 5000;
                // Ten minutes gives 600000 ms, inside the default 60000..86400000 range; the
                // metrics block below uses five minutes, 300000 ms.
                conf.NetTimeServer = (new NetTimeService()
                {
                    Enable = true,
                    UpdateTimeoutMs = (uint)new TimeSpan(0, 10, 0).TotalMilliseconds
                });
                conf.MetricsServer = new MetricsService()
                {
                    Enable = true,
                    UpdateTimeoutMs = (uint)new TimeSpan(0, 5, 0).TotalMilliseconds
                };
                conf.GroupPolicyList = new List<GroupControlPolicy>();
                conf.GroupPolicyList.Add(new GroupControlPolicy()
                    {
                        Name = "Runway1",
                        Title = "Полоса 1",
                        StartupTimeout = 20000
                    }
                    );
                conf.GroupList = new List<Group>();
                {
                    var g = DMConf.Group.Example;
                    g.Name = "group1";
                    g.Title = "МКП 1";
                    // The cluster starts from GroupCluster.Example with Color 1; group1 keeps 1
                    // and group2 gets 2, both inside the default palette range 0..7.
                    g.Cluster.Color = 1;
                    g.GroupPolicy = "Runway1";
                    conf.GroupList.Add(g);
                }
                {
                    var g = DMConf.Group.Example;
                    g.Name = "group2";
                    g.Title = "МКП 2";
                    g.Cluster.Color = 2;
                    g.GroupPolicy = "Runway1";
                    conf.GroupList.Add(g);
                }
                // Group.Example gives its devices NetPath "1" to "4" in every group; this pass
                // renumbers across all groups in list order, so group1's devices get "1".."4" and
                // group2's get "5".."8".
                int path_i = 0;
                foreach (var g in conf.GroupList)
                {
                    foreach (var d in g.DeviceList)
                    {
                        d.NetPath = (++path_i).ToString();
                    }
                }
                return conf;
            }
        }

        /// <summary>
        /// Активное правило управления
        /// группой
        /// </summary>
        public class GroupControlPolicy
        {
            public string Name { get; set; }
            public string Title { get; set; }
            public int? StartupTimeout { get; set; }
            /// <summary>
            /// Both are nullable so validate can tell "absent" from a set value and fill in
            /// defaults only for the absent case.
            /// </summary>
            public eGroupStrategy? Strategy { get; set; }

            /// <summary>
            /// Name and Title are required; an absent Strategy becomes MutuallyExclusive. A given
            /// StartupTimeout must lie within GroupPolicyStartupTimeoutRange (0..600000 ms by
            /// default). Exceptions raised here carry this policy in their Policy property.
            /// </summary>
            public void validate(ConfSpec spec)
            {
                if(string.IsNullOrEmpty(Name))
                {
                    throw new MissingParamConfException("GroupControlPolicy.Name") { Policy = this };
                }
                if(string.IsNullOrEmpty(Title))
                {
                    throw new MissingParamConfException("GroupControlPolicy.Title") { Policy = this };
                }
                if(!Strategy.HasValue)
                {
                    Strategy = eGroupStrategy.MutuallyExclusive;
                }
                if(!StartupTimeout.HasValue)
                {
                    // The default is written without a range check; 20000 lies inside the default
                    // range.
                    StartupTimeout = 20000;
                }
                else
                {
                    if(!spec.GroupPolicyStartupTimeoutRange.hit(StartupTimeout.Value))
                    {
                        throw new RangeConfException("GroupControlPolicy.StartupTimeout", StartupTimeout.Value, spec.GroupPolicyStartupTimeoutRange) { Policy = this };
                    }
                }
            }
        }
        /// <summary>
        /// Элемент в списке 
        /// телеметрических параметров
        /// </summary>
        public class Telemetry
        {
            public string Title { get; set; }
            public string Text { get; set; }
            public string Unit { get; set; }
            /// <summary>
            /// Checked against TelemetryUpdateTimeoutRange, 5000..3600000 ms by default; it has no
            /// null state, so an unset value of 0 fails.
            /// </summary>
            public int RefreshTimeMs { get; set; }
            public string PathSuffixKit1 { get; set; }
            public string PathSuffixKit2 { get; set; }
            public string PropertyName { get; set; }
            public string DataSelector { get; set; }
            /// <summary>
            /// Проверка правильности
            /// </summary>
            public void validate(ConfSpec spec)
            {
                // Title and PropertyName are required. A range failure uses "Telemetry " plus the
                // Title as the parameter name, so entries in one list can be told apart; device
                // context is added by the enclosing Device.validate.
                if(string.IsNullOrEmpty(Title))
                {
                    throw new MissingParamConfException("Telemetry.Title");
                }
                if(string.IsNullOrEmpty(PropertyName))
                {
                    throw new MissingParamConfException("Telemetry.PropertyName");
                }
                if(!spec.TelemetryUpdateTimeoutRange.hit(RefreshTimeMs))
                {
                    throw new RangeConfException("Telemetry " + Title, RefreshTimeMs, spec.TelemetryUpdateTimeoutRange);
                }
            }
        }
        /// <summary>
        /// Реакции на 
        /// отдельные аварии
        /// окружения
        /// </summary>
        public enum FailAction
        {
            /// <summary>
            /// Не реагировать
            /// </summary>
            Ignore = 0,
            /// <summary>
            /// Выставить флаг Warning
            /// </summary>
            Warn = 1,
            /// <summary>
            /// Выставить флаг Alarm
            /// </summary>
            Alarm = 2,
            /// <summary>
            /// Name the trouble values use for Ignore: the source is never raised.
            /// </summary>
            Disabled = Ignore
        }
        /// <summary>
        /// Окружающая среда
        /// </summary>
        public class Enviroment
        {
            /// <summary>
            /// Each environment alarm source has its own reaction; validate below reads only
            /// TempRange, not these values.
            /// </summary>
            public FailAction SmokeSensorFail { get; set; }
            public FailAction MovementSensorFail { get; set; }
            public FailAction AC1Fail { get; set; }
            public FailAction AC2Fail { get; set; }
            public FailAction LightFail { get; set; }
            public FailAction TempSensorFail { get; set; }
            /// <summary>
            /// Диапазон оптимальной температуры
            /// </summary>
            public Range TempRange { get; set; }

            public void validate(ConfSpec spec)
            {
                // TempRange is optional; when set, each bound is checked on its own against
                // TempSensorRange (-10..80 by default), so the Example's 10 and 35 both pass.
                if(TempRange != null)
                {
                    if(!spec.TempSensorRange.hit(TempRange.Min))
                    {
                        throw new RangeConfException("Enviroment.TempRange.min", TempRange.Min, spec.TempSensorRange);
                    }
                    if (!spec.TempSensorRange.hit(TempRange.Max))
                    {
                        throw new RangeConfException("Enviroment.TempRange.max", TempRange.Max, spec.TempSensorRange);
                    }
                }
            }

            /// <summary>
            /// Each get returns a new instance, so a caller may change the result without affecting
            /// others; Default builds the same values.
            /// </summary>
            public static Enviroment Example
            {
                get
                {
                    return new Enviroment()
                    {
                        SmokeSensorFail = FailAction.Warn,
                        MovementSensorFail = FailAction.Warn,
                        AC1Fail = FailAction.Warn,
                        AC2Fail = FailAction.Warn,
                        LightFail = FailAction.Warn,
                        TempSensorFail = FailAction.Warn,
                        TempRange = new Range()
                        {
                            Min = 10.0,
                            Max = 35.0
                        }
                    };
                }
            }
            public static Enviroment Default
            {
                get
                {
                    return new Enviroment()
                    {
                        SmokeSensorFail = FailAction.Warn,
                        MovementSensorFail = FailAction.Warn,
                        AC1Fail = FailAction.Warn,
                        AC2Fail = FailAction.Warn,
                        LightFail = FailAction.Warn,
                        TempSensorFail = FailAction.Warn,
                        TempRange = new Range()
                        {
                            Min = 10.0,
                            Max = 35.0
                        }
                    };
                }
            }
        }
        /// <summary>
        /// Состояние питания
        /// канала
        /// </summary>
        public class SupplyState
        {
            /// <summary>
            /// Авария АС 220В (в случае ИБП)
            /// </summary>
            public FailAction ACFail { get; set; }
            /// <summary>
            /// Авария заряда батарей (в случае ИБП)
            /// </summary>
            public FailAction BatteryLow { get; set; }
            /// <summary>
            /// Авария ПодДС (в случае ИБП)
            /// </summary>
            public FailAction DCLow { get; set; }
            /// <summary>
            /// Авария ОсновнойДС
            /// (в случае АПИ)
            /// </summary>
            public FailAction Supply24VFail { get; set; }
            /// <summary>
            /// Проверка правильности
            /// </summary>
            /// <param name="spec"></param>
            public void validate(ConfSpec spec)
            {
                
            }

            public static SupplyState Example
            {
                get
                {
                    return new SupplyState()
                    {
                        ACFail = FailAction.Warn,
                        BatteryLow = FailAction.Warn,
                        DCLow = FailAction.Warn,
                        Supply24VFail = FailAction.Warn
                    };
                }
            }
            public static SupplyState Default
            {
                get
                {
                    return new SupplyState()
                    {
                        ACFail = FailAction.Warn,
                        BatteryLow = FailAction.Warn,
                        DCLow = FailAction.Warn,
                        Supply24VFail = FailAction.Warn
                    };
                }
            }
        }

        /// <summary>
        /// Устройство(канал) группы
        /// радионавигационных маяков
        /// </summary>
        public class Device
        {
            /// <summary>
            /// Internal name
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// UI name
            /// </summary>
            public string Title { get; set; }
            public string Text { get; set; }
            /// <summary>
            /// Адрес в сети устройства
            /// </summary>
            public string NetPath { get; set; }
            // переопределения параметров сервиса
            public int? VID { get; set; }
            /// <summary>
            /// VID and CID are optional; when set, each must fit the 0..65535 range checked in
            /// validate.
            /// </summary>
            public int? CID { get; set; }
            /// <summary>
            /// Переопределнный период опроса канала
            /// </summary>
            public uint? OverrideRefreshTimeMs { get; set; }
            /// <summary>
            /// Null means inherit: DMConf.validate copies the service-wide thresholds into these
            /// when absent, and set values must lie in LinkThresolds.
            /// </summary>
            public uint? OverrideLinkDegradationThresold { get; set; }
            public uint? OverrideLinkFailThresold { get; set; }

            // Ждобавочная инфа об устройстве
            /// <summary>
            /// Показания датчиков окружения
            /// </summary>
            public Enviroment Enviroment { get; set; }
            /// <summary>
            /// Состояние питания основного запитывающего устройства
            /// </summary>
            public SupplyState SupplyA { get; set; }
            /// <summary>
            /// Состояние питания дублирующего запитывающего устройства
            /// </summary>
            public SupplyState SupplyB { get; set; }
            /// <summary>
            /// Список телеметрических параметров
            /// (период обновления переоперделяется относительно обобщённого)
            /// </summary>
            public List<Telemetry> TelemetryList { get; set; }

            /// <summary>
            /// Checks Name, Title and NetPath, then the optional numeric overrides, then the
            /// optional children; the first failure throws. It fills in nothing itself, because
            /// inheritance of service values happens in DMConf.validate. Any ConfException from
            /// here or from a child is caught below and tagged with this device before it is
            /// rethrown.
            /// </summary>
            public void validate(ConfSpec spec)
            {
                try
                {
                    if (string.IsNullOrEmpty(Name))
                    {
                        throw new MissingParamConfException("Name");
                    }
                    // Under the IDValidator pattern the name must start with an ASCII letter and
                    // have 1 to 21 characters, so "loc" passes and "1loc" fails. The empty check
                    // above runs first, so parse never sees null.
                    if(!IDValidator.parse(Name))
                    {
                        throw new ParseParamConfException("Name", Name);
                    }
                    if(string.IsNullOrEmpty(Title))
                    {
                        throw new MissingParamConfException("Title");
                    }
                    if(string.IsNullOrEmpty(NetPath))
                    {
                        throw new MissingParamConfException("NetPath");
                    }
                    {
                        // Only whether NetPath.make yields an object matters here; the result is
                        // discarded.
                        var np = Tormeno.Net.NetPath.make(NetPath);
                        if (np == null)
                        {
                            throw new ParseParamConfException("NetPath", NetPath);
                        }
                    }
                    
                    // 0xffff is 65535, so VID 288 passes while -1 or 70000 fails.
                    Range uint16_range = new Range()
                    {
                        Min = 0,
                        Max = 0xffff
                    };
                    if (VID.HasValue)
                    {
                        if(!uint16_range.hit(VID.Value))
                        {
                            throw new RangeConfException("VID", VID.Value, uint16_range);
                        }
                    }
                    if (CID.HasValue)
                    {
                        if (!uint16_range.hit(CID.Value))
                        {
                            throw new RangeConfException("CID", CID.Value, uint16_range);
                        }
                    }
                    if(OverrideRefreshTimeMs.HasValue)
                    {
                        if(!spec.RefreshTimeRange.hit(OverrideRefreshTimeMs.Value))
                        {
                            throw new RangeConfException("OverrideRefreshTime", OverrideRefreshTimeMs.Value, spec.RefreshTimeRange);
                        }
                    }
                    if (OverrideLinkDegradationThresold.HasValue)
                    {
                        if (!spec.LinkThresolds.hit(OverrideLinkDegradationThresold.Value))
                        {
                            throw new RangeConfException("OverrideLinkDegradationThresold", OverrideLinkDegradationThresold.Value, spec.LinkThresolds);
                        }
                    }
                    if (OverrideLinkFailThresold.HasValue)
                    {
                        if (!spec.LinkThresolds.hit(OverrideLinkFailThresold.Value))
                        {
                            throw new RangeConfException("OverrideLinkFailThresold", OverrideLinkFailThresold.Value, spec.LinkThresolds);
                        }
                    }
                    if(Enviroment != null)
                    {
                        Enviroment.validate(spec);
                    }
                    if(SupplyA != null)
                    {
                        SupplyA.validate(spec);
                    }
                    if(SupplyB != null)
                    {
                        SupplyB.validate(spec);
                    }
                    if(TelemetryList != null)
                    {
                        foreach(var t in TelemetryList)
                        {
                            t.validate(spec);
                        }
                    }
                }
                catch(ConfException ex)
                {
                    // Tags whichever ConfException came from this device, so Telemetry failures,
                    // which carry no context of their own, still name the device.
                    ex.Device = this;
                    throw ex;
                }
            }

            /// <summary>
            /// Sample device with VID and CID 288 and two telemetry entries at 5000 ms, the lowest
            /// period TelemetryUpdateTimeoutRange allows. Group.Example calls this once per device
            /// and overwrites names, paths and ids.
            /// </summary>
            public static Device Example
            {
                get
                {
                    Device dev = new Device()
                    {
                        Name = "device",
                        Title = "Устройство",
                        Text = "Описание устройства",
                        NetPath = "1",
                        VID = 288,
                        CID = 288,
                        Enviroment = Enviroment.Example,
                        SupplyA = SupplyState.Example,
                        SupplyB = SupplyState.Example,
                        TelemetryList = new List<Telemetry>()
                    };
                    Telemetry tm = new Telemetry()
                    {
                        Title = "CID",
                        DataSelector = "",
                        PropertyName = "CID",
                        RefreshTimeMs = 5000
                    };
                    dev.TelemetryList.Add(tm);
                    tm = new Telemetry()
                    {
                        Title = "Env",
                        DataSelector = "env",
                        PropertyName = "Status",
                        RefreshTimeMs = 5000
                    };
                    dev.TelemetryList.Add(tm);

                    return dev;
                }
            }
        }
        /// <summary>
        /// Группа маяков
        /// </summary>
        public class GroupCluster
        {
            public string Name { get; set; }
            public int Color { get; set; }
            /// <summary>
            /// Name is required but not checked against the IDValidator pattern. Color must be a
            /// palette index in PalleteIndexRange, 0..7 by default, so 8 fails. Exceptions carry
            /// the cluster, and Group.validate adds the group.
            /// </summary>
            public void validate(ConfSpec spec)
            {
                if (string.IsNullOrEmpty(Name))
                {
                    throw new MissingParamConfException("Name") { Cluster = this };
                }
                if(!spec.PalleteIndexRange.hit(Color))
                {
                    throw new RangeConfException("Color", Color, spec.PalleteIndexRange) { Cluster = this };
                }
            }
            public static GroupCluster Example
            {
                get
                {
                    return new GroupCluster()
                    {
                        Name = "ВПП1",
                        Color = 1
                    };
                }
            }
        }
        /// <summary>
        /// Only one strategy exists; GroupControlPolicy.validate assigns it when none is given.
        /// </summary>
        public enum eGroupStrategy
        {
            MutuallyExclusive = 0 // группа может выполнять действия(ПРД,ИСЦ) только одного из своих маяков одновременно
        }
        /// <summary>
        /// Группа маяков
        /// </summary>
        public class Group
        {
            public string Name { get; set; }
            public string Title { get; set; }
            public string Text { get; set; }
            /// <summary>
            /// Not validated here; in Group.Example its terms match the four device names.
            /// </summary>
            public string StateEquation { get; set; }
            public GroupCluster Cluster { get; set; }
            /// <summary>
            /// Name of a GroupControlPolicy, checked only through the resolver that DMConf.validate
            /// passes to validate.
            /// </summary>
            public string GroupPolicy { get; set; }
            public List<Device> DeviceList { get; set; }
         
            /// <summary>
            /// Name, Title and DeviceList are required and Cluster is optional. The resolver is
            /// optional too; without one, GroupPolicy is not checked. The catch block tags every
            /// ConfException, including device ones, with this group.
            /// </summary>
            public void validate(ConfSpec spec, Func<string, bool> group_policy_resolver = null)
            {
                try
                {
                    if (string.IsNullOrEmpty(Name))
                    {
                        throw new MissingParamConfException("Name");
                    }
                    if(!IDValidator.parse(Name))
                    {
                        throw new ParseParamConfException("Name", Name);
                    }
                    if (string.IsNullOrEmpty(Title))
                    {
                        throw new MissingParamConfException("Title");
                    }
                    if (DeviceList == null)
                    {
                        throw new MissingParamConfException("DeviceList");
                    }

                    if (Cluster != null)
                    {
                        Cluster.validate(spec);
                    }

                    // A new IDValidator per group scopes uniqueness to this group, so both example
                    // groups can contain "loc" without conflict. Each device validates before its
                    // name is recorded.
                    IDValidator ids = new IDValidator();
                    foreach (var device in DeviceList)
                    {
                        device.validate(spec);
                        if (!ids.isUniqueID(device.Name))
                        {
                            throw new NameUniqueConfException(device.Name) { Device = device };
                        }
                    }

                    // Skipped when no resolver is given or GroupPolicy is empty, so a group may
                    // have no policy.
                    if (group_policy_resolver != null && !string.IsNullOrEmpty(GroupPolicy))
			        {
				        if (!group_policy_resolver(GroupPolicy))
				        {
                            throw new ParseParamConfException("GroupPolicy", GroupPolicy);
				        }
			        }
                }
                catch(ConfException e)
                {
                    e.Group = this;
                    throw e;
                }
            }

            /// <summary>
            /// Builds four devices from Device.Example, each a new instance, and overwrites names,
            /// titles, paths and CIDs; all four get VID 1.
            /// </summary>
            public static Group Example
            {
                get
                {
                    Group group = new Group()
                    {
                        Name = "group",
                        Title = "Группа",
                        Text = "Описание группы",
                        StateEquation = "loc * glide * (dme + marker)",
                        Cluster = GroupCluster.Example,
                        DeviceList = new List<Device>()
                    };
                    Device dev_loc = Device.Example;
                    dev_loc.Name = "loc";
                    dev_loc.Title = "Курс";
                    dev_loc.NetPath = "1";
                    dev_loc.VID = 1;
                    dev_loc.CID = 288;
                  
                    group.DeviceList.Add(dev_loc);
                    Device dev_glide = Device.Example;
                    dev_glide.Name = "glide";
                    dev_glide.Title = "Глиссада";
                    dev_glide.NetPath = "2";
                    dev_glide.VID = 1;
                    dev_glide.CID = 304;
                   
                    group.DeviceList.Add(dev_glide);
                    Device dev_dme = Device.Example;
                    dev_dme.Name = "dme";
                    dev_dme.Title = "Дальномер";
                    dev_dme.NetPath = "3";
                    dev_dme.VID = 1;
                    dev_dme.CID = 352;
                    
                    group.DeviceList.Add(dev_dme);
                    Device dev_marker = Device.Example;
                    dev_marker.Name = "marker";
                    dev_marker.Title = "Маркер";
                    dev_marker.NetPath = "4";
                    dev_marker.VID = 1;
                    dev_marker.CID = 323;
                    
                    group.DeviceList.Add(dev_marker);

                    return group;

                }
            }
        }
    }
    /// <summary>
    /// Специфиакция диапазонов для проверки правильности параметров 
    /// </summary>
    public class ConfSpec
    {
        /// <summary>
        /// Default ranges, in ms unless noted: refresh 1000..60000, service updates 60000..86400000
        /// (one minute to one day), telemetry 5000..3600000, startup timeout 0..600000; temperature
        /// -10..80, palette index 0..7, link thresholds 1..10.
        /// </summary>
        public ConfSpec()
        {
            RefreshTimeRange = new Range() { Min = 1000, Max = 60 * 1000 };
            TempSensorRange = new Range() { Min = -10, Max = 80 };
            PalleteIndexRange = new Range() { Min = 0, Max = 8-1 };
            NetTimeServiceUpdateTimeoutRange = new Range() { Min = 60 * 1000, Max = 24 * 60 * 60 * 1000 };
            MetricsServiceUpdateTimeoutRange = new Range() { Min = 60 * 1000, Max = 24 * 60 * 60 * 1000 };
            TelemetryUpdateTimeoutRange = new Range() { Min = 5 * 1000, Max = (60*60) * 1000 };
            MaxBeaconInGroup = 8;
            GroupPolicyStartupTimeoutRange = new Range() { Min = 0, Max = 10 * 60 * 1000 };
            LinkThresolds = new Range() { Min = 1, Max = 10 };
        }
        /// <summary>
        /// Диапозон допустимых значений
        /// периода обновления (в мс)
        /// </summary>
        public Range RefreshTimeRange { get; set; }
        /// <summary>
        /// Диапозон допустимых значений
        /// температуры датчика(в 'Цельсиях) 
        /// </summary>
        public Range TempSensorRange { get; set; }
        /// <summary>
        /// Диапозон допустимых значений
        /// индексов палитры цветов
        /// подгруппы
        /// </summary>
        public Range PalleteIndexRange { get; set; }
        /// <summary>
        /// Диапозон допустимых значений
        /// интервала обновления в 'Сервисах'
        /// </summary>
        public Range NetTimeServiceUpdateTimeoutRange { get; set; }
        public Range MetricsServiceUpdateTimeoutRange { get; set; }
        public Range TelemetryUpdateTimeoutRange { get; set; }
        public int MaxBeaconInGroup { get; set; }
        public Range GroupPolicyStartupTimeoutRange { get; set; }
        public Range LinkThresolds { get; set; }
    }
    /// <summary>
    /// Диапазон
    /// </summary>
    public class Range
    {
        /// <summary>
        /// Both bounds are inclusive; a Range with Min greater than Max matches no value.
        /// </summary>
        public double Min { get; set; }
        public double Max { get; set; }
        /// <summary>
        /// Попадание в диапазон
        /// </summary>
        public bool hit(double v)
        {
            // With RefreshTimeRange 1000..60000, both 1000 and 60000 hit and 999 does not. Int and
            // uint arguments convert to double implicitly.
            return Min <= v && v <= Max;
        }
        public override string ToString()
        {
            // Prints, for example, "(1000, 60000)" for RangeConfException messages.
            return string.Format("({0}, {1})", Min, Max);
        }
    }



    /// <summary>
    /// Проверка имён объектов на правильность-уникальность
    /// </summary>
    class IDValidator
    {
        /// <summary>
        /// Shared by all instances and anchored at both ends, so the whole string must match: one
        /// ASCII letter followed by at most 20 more characters from the class.
        /// </summary>
        private static System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z][a-zA-Z0-9-_]{0,20}$");
        /// <summary>
        /// Names recorded so far by this instance, stored lowercased; one instance tracks one list.
        /// </summary>
        private HashSet<string> set = new HashSet<string>();

        public IDValidator()
        {

        }
        /// <summary>
        /// Forgets the recorded names so the instance can check another list.
        /// </summary>
        public void clear()
        {
            set.Clear();
        }
        /// <summary>
        /// Проверка соответствия формату имён
        /// </summary>
        public static bool parse(string id)
        {
            // Regex.IsMatch throws ArgumentNullException on null, so callers check for an empty
            // name first.
            return rx.IsMatch(id);
        }
        /// <summary>
        /// Проверка уникальности имени
        /// </summary>
        public bool isUniqueID(string id)
        {
            // Lowercasing makes "Loc" and "loc" duplicates. The check also records the id, so the
            // first call with a name returns true and every later call with it returns false.
            id = id.ToLower();
            if (set.Contains(id))
            {
                return false;
            }
            set.Add(id);
            return true;
        }
    }
}
