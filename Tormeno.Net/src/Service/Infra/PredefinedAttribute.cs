/*
 * Fixed name, title and text whose non-null values take precedence over an InfraNode's own ones.
 */
namespace Tormeno.Net.Service.Infra {
    public class PredefinedAttribute
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }
    }
}
