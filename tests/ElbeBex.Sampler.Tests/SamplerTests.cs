using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LiteDB;
using Xunit;

namespace ElbeBex.Sampler.Tests
{
    public class SamplerTests
    {
        /// <summary>
        /// The prototype window model, as written: a tree of 10 sources with 5 children each, and 49
        /// collections files1..files49 of 3599 points written into test.db in the working folder.
        /// Its writer tasks start on the current scheduler: the test gives an exclusive one, so they
        /// run one at a time, because the served LiteDB (5.0.20, 5.0.21) corrupts its pages when
        /// writers of different collections overlap ("page must be writable").
        /// </summary>
        [Fact]
        public void Creating_the_window_model_writes_its_collections_into_the_LiteDB_file()
        {
            var folder = Path.Combine(Path.GetTempPath(), "sampler-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                var exclusive = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
                var vm = Task.Factory.StartNew(() => new SamplerWindowViewModel(), CancellationToken.None, TaskCreationOptions.None, exclusive).Result;

                Assert.Equal(10, vm.Items.Count);
                Assert.All(vm.Items, item => Assert.Equal(5, item.Items.Count));
                using (var db = new LiteDatabase(Path.Combine(folder, "test.db")))
                {
                    var names = Enumerable.Range(1, 49).Select(i => "files" + i).ToArray();
                    Assert.Equal(names.OrderBy(a => a), db.GetCollectionNames().OrderBy(a => a));
                    foreach (var name in names)
                    {
                        Assert.Equal(3599, db.GetCollection<TimeValue>(name).Count());
                    }
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(folder, true);
            }
        }
    }
}
