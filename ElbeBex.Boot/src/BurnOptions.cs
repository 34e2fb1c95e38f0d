/*
 * Holds the settings that BootWindowViewModel.GenerateOptions snapshots for one device operation;
 * both passwords default to empty strings.
 */
namespace ElbeBex.Boot
{
    public class BurnOptions
    {
        public int ImageId { get; set; }
        public string ImageFile { get; set; }
        public bool FormatStroage { get; set; }
        public string RebootPassword { get; set; }= string.Empty;
        public string UploadPassword { get; set; } = string.Empty;
    }
}
