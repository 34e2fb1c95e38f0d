/*
 * Declares an empty view model whose constructor does nothing.
 */
namespace ElbeBex.Sampler.Container
{
    public class SplitContainerViewModel
    {
        public SplitContainerViewModel()
        {
            
        }
    }
}
