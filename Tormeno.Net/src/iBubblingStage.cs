/*
 * Stage that receives bubbled data and a code from a sender typed only as object.
 */
namespace Tormeno.Net
{
    public interface iBubblingStage<Data,Code>
    {
        void bubbling(object sender, Data data, Code code);
    }
}
