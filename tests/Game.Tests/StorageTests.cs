/*
 * Exercises KeyValueStorage's journal by writing values, lists and dictionaries, calling
 * CloseStorage, and reading everything back through a store rebuilt from the same file. A second
 * test corrupts one byte after a flushed record and expects replay to keep what came before and
 * drop everything after it. A third writes a 200-entry list followed by a plain value, so the
 * record after a large one must still be read correctly.
 */
using System.IO;
using System.Linq;
using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    public class StorageTests : Fresh
    {
        [Fact]
        public void ValuesListsAndDictionariesSurviveANewStoreOverTheSameJournal()
        {
            KeyValueStorage.SetValue("gold", 1250L);
            KeyValueStorage.SetValue("name", "Grim");
            // SetList returns the live list. The Add and RemoveAt after it must be recorded too,
            // leaving 1,2,3 → 1,2,3,4 → 2,3,4.
            var rooms = KeyValueStorage.SetList("rooms", 1, 2, 3);
            rooms.Add(4);
            rooms.RemoveAt(0);
            var heroes = KeyValueStorage.GrabDictionary("heroes");
            // The bulk calls take effect through FinishBulk. The Remove after it checks that a
            // single removal is also kept.
            heroes.BulkClear();
            heroes.BulkSet("orc", 3);
            heroes.BulkSet("imp", 1);
            heroes.FinishBulk();
            heroes.Remove("imp");
            KeyValueStorage.SetValue("gone", true);
            // A key that is set and then removed must be absent after replay.
            KeyValueStorage.Remove("gone");
            KeyValueStorage.Flush();
            CloseStorage();

            Assert.Equal(1250L, (long)KeyValueStorage.GetValue("gold", 0));
            Assert.Equal("Grim", (string)KeyValueStorage.GetValue("name", ""));
            ListValue list;
            Assert.True(KeyValueStorage.TryGetKeyValue("rooms", out list));
            Assert.Equal(new[] { 2, 3, 4 }, list.m_collection.Select(v => (int)v));
            DictionaryValue dict;
            Assert.True(KeyValueStorage.TryGetKeyValue("heroes", out dict));
            Assert.Equal(3, dict.Get<int>("orc"));
            Assert.False(dict.ContainsKey("imp"));
            Assert.False(KeyValueStorage.Contains("gone"));
        }

        [Fact]
        public void ReplayStopsAtADamagedRecordAndKeepsWhatCameBefore()
        {
            KeyValueStorage.SetValue("before", 1);
            KeyValueStorage.Flush();
            string path = Path.Combine(SaveFolder, KeyValueStorage.STORAGE_FILE_NAME);
            // intact is the file length after the first flush, so offset intact + 6 lies inside
            // the first record written after it.
            long intact = new FileInfo(path).Length;
            KeyValueStorage.SetValue("after", 2);
            KeyValueStorage.SetValue("later", 3);
            CloseStorage();

            var bytes = File.ReadAllBytes(path);
            // The write would index past the end unless the later records reached the file. XOR
            // flips bits of that one byte only.
            bytes[intact + 6] ^= 0x5A;
            File.WriteAllBytes(path, bytes);

            Assert.Equal(1, (int)KeyValueStorage.GetValue("before", 0));
            Assert.False(KeyValueStorage.Contains("after"));
            // "later" sits after the damaged record, so it is dropped with it even though its own
            // bytes are untouched.
            Assert.False(KeyValueStorage.Contains("later"));
        }

        [Fact]
        public void AListOfManyValuesAndWhatIsWrittenAfterItSurviveANewStore()
        {
            KeyValueStorage.SetList("many", Enumerable.Range(0, 200).Select(i => (Value)i).ToArray());
            KeyValueStorage.SetValue("after", 7);
            KeyValueStorage.Flush();
            CloseStorage();

            ListValue list;
            Assert.True(KeyValueStorage.TryGetKeyValue("many", out list));
            Assert.Equal(Enumerable.Range(0, 200), list.m_collection.Select(v => (int)v));
            Assert.Equal(7, (int)KeyValueStorage.GetValue("after", 0));
        }
    }
}
