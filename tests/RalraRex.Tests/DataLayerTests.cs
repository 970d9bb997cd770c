using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using RalraRex;
using RalraRex.Database;
using RalraRex.DatabaseV2;
using Xunit;

namespace RalraRex.Tests
{
    public class DataLayerTests
    {
        class FileStatRow
        {
            public long fileCount;
            /// <summary>
            /// Starts at -1 to show whether the mapper wrote the field at all.
            /// </summary>
            public long totalSize = -1;
        }

        [Fact]
        public void TableRowIsSavedLoadedAndUpdatedThroughTheSchema()
        {
            string id = Guid.NewGuid().ToString();
            using (var dc = StandardQueries.getControllerFromType(DB.file_cache))
            {
                var row = new file_journal();
                row.populate(id, "{source:1}\\docs\\", "a.txt", "0123456789abcdef0123456789abcdef", 42, 7, 8, 9);
                // Both Saves report one row. The second updates the same row, as the count below
                // confirms.
                Assert.Equal(1, row.Save(dc));
                row.size = 43;
                Assert.Equal(1, row.Save(dc));

                var loaded = new file_journal { resourceId = id };
                Assert.True(loaded.Load(dc));
                Assert.Equal(43, loaded.size);
                Assert.Equal("a.txt", loaded.fileName);
                Assert.False(new file_journal { resourceId = "missing" + id }.Load(dc));
            }
            Assert.Equal(1, StandardQueries.executeScalarLong("SELECT COUNT(*) FROM file_journal WHERE resourceId = '" + id + "'", DB.file_cache));
        }

        [Fact]
        public void KeyValueStoreRoundTrip()
        {
            KVStore.SetValue(KVStore.KVKey.ManualBackupState, "True");
            KVStore.SetValue(KVStore.KVKey.ManualBackupState, "False");
            Assert.Equal("False", KVStore.GetValue(KVStore.KVKey.ManualBackupState).Value);
            // A key that was never set reads as an empty string, not null.
            Assert.Equal("", KVStore.GetValue(KVStore.KVKey.SplashCaption).Value);
        }

        [Fact]
        public void QueriesAnswerSumOverNoRowAndMapColumnsToFields()
        {
            // A SUM over no rows is NULL in SQL, and this reads as 0.
            Assert.Equal(0, StandardQueries.executeScalarLong("SELECT SUM(size) FROM file_journal WHERE path = 'none'", DB.file_cache));

            List<object> rows = CollectionQueries.GetQueryResult("SELECT Count(*) as fileCount, Sum(size) as totalSize FROM file_journal WHERE path = 'none'", DB.file_cache, typeof(FileStatRow));
            var stat = Assert.IsType<FileStatRow>(Assert.Single(rows));
            Assert.Equal(0, stat.fileCount);
            // The NULL sum leaves the field at its default.
            Assert.Equal(-1, stat.totalSize);

            var sig = new signature { resourceId = Guid.NewGuid().ToString(), hash = "h", sig = new byte[] { 1, 2, 3 }, sigHash = "s" };
            using (var dc = StandardQueries.getControllerFromType(DB.sig_cache))
            {
                sig.Save(dc);
                var loaded = new signature { resourceId = sig.resourceId };
                loaded.Load(dc);
                Assert.Equal(new byte[] { 1, 2, 3 }, loaded.sig);
            }
        }

        [Fact]
        public void SignatureHashOfAResourceWithNoRowIsEmpty()
        {
            // Reached by reflection. The id -1 has no row.
            var getSigHash = typeof(StackBase).Assembly.GetType("RalraRex.DatabaseV2.CommonQueries").GetMethod("getSigHash");
            Assert.Equal("", getSigHash.Invoke(null, new object[] { -1L }));
        }

        [DllImport("libc")]
        static extern int readlink(string path, byte[] buf, int size);

        [Fact]
        public void LoadedRowLeavesTheDatabaseFileFreeOnceTheControllerIsDisposed()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            var dc = new DataController(path, DB.sig_cache);
            new signature { resourceId = "r", sig = new byte[] { 1 } }.Save(dc);
            Assert.True(new signature { resourceId = "r" }.Load(dc));
            dc.Dispose();
            // No descriptor of this process still names the database file.
            var buf = new byte[4096];
            // readlink returns -1 on failure, and Math.Max turns that into an empty name. Its
            // result is a length, and the buffer is not null-terminated, so only that many bytes
            // are decoded.
            Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), f => System.Text.Encoding.UTF8.GetString(buf, 0, Math.Max(0, readlink(f, buf, buf.Length))) == path);
            File.Delete(path);
        }
    }
}
