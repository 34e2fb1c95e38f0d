/*
 * Shared contracts and key sets for the test application. IScript is the core contract: a
 * runnable, cancellable test that depends on other scripts and has availability and selection
 * state, a result, observables for reset, status and result changes, and pushes of waveform and
 * generator data to subscribers. IScriptFactory supplies the scripts, and most of the internal
 * enums name result entries for particular checks.
 */
using System;

using System.Collections.Generic;
using System.Threading.Tasks;

using System.Windows.Markup;
using CommonKit;


namespace ElbeBex.Mds
{
    /// <summary>
    /// Has the same three members as WidgetPanelType in the same order, so their numeric values
    /// match, but the two are distinct types and need a cast to convert.
    /// </summary>
    public enum ControlGroupType 
    {
        StackPanelVertical,
        StackPanelHorizontal,
        Dock
    }

    enum DetectSignalEnum
    {
        Undetect,
        UnStableDetect,
        Detect
    }



    public interface ICanDisable
    {
        bool IsEnabled { get; set; }
    }

    public interface ICanReadOnly
    {
        bool IsReadOnly { get; set; }
    }

    public interface ICanUnknown
    {
        void SetToUnknown();
    }




    /// <summary>
    /// Интерфейсный метод зависит от обьекта-зависимости.
    /// Используется для создания древовидных иконок и обьектов; 
    /// </summary>
    public interface IDependable<out TDependency>
    {
        /// <summary>
        /// The out modifier makes this covariant, so an IDependable&lt;IScript&gt; can be used
        /// where an IDependable&lt;object&gt; is expected.
        /// </summary>
        IEnumerable<TDependency> Dependencies { get; }
    }


    public interface IInitable
    {
        Task<bool> Init(System.Threading.CancellationToken cancel);
    }
    
    /// <summary>
    /// Представляет любой тестовый скрипт.
    /// Должен уметь оповещать подписчиков интерфейса <see cref="IObservable{Item}"/> о связанных с ним событиях.
    /// </summary>
    public interface IScript: IUpdatable<OutputParameters>,
                              IDependable<IScript>,
                              IObservable<Drivers.DeviceWaveFormDataArgs>,
                              IObservable<Wizard.GeneratorPack>,
                              IDisposable
    {
        //=============================================================================================================
        // Основные:
        string        Name             { get; }
        int           SequenceNumber   { get; }

        // Выполнения и описания:
        Task      RunScript(System.Threading.CancellationToken cancel, ProgressCallback progress = null);
        bool      IsNeedGenerator     { get; }
        bool      IsNeedOscilloscope  { get; }
        Dictionary<string, IEnumerable<string>>  ScriptResultsKeyValue { get; }

        // Результаты выполнения:
        ScriptResult  Result           { get; }
        IEnumerable<string> ResultDetails { get; }

        // Состояние:
        bool          IsAvailable     { get; }
        bool          IsSelected      { get; set; }

        bool          IsDefaults      { get; }
        string        Description     { get; }
        TimeSpan      EstimatedTime   { get; }
        //=============================================================================================================
        IEnumerable<string> UnAvailabilityReasons    { get; }
        // Периодический сброс 
        void Reset();
        void ClearScriptData();

        //=============================================================================================================
        // Для IObservable:
        IObservable<System.Reactive.Unit>    OnScriptReset          { get; }
        IObservable<ScriptStatus>            OnScriptStatusChanged  { get; }
        IObservable<ScriptResult>            OnScriptResultChanged  { get; }


        //=============================================================================================================
        // Для возможности настроить скрипт вручнуь: 
        bool              IsNeedConfiguration   { get; set; }
        Caliburn.Micro.IScreen   GetConfigureViewModel();
    }

    /// <summary>
    /// Фабрика для тестовый скриптов. Ее может перегрузить инженер для получения других скриптов.
    /// </summary>
    public interface IScriptFactory
    {
        IEnumerable<IScript> GetScripts();
    }
    
    /// <summary>
    /// The in modifier makes this contravariant, so an IUpdatable of a base type can be used where
    /// an IUpdatable of a derived type is expected.
    /// </summary>
    public interface IUpdatable<in T>
    {
        void Update(T value);
        void WriteChanges(T value);
    }

    /// <summary>
    /// Members take values from 0 upward in declaration order, so inserting or reordering a key
    /// changes the numeric value of every later key.
    /// </summary>
    enum InChResultKey
    {
        In1Exist,
        In2Exist,
        InR,
        Select1,
        Select2,
        SelectR
    }

    enum InKitResultKey
    {
        Kit1,
        Kit2,
        KitR
    }
    public enum MessageType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Two blocks of seven keys in the same order, so Out1Qt is 0 and Out2Qt is 7.
    /// </summary>
    enum OutChResultKey
    {
        Out1Qt,
        Int1Min,
        Int1Max,
        Int1R,
        Out1Err,
        Out1ErrP,
        Out1Total,
        Out2Qt,
        Int2Min,
        Int2Max,
        Int2R,
        Out2Err,
        Out2ErrP,
        Out2Total
    }
    /// <summary>
    /// Same member names as ResLocKey and ResVorKey, but a separate type; ResGPKey.L1_01mV and
    /// ResLocKey.L1_01mV both equal 0, yet they cannot be compared without a cast.
    /// </summary>
    enum ResGPKey
    {
        L1_01mV,
        L1_20mV,
        L2_01mV,
        L2_20mV
    }

    enum ResLocKey
    {
        L1_01mV,
        L1_20mV,
        L2_01mV,
        L2_20mV
    }

    enum ResVorKey
    {
        L1_01mV,
        L1_20mV,
        L2_01mV,
        L2_20mV
    }

    /// <summary>
    /// Определяет какой передатчик выдает сигнал. 
    /// </summary>
    public enum RruOutputChannel
    {
        /// <summary>
        /// Используется для передачи сигнала только от первого передатчика.
        /// Также используется в нормальном состоянии рру, когда по каналу В передается сообщение CW.
        /// </summary>
        Channel1,

        /// <summary>
        /// Используется для передачи сигнала только от второго передатчика.
        /// </summary>
        Channel2,

        /// <summary>
        /// Используется для передачи сигнала от обоих передатчиков. 
        /// </summary>
        Both
    }
    /// <summary>
    /// Представляет состояния, в которых может находиться РРУ.
    /// </summary>
    public enum RruState
    {
        Unknown,
        TestFail,
        TestOk,
        Standby,
        Triggered
    }

    /// <summary>
    /// Values are explicit and do not follow declaration order: Failed 1, Degradation 2, Passed 3,
    /// with Unknown -1 and Error -2. Comparing the numbers therefore ranks Passed highest and Error
    /// lowest.
    /// </summary>
    public enum ScriptResult
    {
        Error = -2,
        Unknown = -1,
        Passed = 3,
        Failed = 1,
        Degradation = 2,
    }

    enum SourceIdBanResultKey
    {
        Id1Kit1,
        Id1Kit2,
        Id2Kit1,
        Id2Kit2,
        IdKitR

    }
    public enum StatusType
    {
        Availability,
        Selected,
    }

    public enum StateEnum
    {
        Unknown,
        Error,
        Warning,
        Normal,
        None
    }
    public enum WidgetPanelType
    {
        StackPanelVertical,
        StackPanelHorizontal, 
        Dock
    }
    /// <summary>
    /// Keys come in blocks of twelve that share a numeric suffix, each block holding Min, Max and R
    /// for the prefixes 11, 12, 21 and 22; five blocks fill values 0 to 59, so Out1Total1 is 60.
    /// </summary>
    enum WordFreqIlsResultKey
    {
        Min11033,
        Max11033,
        Min12033,
        Max12033,
        Min21033,
        Max21033,
        Min22033,
        Max22033,
        R11033,
        R12033,
        R21033,
        R22033,
        Min11017,
        Max11017,
        Min12017,
        Max12017,
        Min21017,
        Max21017,
        Min22017,
        Max22017,
        R11017,
        R12017,
        R21017,
        R22017,
        Min11105,
        Max11105,
        Min12105,
        Max12105,
        Min21105,
        Max21105,
        Min22105,
        Max22105,
        R11105,
        R12105,
        R21105,
        R22105,
        Min11174,
        Max11174,
        Min12174,
        Max12174,
        Min21174,
        Max21174,
        Min22174,
        Max22174,
        R11174,
        R12174,
        R21174,
        R22174,
        Min11173,
        Max11173,
        Min12173,
        Max12173,
        Min21173,
        Max21173,
        Min22173,
        Max22173,
        R11173,
        R12173,
        R21173,
        R22173,
        Out1Total1,
        Out2Total1,
        Out1Total2,
        Out2Total2,
        Out1Err1,
        Out2Err1,
        Out1Err2,
        Out2Err2,
        Out1Errp1,
        Out2Errp1,
        Out1Errp2,
        Out2Errp2,

    }

    /// <summary>
    /// Same layout as WordFreqIlsResultKey, but with seven blocks of twelve, which fill values 0 to
    /// 83, so Out1Total1 is 84 here and the two enums' shared member names differ in value.
    /// </summary>
    enum WordFreqVorResultKey
    {
        Min11034,
        Max11034,
        Min12034,
        Max12034,
        Min21034,
        Max21034,
        Min22034,
        Max22034,
        R11034,
        R12034,
        R21034,
        R22034,
        Min11024,
        Max11024,
        Min12024,
        Max12024,
        Min21024,
        Max21024,
        Min22024,
        Max22024,
        R11024,
        R12024,
        R21024,
        R22024,
        Min11027,
        Max11027,
        Min12027,
        Max12027,
        Min21027,
        Max21027,
        Min22027,
        Max22027,
        R11027,
        R12027,
        R21027,
        R22027,
        Min11100,
        Max11100,
        Min12100,
        Max12100,
        Min21100,
        Max21100,
        Min22100,
        Max22100,
        R11100,
        R12100,
        R21100,
        R22100,
        Min11110,
        Max11110,
        Min12110,
        Max12110,
        Min21110,
        Max21110,
        Min22110,
        Max22110,
        R11110,
        R12110,
        R21110,
        R22110,
        Min11005,
        Max11005,
        Min12005,
        Max12005,
        Min21005,
        Max21005,
        Min22005,
        Max22005,
        R11005,
        R12005,
        R21005,
        R22005,
        Min11222,
        Max11222,
        Min12222,
        Max12222,
        Min21222,
        Max21222,
        Min22222,
        Max22222,
        R11222,
        R12222,
        R21222,
        R22222,
        Out1Total1,
        Out2Total1,
        Out1Total2,
        Out2Total2,
        Out1Err1,
        Out2Err1,
        Out1Err2,
        Out2Err2,
        Out1Errp1,
        Out2Errp1,
        Out1Errp2,
        Out2Errp2,
    }

    /// <summary>
    /// Four keys per suffix, one for each prefix 11, 12, 21 and 22, so Valid12017 is 5.
    /// </summary>
    enum WordValidIlsResultKey
    {
        Valid11033,
        Valid12033,
        Valid21033,
        Valid22033,
        Valid11017,
        Valid12017,
        Valid21017,
        Valid22017,
        Valid11105,
        Valid12105,
        Valid21105,
        Valid22105,
    }
    /// <summary>
    /// Same layout as WordValidIlsResultKey with five suffixes; Valid11100 is 12.
    /// </summary>
    enum WordValidVorResultKey
    {
        Valid11034,
        Valid12034,
        Valid21034,
        Valid22034,
        Valid11024,
        Valid12024,
        Valid21024,
        Valid22024,
        Valid11027,
        Valid12027,
        Valid21027,
        Valid22027,
        Valid11100,
        Valid12100,
        Valid21100,
        Valid22100,
        Valid11110,
        Valid12110,
        Valid21110,
        Valid22110,
    }
}
