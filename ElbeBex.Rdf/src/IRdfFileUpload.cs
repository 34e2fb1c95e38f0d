/*
 * A disposable uploader of text lines with a synchronous check, an awaited upload that can report
 * progress through an optional callback, and an awaited reset.
 */
using System;
using System.Threading.Tasks;

namespace ElbeBex.Rdf
{
    public interface IRdfFileUpload: IDisposable
    {
        void VerifyData(System.Collections.Generic.IEnumerable<string> input);
        Task UploadData(string[] input, Action<FileUploadProgress> callback = null);
        Task ResetData();
        string VirtualPath { get; }
    }
}
