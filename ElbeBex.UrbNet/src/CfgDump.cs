/*
 * Plain data shapes for a configuration dump: the card, then one entry per repository with its id,
 * card result and records. Each record is a descriptor plus raw bytes, and CfgDumpService
 * serializes the whole tree to JSON.
 */
namespace ElbeBex.UrbNet
{
    public class CfgDump
    {
        public CfgCard Card { get; set; }
        public CfgDumpRepo[] Repos { get; set; }
    }

    public class CfgDumpRepo
    {
        public int RepoId { get; set; }
        public CfgRepoCardResult Card { get; set; }
        public CfgDumpRepoRecord[] Records { get; set; }
    }

    public class CfgDumpRepoRecord
    {
        public CfgRecordDescriptor Descriptor { get; set; }
        public byte[] Data { get; set; }
    }
}
