using MahApps.Metro.Controls;

namespace ElbeBex.Sampler
{
    /// <summary>
    /// The window of SamplerWindowViewModel: its tree of sources (SourceItemViewModel).
    /// </summary>
    public partial class SamplerWindowView : MetroWindow
    {
        public SamplerWindowView()
        {
            InitializeComponent();
        }
    }
}
