/*
 * Builds the sampler window view model. Its constructor first creates a two-level tree of Caliburn
 * AllActive conductors: ten top-level items, each holding five children. It then fills a LiteDB
 * file with generated time-value rows, starting one long-running task per collection and blocking
 * until all of them finish.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using ElbeBex.Core;
using LiteDB;

namespace ElbeBex.Sampler
{
    public class SamplerWindowViewModel : Conductor<SourceItemViewModel>.Collection.AllActive
    {
        public SamplerWindowViewModel()
        {
            for (int i = 0; i < 10; i++)
            {
                var parent = new SourceItemViewModel() {DisplayName = i.ToString()};
                ActivateItem(parent);

                for (int x = 0; x < 5; x++)
                {
                    parent.ActivateItem(new SourceItemViewModel() { DisplayName = x.ToString() });
                }
            }
            using (var db = new LiteDatabase(@"test.db"))
            {
                var tasks = new List<Task>();
                var random = new Random();
                int inc = 0;
                // Runs 49 times, with i from 1 to 49, creating collections files1 through files49.
                for (int i = 1; i < 50; i++)
                {
                    var data = db.GetCollection<TimeValue>("files" + i);
                    tasks.Add(Task.Factory.StartNew(() =>
                    {
                        // Each task makes 3599 attempts, with j from 1 to 3599.
                        for (int j = 1; j < 3600; j++)
                        {
                            try
                            {
                                data.Insert(new TimeValue() {X = inc++, Y = random.NextDouble()});
                            }
                            catch (Exception)
                            {
                                // When Insert throws, an Update is attempted instead, keyed by the
                                // current inc value.
                                data.Update(new TimeValue() {X = inc, Y = random.NextDouble()});
                            }
                        }
                    }, TaskCreationOptions.LongRunning));
                }
                Task.WaitAll(tasks.ToArray());
            }
        }
    }

    public class TimeValue
    {
        /// <summary>
        /// X is the document's primary key, so two rows in one collection cannot share the same X.
        /// </summary>
        [BsonId]
        public double X { get; set; }

        public double Y { get; set; }
    }

    public class SourceItemViewModel : Conductor<SourceItemViewModel>.Collection.AllActive
    {
        public SourceItemViewModel()
        {
            
        }
    }
}
