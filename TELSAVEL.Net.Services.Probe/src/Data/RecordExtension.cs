/*
 * Declares an empty static class named RecordExtension in the Data namespace.
 */
namespace TELSAVEL.Net.Services.Probe.Data {
    public static class RecordExtension {
    }
}
