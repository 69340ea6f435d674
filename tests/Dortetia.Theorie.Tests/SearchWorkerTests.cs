/*
 * Runs SearchWorker against real page files in a temporary folder. One test installs a queuing
 * synchronization context and pumps it on the test thread, showing that hits and completion arrive
 * on the caller's context and in order. The other checks that text inside tags and a missing page
 * give no hit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Dortetia.Theorie.Search;
using Dortetia.Theorie.ViewModel;
using Dortetia.Theorie.XmlTemplate;
using Xunit;

namespace Dortetia.Theorie.Tests
{
    public class SearchWorkerTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh instance and so its own folder, which Dispose removes with its
        /// contents.
        /// </summary>
        private readonly string m_folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private class QueueContext : SynchronizationContext
        {
            public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // Post only queues the callback; nothing runs until the test thread takes it from
                // the queue and calls it.
                Queue.Add(() => d(state));
            }
        }

        private BuecherlisteViewModel CreateBuecherliste(params string[] a_pages)
        {
            var buch = new BuchObject(eBuchdefinitionType.Definition);
            for (int i = 0; i < a_pages.Length; i++)
            {
                var file = Path.Combine(m_folder, i + ".html");
                // A null page leaves the file unwritten, so that chapter points at a missing page.
                if (a_pages[i] != null)
                    File.WriteAllText(file, a_pages[i]);
                // The "#anker" suffix checks that the search reads the file without its anchor;
                // chapters are numbered from 1.
                buch.KapitelList.Add(ViewModelTests.Kapitel((i + 1).ToString(), file + "#anker", eKapitelType.Html));
            }

            var buecherliste = new BuecherlisteObject();
            buecherliste.Buchliste.Add(buch);
            return BuecherlisteViewModel.Create(buecherliste);
        }

        [Fact]
        public void Search_ReportsEveryPageWithTheWordOnTheCallersContextBeforeCompletion()
        {
            var worker = new SearchWorker();
            // Pages 1 and 3 hold "für" as F&Uuml;R and f&uuml;r and page 2 does not, so two hits
            // are expected.
            worker.SetSearchRoot(CreateBuecherliste("<p>Strom F&Uuml;R alle</p>", "<p>ohne</p>", "<b>Spannung</b> f&uuml;r Kinder"));
            var events = new List<string>();
            var threadId = Thread.CurrentThread.ManagedThreadId;
            worker.NewSearchResult += (s, e) => events.Add(Thread.CurrentThread.ManagedThreadId == threadId ? e.Item.Kapitel.KapitelNumber : "other thread");
            worker.SearchCompleted += (s, e) => events.Add("done " + e.HitCount);

            var previous = SynchronizationContext.Current;
            var context = new QueueContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                worker.Start(new SearchRequest(" für "));
                // Pumps the queued callbacks until the completion event has run; a 10 second wait
                // on an empty queue fails the test instead of hanging it.
                while (!events.Contains("done 2"))
                {
                    Action action;
                    Assert.True(context.Queue.TryTake(out action, 10000));
                    action();
                }
            }
            finally
            {
                // Restores the thread's former context so that later tests on this thread are
                // unaffected.
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            Assert.Equal(new[] { "1", "3", "done 2" }, events);
        }

        [Fact]
        public void Search_IgnoresWordsInsideTagsAndMissingPages()
        {
            var worker = new SearchWorker();
            // "Ohm" appears only inside an attribute, which the tag stripping removes; the second
            // page is never written.
            worker.SetSearchRoot(CreateBuecherliste("<a title=\"Ohm\">Widerstand</a>", null));
            var events = new List<string>();
            var completed = new ManualResetEventSlim();
            worker.NewSearchResult += (s, e) => events.Add(e.Item.Kapitel.KapitelNumber);
            worker.SearchCompleted += (s, e) => { events.Add("done " + e.HitCount); completed.Set(); };

            worker.Start(new SearchRequest("Ohm"));

            Assert.True(completed.Wait(10000));
            Assert.Equal(new[] { "done 0" }, events);
        }
    }
}
