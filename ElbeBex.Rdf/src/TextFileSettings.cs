/*
 * JSON-serialized exporter settings holding the log folder; the default is an Rdf734 folder under
 * the application's data folder, taken from the IoC container.
 */
using Caliburn.Micro;
using ElbeBex.Core;

namespace ElbeBex.Rdf
{
    public class TextFileSettings : JsonStringSerializable
    {
        public string FilePath { get; set; }

        public static TextFileSettings GetDefaultSettings()
        {
            var info = IoC.Get<IAppInfo>();
            string path = System.IO.Path.Combine(info.AppDataFolder, "Rdf734");
            return new TextFileSettings{FilePath=path};
        }
    }
}
