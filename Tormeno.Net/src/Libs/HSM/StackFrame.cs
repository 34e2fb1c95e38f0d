/*
 * Groups a Scene, its entry Occasion wayout, and its CurrentFrame.
 */
namespace Tormeno.Net.Libs.HSM
{
    public class StackFrame
    {
        public iScene Scene { get; set; }
        public iWayout Occasion { get; set; }
        public iFrame CurrentFrame { get; set; }
    }

}
