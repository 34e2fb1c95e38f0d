/*
 * Immutable message pairing an opened IGspn1 generator with its title. GeneratorSelectionViewModel
 * raises it and GeneratorWidgetPanelViewModel handles it.
 */
namespace ElbeBex.Mds
{
    using Net.Services.Gspn1.Cuba;

    public class GeneratorSelectedEvent
    {
        public GeneratorSelectedEvent(IGspn1 gen, string title)
        {
            Title = title;
            Generator = gen;
        }

        #region props

        public string Title { get; }
        public IGspn1 Generator { get; }

        #endregion props
    }
}
