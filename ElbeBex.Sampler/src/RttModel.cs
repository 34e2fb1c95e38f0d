/*
 * Declares an empty model class whose constructor does nothing.
 */
namespace ElbeBex.Sampler {
    public class RttModel {
        public RttModel() {
            
        }
    }
}
