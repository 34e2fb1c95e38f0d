/*
 * Keeps settings files in .NET isolated storage scoped to the current user, application domain and
 * assembly, so files written under one scope are not visible from another. Each call opens the
 * store, does one read or write, and disposes the store.
 */
using System.IO;
using System.IO.IsolatedStorage;

namespace ElbeBex.Core
{
    public class IsolatedSettingsStorage : BaseFileSettingsStorage
    {
        private const IsolatedStorageScope Scope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;

        protected override void WriteTextFile(string filename, string fileContents)
        {
            // FileMode.Create truncates an existing file, so a shorter payload fully replaces the
            // old one.
            using (var isf = IsolatedStorageFile.GetStore(Scope, null, null))
            using (var isfs = new IsolatedStorageFileStream(filename, FileMode.Create, isf))
            using (var sw = new StreamWriter(isfs))
            {
                sw.Write(fileContents);
                sw.Flush();
            }
        }

        protected override string ReadTextFile(string filename)
        {
            using (var isf = IsolatedStorageFile.GetStore(Scope, null, null))
            {
                if (isf.FileExists(filename))
                {
                    using (var isfs = new IsolatedStorageFileStream(filename, FileMode.Open, isf))
                    using (var sr = new StreamReader(isfs))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            // Reached when the file doesn't exist; null tells the base class that nothing is
            // stored.
            return null;
        }
    }
}
