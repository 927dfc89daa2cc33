/*
 * Checks the update model without any window or sandbox. History builds a three-build collection:
 * 1.0 adds A and B, 1.1 modifies A and adds C, and 1.2 removes B. Each build has two modules. The
 * tests run the collection's lists, indexers and comparers on it or on small hand-made objects.
 * Names turns a component list into "name:status:hash" text, so a whole list compares in one
 * assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// Модель: AssemblyInfoCollection, AssemblyInfo, ComponentInfo, UpdateInfo (задача 10)
    /// </summary>
    public class ModelTests
    {
        static ComponentInfo Component(string name, ComponentStatus status, string hash = null)
        {
            return new ComponentInfo { RelativeName = name, Status = status, Hash = hash };
        }

        static AssemblyInfo Build(string version, params ComponentInfo[] components)
        {
            var assembly = new AssemblyInfo { AssemblyVersion = new Version(version) };
            assembly.ComponentList.AddRange(components);
            // Each build gets the modules Tool and Docs at its own version, so the update list has
            // two entries per build.
            assembly.UpdateList.Add(new UpdateInfo("Tool") { ModuleUpdateVersion = assembly.AssemblyVersion });
            assembly.UpdateList.Add(new UpdateInfo("Docs") { ModuleUpdateVersion = assembly.AssemblyVersion });
            return assembly;
        }

        static AssemblyInfoCollection History()
        {
            // LatestVersion is set to the newest build, 1.2.
            var history = new AssemblyInfoCollection { LatestVersion = new Version("1.2") };
            history.AssemblyList.Add(Build("1.0", Component("A", ComponentStatus.Added, "a1"), Component("B", ComponentStatus.Added, "b1")));
            history.AssemblyList.Add(Build("1.1", Component("A", ComponentStatus.Modified, "a2"), Component("C", ComponentStatus.Added, "c1")));
            history.AssemblyList.Add(Build("1.2", Component("B", ComponentStatus.Removed)));
            return history;
        }

        static string Names(IEnumerable<ComponentInfo> components)
        {
            return string.Join(" ", components.Select(c => c.RelativeName + ":" + c.Status + ":" + c.Hash));
        }

        [Fact]
        public void GetUpdateListTakesNewerBuildsInVersionAndModuleOrder()
        {
            var history = History();

            var updates = history.GetUpdateList(new Version("1.0"));
            // From 1.0 only builds 1.1 and 1.2 count. They are sorted by version and then by
            // module name, so Docs comes before Tool within each build.
            Assert.Equal("1.1 Docs, 1.1 Tool, 1.2 Docs, 1.2 Tool", string.Join(", ", updates.Select(u => u.ModuleUpdateVersion + " " + u.ModuleName)));

            // A null version counts every build: three builds times two modules gives 6 entries.
            // From 1.2 nothing is newer.
            Assert.Equal(6, history.GetUpdateList(null).Count);
            Assert.Empty(history.GetUpdateList(new Version("1.2")));
        }

        [Fact]
        public void GetComponentListMergesTheHistory()
        {
            var history = History();
            // Merging from null, A ends Modified with hash a2 and C stays Added. B is dropped
            // because it is both added and removed within the merged builds.
            Assert.Equal("A:Modified:a2 C:Added:c1", Names(history.GetComponentList(null)));
            // от версии 1.0: изменения сборок 1.1 и 1.2, удалённый компонент остаётся с состоянием Removed
            Assert.Equal("A:Modified:a2 C:Added:c1 B:Removed:", Names(history.GetComponentList(new Version("1.0"))));
            // From the newest version no build is left to merge, so the list is empty.
            Assert.Empty(history.GetComponentList(new Version("1.2")));

            // сборки коллекции остаются прежними: повторный вызов даёт тот же список
            Assert.Equal("A:Modified:a2 C:Added:c1", Names(history.GetComponentList(null)));
            // The merge leaves the collection's own builds with their original statuses and
            // hashes.
            Assert.Equal("A:Added:a1 B:Added:b1", Names(history.AssemblyList[0].ComponentList));
            Assert.Equal("A:Modified:a2 C:Added:c1", Names(history.AssemblyList[1].ComponentList));
        }

        [Fact]
        public void GetComponentListRefusesAnInconsistentHistory()
        {
            var unknownRemoved = History();
            // Renaming the removed component to Z makes build 1.2 remove something never added,
            // and GetComponentList answers with null.
            unknownRemoved.AssemblyList[2].ComponentList[0].RelativeName = "Z";
            Assert.Null(unknownRemoved.GetComponentList(null));

            var firstNotAdded = History();
            // The first build's component must be Added. Marking it Modified makes the history
            // inconsistent.
            firstNotAdded.AssemblyList[0].ComponentList[0].Status = ComponentStatus.Modified;
            Assert.Null(firstNotAdded.GetComponentList(null));

            var unordered = History();
            // Reversing puts the builds out of ascending version order, which is also refused.
            unordered.AssemblyList.Reverse();
            Assert.Null(unordered.GetComponentList(null));

            // A starting version that matches none of the builds, here 1.0.5, also yields null.
            Assert.Null(History().GetComponentList(new Version("1.0.5")));
        }

        [Fact]
        public void CollectionIndexers()
        {
            var history = History();

            // The Version indexer returns the stored build itself, or null for an unknown version.
            // The int indexer throws for any index outside 0 to 2.
            Assert.Same(history.AssemblyList[1], history[new Version("1.1")]);
            Assert.Null(history[new Version("2.0")]);
            Assert.Throws<ArgumentOutOfRangeException>(() => history[3]);
            Assert.Throws<ArgumentOutOfRangeException>(() => history[-1]);
        }

        [Fact]
        public void SynchronizeComponentListMarksEachComponent()
        {
            // Every component starts with status 0, so any other status afterwards comes from the
            // synchronisation alone.
            var target = Build("1.1", Component("A", 0, "1"), Component("B", 0, "2"), Component("C", 0, "3"));
            var current = Build("1.0", Component("A", 0, "1"), Component("B", 0, "x"), Component("D", 0, "4"));

            // Both sides are marked and the current build is returned. A has equal hashes, so it
            // is Equal. B differs, so it is Modified and each side keeps its own hash. C exists
            // only in the target, so it is Added, and D only in the current build, so it is
            // Removed. A null current build gives null.
            Assert.Same(current, target.SynchronizeComponentList(current));
            Assert.Equal("A:Equal:1 B:Modified:2 C:Added:3", Names(target.ComponentList));
            Assert.Equal("A:Equal:1 B:Modified:x D:Removed:4", Names(current.ComponentList));
            Assert.Null(target.SynchronizeComponentList(null));
        }

        [Fact]
        public void Comparers()
        {
            var components = new List<ComponentInfo> { new ComponentInfo(@"C:\p\b.dll"), new ComponentInfo(@"C:\p\dir\"), new ComponentInfo(@"C:\p\a.exe") };
            // The ascending directory comparer puts the directory first, the other comparer puts
            // it last, and Compare orders by full name.
            components.Sort(ComponentInfo.CompareByDirectoryAttributeAsc);
            Assert.True(components[0].IsDirectory);
            components.Sort(ComponentInfo.CompareByDirectoryAttribute);
            Assert.True(components[2].IsDirectory);
            components.Sort(ComponentInfo.Compare);
            Assert.Equal(@"C:\p\a.exe C:\p\b.dll C:\p\dir\", string.Join(" ", components.Select(c => c.Name)));
            // The result is negative because C:\p\dir\ has 9 characters and C:\p\a.exe has 10.
            Assert.True(components[2].CompareFullNameLengthTo(components[0]) < 0);

            var updates = new List<UpdateInfo>
            {
                new UpdateInfo("B") { ModuleUpdateVersion = new Version("1.0") },
                new UpdateInfo("A") { ModuleUpdateVersion = new Version("1.1") },
                new UpdateInfo("A") { ModuleUpdateVersion = new Version("1.0") }
            };
            // UpdateInfo.Compare orders by version first and by module name second.
            updates.Sort(UpdateInfo.Compare);
            Assert.Equal("1.0 A, 1.0 B, 1.1 A", string.Join(", ", updates.Select(u => u.ModuleUpdateVersion + " " + u.ModuleName)));

            // сборки упорядочиваются от новой к старой: так их перечисляет страница обновлений
            var builds = new List<AssemblyInfo> { Build("1.0"), Build("1.2"), Build("1.1") };
            // Sort with no comparer uses AssemblyInfo's own comparison.
            builds.Sort();
            Assert.Equal("1.2 1.1 1.0", string.Join(" ", builds.Select(b => b.AssemblyVersion)));
        }

        [Fact]
        public void IsDirectoryByTrailingBackslash()
        {
            // A trailing backslash on RelativeName marks a directory.
            Assert.True(new ComponentInfo { RelativeName = @"Program\Bin\" }.IsDirectory);
            // When both names are set, RelativeName decides, so a file path stays a file even if
            // Name ends in a backslash.
            Assert.False(new ComponentInfo { RelativeName = @"Program\Bin\Tool.exe", Name = @"C:\p\" }.IsDirectory);
            Assert.True(new ComponentInfo(@"C:\p\Bin\").IsDirectory);
            // A component with neither name set is not a directory.
            Assert.False(new ComponentInfo().IsDirectory);
        }

        [Fact]
        public void CollectInformationOnRealAndMissingFile()
        {
            // A five-byte temp file gives Details a known length.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "12345");
            try
            {
                var real = new ComponentInfo(file);
                Assert.True(real.CollectInformation());
                Assert.Contains("Name: " + Path.GetFileName(file), real.Details);
                Assert.Contains("Lenght: 5", real.Details);

                var missing = new ComponentInfo(file + ".missing");
                // For a missing file, CollectInformation returns false and Details holds only the
                // fixed message.
                Assert.False(missing.CollectInformation());
                Assert.Equal("Информация о модуле не получена", missing.Details);
            }
            finally
            {
                // The temp file is deleted even when an assertion fails.
                File.Delete(file);
            }
        }
    }
}
