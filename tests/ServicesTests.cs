/*
 * Checks three engine services. ServiceLocator stores an instance under its class and each
 * interface it implements, and it updates those that implement INeedsUpdate. SyncedThread is a
 * worker in which StartWork and FinishWork bracket one run of OnWorkStart, DoWork and OnWorkDone,
 * and an exception thrown by DoWork is passed back to the caller of FinishWork. TELinkedList is a
 * doubly linked list that keeps First, Last and Count in step. The nested types are small fixtures
 * for the first two.
 */
using System;
using System.Collections.Generic;
using TileEngine.Helpers;
using VoxelEngine.Services;
using VoxelEngine.Threading;
using Xunit;

namespace Tests
{
    public class ServicesTests
    {
        interface IClock { }
        interface IOther { }
        /// <summary>
        /// Clock implements two interfaces plus INeedsUpdate, so one registration yields three keys
        /// and Clock ticks on each locator update.
        /// </summary>
        class Clock : IClock, IOther, INeedsUpdate { public int ticks; public void Update() { ticks++; } }
        /// <summary>
        /// OtherClock shares only IClock with Clock.
        /// </summary>
        class OtherClock : IClock { }

        [Fact]
        public void ServiceLocatorRegistersUnderClassAndInterfacesAndUpdates()
        {
            var locator = new ServiceLocator();
            var clock = new Clock();
            locator.Register(clock);
            Assert.Same(clock, locator.Get<Clock>());
            Assert.Same(clock, locator.Get<IClock>());
            Assert.Same(clock, locator.Get<IOther>());
            // Two locator updates give two ticks, so the instance is updated once per call even
            // though it sits under three keys.
            locator.Update();
            locator.Update();
            Assert.Equal(2, clock.ticks);

            // A later class with a shared interface takes that key over; its own keys stay.
            var other = new OtherClock();
            locator.Register(other);
            Assert.Same(other, locator.Get<IClock>());
            Assert.Same(clock, locator.Get<IOther>());

            // Registered under an interface only: the class itself is not a key.
            var onlyInterface = new ServiceLocator();
            onlyInterface.Register<IClock>(clock);
            Assert.Throws<Exception>(() => onlyInterface.Get<Clock>());
            // IOther is not a key either, though Clock implements it; a missing key throws a plain
            // Exception, since Assert.Throws matches the exact type.
            Assert.Throws<Exception>(() => onlyInterface.Get<IOther>());

            // After Dispose even the earlier registrations are gone.
            locator.Dispose();
            Assert.Throws<Exception>(() => locator.Get<Clock>());
        }

        class Worker : SyncedThread
        {
            /// <summary>
            /// Records each hook in the order it ran; setting fail makes DoWork throw it.
            /// </summary>
            public readonly List<string> log = new List<string>();
            public Exception fail;
            protected override void OnWorkStart() { log.Add("start"); }
            protected override void DoWork() { if (fail != null) throw fail; log.Add("work"); }
            protected override void OnWorkDone() { log.Add("done"); }
        }

        [Fact]
        public void SyncedThreadRunsOneJobPerStartAndRethrowsItsException()
        {
            var worker = new Worker();
            try
            {
                // FinishWork waits for the run that StartWork began; afterwards IsWorking is false
                // and each hook has run once.
                worker.StartWork();
                worker.FinishWork();
                Assert.False(worker.IsWorking);
                Assert.Equal(new[] { "start", "work", "done" }, worker.log);

                worker.fail = new InvalidOperationException("boom");
                worker.StartWork();
                // The DoWork exception comes back from FinishWork with its type and message; the
                // log gains only start, so OnWorkDone does not run when DoWork throws.
                var thrown = Assert.Throws<InvalidOperationException>(() => worker.FinishWork());
                Assert.Equal("boom", thrown.Message);
                Assert.Equal(new[] { "start", "work", "done", "start" }, worker.log);

                // Stopped while idle: the thread ends without running DoWork again.
                worker.fail = null;
                worker.Stop();
                // The sleep gives the thread time to end; the count staying at four shows no
                // further hook ran.
                System.Threading.Thread.Sleep(300);
                Assert.Equal(4, worker.log.Count);
            }
            finally
            {
                // Stop is called again here so the thread ends even when an assertion fails first.
                worker.Stop();
            }
        }

        static List<int> Forward(TELinkedList<int> list)
        {
            var values = new List<int>();
            // Walks forward from First through Next, so the result also checks the forward links.
            for (var n = list.First; n != null; n = n.Next) values.Add(n.Value);
            return values;
        }

        [Fact]
        public void LinkedListAddsRemovesAndConcatenates()
        {
            var list = new TELinkedList<int>();
            list.AddLast(1);
            list.AddLast(2);
            list.AddLast(3);
            Assert.Equal(new[] { 1, 2, 3 }, Forward(list));

            // Removing the middle node joins its neighbours, so Last.Previous is then First.
            list.Remove(list.First.Next);
            Assert.Equal(new[] { 1, 3 }, Forward(list));
            Assert.Same(list.First, list.Last.Previous);
            list.Remove(list.First);
            // Removing both ends empties the list: First, Last and Count all reset.
            list.Remove(list.Last);
            Assert.Null(list.First);
            Assert.Null(list.Last);
            Assert.Equal(0, list.Count);

            var other = new TELinkedList<int>();
            other.AddLast(7);
            other.AddLast(8);
            // Concatenate appends the other list's values; an empty list appends nothing, and a
            // later AddLast still links after 8.
            list.Concatenate(other);
            list.Concatenate(new TELinkedList<int>());
            list.AddLast(9);
            Assert.Equal(new[] { 7, 8, 9 }, Forward(list));
            Assert.Equal(3, list.Count);
            Assert.Equal(8, list.Last.Previous.Value);

            // A removed node added back to the end keeps no stale link to its old next node.
            var eight = list.Last.Previous;
            // 8 is removed, then 9 as the last node, which leaves only 7 before node 8 goes back
            // on the end.
            list.Remove(eight);
            list.Remove(list.Last);
            list.AddLast(eight);
            Assert.Equal(new[] { 7, 8 }, Forward(list));

            // Clear resets both ends and Count.
            list.Clear();
            Assert.Empty(Forward(list));
            Assert.Equal(0, list.Count);
        }
    }
}
