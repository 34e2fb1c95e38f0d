/*
 * Contracts for calling numbered methods on an API through a binding. A delegate gives the
 * invocator shape, internal enums classify entities and arguments, and a public enum lists runtime
 * errors.
 */
namespace Tormeno.Net.Data.Query.VM
{
    public interface iAPI
    {
        int ID { get; }
    }


    public delegate void Invocator(iAPI api, iApiContext ctx);

    /// <summary>
    /// Has the internal modifier, so only code in this assembly can use it, as with eArgType.
    /// </summary>
    internal enum eEntityType { Group, Test, Field }

    internal enum eArgType { Literal, LiteralRef, DataAddress, FieldRef };

    public enum eRuntimeErrors { WrongDataAccess, UnknownField }

    public interface iBinding
    {
        iAPI API { get; }
        /// <summary>
        /// The method is chosen by an int, not by name, and the context is passed through to it.
        /// </summary>
        void call(int method_id, iApiContext ctx);
    }
}
