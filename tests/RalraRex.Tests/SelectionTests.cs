using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RalraRex.DatabaseV2;
using RalraRex.Models;
using RalraRex.Queues;
using RalraRex.Utilities;
using Xunit;

namespace RalraRex.Tests
{
    public class SelectionTests
    {
        [Fact]
        public void SelectionRulesSurviveSaveAndLoad()
        {
            var s = new FileBrowserStatePersistence();
            // C:\Data is ticked with one subfolder and one file excluded. Under C:\Other only one
            // file is ticked.
            s.setDirCheckState(@"C:\Data", true);
            s.setDirCheckState(@"C:\Data\Cache", false);
            s.setFileCheckState(@"C:\Data\big.iso", false);
            s.setFileCheckState(@"C:\Other\note.txt", true);
            // Saved, then read back from the store.
            StatePersistence.setStatePersistence(s);

            s = StatePersistence.getStatePersistence();
            // Inherited from the tick on C:\Data.
            Assert.True(s.getFileCheckState(@"C:\Data\Sub\a.txt"));
            Assert.False(s.getFileCheckState(@"C:\Data\Cache\b.txt"));
            Assert.False(s.getFileCheckState(@"C:\Data\big.iso"));
            Assert.True(s.getFileCheckState(@"C:\Other\note.txt"));
            Assert.False(s.getFileCheckState(@"C:\Other\else.txt"));
            // Intermediate because parts of C:\Data are excluded. Each ancestor of a partial
            // choice is intermediate too, and an untouched drive is unchecked.
            Assert.Equal(CheckState.INTERMEDIATE, s.getDirCheckState(@"C:\Data"));
            Assert.Equal(CheckState.CHECKED, s.getDirCheckState(@"C:\Data\Sub"));
            Assert.Equal(CheckState.UNCHECKED, s.getDirCheckState(@"C:\Data\Cache"));
            Assert.Equal(CheckState.INTERMEDIATE, s.getDirCheckState(@"C:\Other"));
            Assert.Equal(CheckState.INTERMEDIATE, s.getDirCheckState(@"C:\"));
            Assert.Equal(CheckState.UNCHECKED, s.getDirCheckState(@"D:\"));

            // Ticking C:\Data again clears the exclusions beneath it.
            s.setDirCheckState(@"C:\Data", true);
            Assert.Equal(CheckState.CHECKED, s.getDirCheckState(@"C:\Data"));
            Assert.True(s.getFileCheckState(@"C:\Data\Cache\b.txt"));
        }

        [Fact]
        public void IteratorWalksTreeAndHonoursFolderChoiceAndStop()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            Directory.CreateDirectory(Path.Combine(root, "skip"));
            File.WriteAllText(Path.Combine(root, "1.txt"), "1");
            File.WriteAllText(Path.Combine(root, "a", "2.txt"), "22");
            File.WriteAllText(Path.Combine(root, "a", "b", "3.txt"), "333");
            File.WriteAllText(Path.Combine(root, "skip", "4.txt"), "4444");
            Directory.CreateDirectory(Path.Combine(root, "deep", "x"));
            File.WriteAllText(Path.Combine(root, "deep", "x", "5.txt"), "5");
            File.WriteAllText(Path.Combine(root, "deep", "x", "6.txt"), "6");
            try
            {
                var found = new Dictionary<string, long>();
                bool stop = false;
                // The filter skips "skip" and "deep". Sizes are the byte counts written. A
                // signalled event, or null below, lets the walk run.
                Assert.True(FileSystemIterator.RecurseFileSystem(root, i => { found[i.FileName] = i.Size; return true; },
                    d => !d.EndsWith("skip") && !d.EndsWith("deep"), new ManualResetEvent(true), ref stop));
                Assert.Equal(new Dictionary<string, long> { { "1.txt", 1 }, { "2.txt", 2 }, { "3.txt", 3 } }, found);

                // A stop asked for inside a subfolder ends the whole walk.
                Assert.False(FileSystemIterator.RecurseFileSystem(Path.Combine(root, "deep"), i => { stop = true; return true; }, d => true, null, ref stop));

                // So does a file handler's stop inside a subfolder: the walk reports it stopped.
                stop = false;
                int handled = 0;
                // A handler returning false ends the walk after the first file.
                Assert.False(FileSystemIterator.RecurseFileSystem(Path.Combine(root, "deep"), i => { handled++; return false; }, d => true, null, ref stop));
                Assert.Equal(1, handled);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void QueueSpillsToDiskAndGivesBackEveryItemOnce()
        {
            // Only 100 items in memory, so 250 adds spill to disk.
            var q = new DualBufferedQueue<string>("testQueue", 100);
            var seen = new HashSet<string>();
            for (int i = 0; i < 250; i++) q.Add("item" + i);
            // Popping between the two batches of adds mixes memory and disk reads.
            foreach (string s in q.Pop(50)) Assert.True(seen.Add(s));
            for (int i = 250; i < 500; i++) q.Add("item" + i);
            string item;
            while ((item = q.Pop()) != null) Assert.True(seen.Add(item));
            Assert.Equal(500, seen.Count);
            Assert.Equal(0, q.Count);
            q.flushAllQueues();
        }
    }
}
