/*
 * Contracts for a configuration repository. iRepo exposes folders and a default folder, finds a
 * record by address, adds and removes folders, and can apply, roll back and reboot. iRepoStore
 * loads and saves records as strings, and the enums give record flags and result codes.
 */
using System.Collections.Generic;

namespace Tormeno.Net.Driver.CFG
{
    public enum eRecordFlags { Changed, Public, Reload }

    /// <summary>
    /// Ok is 0 and the later codes count up in order, so inserting a value renumbers every code
    /// after it.
    /// </summary>
    public enum eResult
    {
        Ok = 0,
        UnknownRecord,
        UnknownName,
        TypeMissmath,
        VeryLongRecord,
        BadCRC,
        ReadOnlyRecord
    }

    /// <summary>
    /// Has no access modifier, so it is internal to this assembly.
    /// </summary>
    enum eResultCodeV2
    {
        /// <summary>
        /// Each code is given an explicit value from 0 to 5, so reordering the members keeps their
        /// numbers.
        /// </summary>
        Ok = 0, UnknownFolder = 1, AlreadyExist = 2, IncorectFolderID = 3, ToManyFolder = 4, ToBigFolder = 5
    }

    public interface iRepo
    {
        Folder DefaultFolder { get; }

        IReadOnlyList<Folder> Folders { get; }

        Record getRecord(int address);
        void addFolder(Folder f);
        bool removeFolder(int id);
        /// <summary>
        /// folder_id defaults to -1 for both apply and rollback when a caller leaves it out.
        /// </summary>
        void apply(int folder_id = -1);
        void rollback(int folder_id = -1);
        void reboot();
    }

    public interface iRepoStore
    {
        IEnumerable<string> load();
        void save(IEnumerable<string> records);
    }
}
