namespace Tormeno.UDDB
{
    /// <summary>
    /// Kind of a description object. The values are also the node tags of the .uddb image:
    /// a type node is tagged with its MetaType (TypeManager.load creates the type from it), and
    /// Define, Interface and Device nodes carry 20, 21 and 22.
    /// </summary>
    public enum MetaType
    {
        Unknown = 0,
        AbstractItem = 1,
        Void = 2,
        Variant = 3,
        Integer = 4,
        FixedPoint = 5,
        String = 6,
        Array = 7,
        ArrayItem = 8,
        Struct = 9,
        StructItem = 10,
        Bitfield = 11,
        BitfieldItem = 12,
        Enum = 13,
        EnumItem = 14,
        Union = 15,
        Event = 16,
        Method = 17,
        Property = 18,
        Define = 20,
        Interface = 21,
        Device = 22,
    }

    /// <summary>
    /// Node tags of the .uddb image written by elements and enums; each equals its MetaType.
    /// </summary>
    public enum eBinaryTags
    {
        iEnum = MetaType.Enum,
        iEnumItem = MetaType.EnumItem,
        iEvent = MetaType.Event,
        iMethod = MetaType.Method,
        iProperty = MetaType.Property,
    }

    /// <summary>
    /// Token kinds of the .ifc/.dev lexer (IfcParser).
    /// </summary>
    public enum IfcTokens
    {
        EndOfFile,
        NewLine,
        Token,
        Digit,
        String,
        Attr,
        Blob,
        UpCurly,
        DownCurly,
        UpBracket,
        DownBracket,
        UpSqrBracket,
        DownSqrBracket,
        Comma,
        Colon,
        Semicolon,
        Dot,
        Equ,
        UnknownChar,
    }

    /// <summary>
    /// Which text field of an object an analyzer record is about.
    /// </summary>
    public enum eAnalyzedParam
    {
        _None_,
        Title,
        Desc,
        Unit,
    }

    /// <summary>
    /// Receives compiler and database messages.
    /// </summary>
    public interface ErrorStream
    {
        void error(string text);
    }

    /// <summary>
    /// Error stream that also takes warnings and trace messages.
    /// </summary>
    public interface ExErrorStream : ErrorStream
    {
        void warn(string text);
        void trace(string text);
    }

    /// <summary>
    /// Common base of every description object.
    /// </summary>
    public interface iObject
    {
    }

    /// <summary>
    /// Query API shared by the database (Ouroboros) and its proxy (UDDB).
    /// </summary>
    public interface iUDDB
    {
        string Language { get; }
        string GetVersion();
        int InterfaceCount { get; }
        Interface getInterface(int id);
        Interface getInterface(string fname);
        System.Collections.Generic.IEnumerable<Interface> enumInterface { get; }
        int DeviceCount { get; }
        Device getDevice(string name);
        Device getDevice(int id);
        System.Collections.Generic.IEnumerable<Device> enumDevices { get; }
        Define getDefine(int iid, int eid);
        Define getDefine(string fname);
        Event getEvent(int iid, int eid);
        Event getEvent(string fname);
        Method getMethod(int iid, int eid);
        Method getMethod(string fname);
        Property getProperty(int iid, int eid);
        Property getProperty(string fname);
        Type getType(int iid, string type_name);
        Type getType(string type_name);
    }

    /// <summary>
    /// Callbacks of the description analyzer (see Analyzer, AnalyzerCollector).
    /// </summary>
    public interface iAnalyzerCollector
    {
        void assignDefault(Object obj, eAnalyzedParam param);
        void autoAssignElementID(Object e);
        void collectLang(System.Xml.XmlNode n, string lang, eAnalyzedParam param);
        void openDevice(Device d);
        void closeDevice();
        void openInterface(Interface ifc);
        void closeInterface();
        void openCompoundType(Type t);
        void closeCompoundType();
        void titleAndDescEqual(Object obj);
        void start();
        void stop();
    }

    /// <summary>
    /// Receives the offset path of a value inside its instance (see OffsetExpression).
    /// </summary>
    public interface iOffsetExtractor
    {
        void open();
        void close();
        void const_offset(int offset);
        void indirect_offset(int specific_value);
        void const_loop_count(int count);
        void indirect_loop_count(int specific_value);
        void bit_offset(int bit_count);
    }
}

namespace Tormeno.UDDB.Libs
{
    /// <summary>
    /// Rewrites a string before StringStream reads it (e.g. StringLocalizator picks a language).
    /// </summary>
    public interface iStringPreprocessor
    {
        string process(string str);
    }
}
