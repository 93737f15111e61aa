using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EvveVex.SmartDeployment.Engine.Common;
using Xunit;

namespace SmartDeployment.Tests.EngineCommon
{
    /// <summary>
    /// Storing and restoring storable objects, containers and collections as bdconf text.
    /// </summary>
    public class PersistenceTests
    {
        #region Storable types of the tests

        public class Disk : StorableObject
        {
            public string Label;
            public int Size;

            public override void Store(StringBuilder storage)
            {
                StoreString(storage, "Label", Label);
                StoreValue(storage, "Size", Size);
            }

            public override bool Restore(string name, string value)
            {
                switch (name)
                {
                    case "Label": Label = RestoreString(value); return true;
                    case "Size": Size = RestoreValue<int>(value); return true;
                }
                return false;
            }
        }

        public class Host : StorableContainer
        {
            public string Name;
            public string Note;
            public string[] Tags;
            public DateTime? Created;
            public Disk Boot;
            public Disk Secret;
            public Disk[] Disks;
            public int[] Ports;

            public override void Store(StringBuilder storage)
            {
                StoreTag(storage, "host");
                StoreString(storage, "Name", Name);
                StoreInnerString(storage, "Note", Note);
                StoreStringArray(storage, "Tags", Tags);
                StoreDateTime(storage, "Created", Created);
                if (Boot != null) StoreObject(storage, "Boot", Boot);
                StoreInnerObject(storage, "Secret", Secret);
                StoreObjectArray(storage, "Disks", Disks);
                if (Ports != null) StoreValArray(storage, "Ports", Ports);
            }

            public override bool Restore(string name, string value)
            {
                switch (name)
                {
                    case "Name": Name = RestoreString(value); return true;
                    case "Note": Note = RestoreInnerString(value); return true;
                    case "Tags": Tags = RestoreStringArray(value); return true;
                    case "Created": Created = RestoreDateTime(value); return true;
                    case "Boot": Boot = RestoreObject<Disk>(value); return true;
                    case "Secret": Secret = RestoreInnerObject<Disk>(value); return true;
                    case "Disks": Disks = RestoreObjectArray<Disk>(value); return true;
                    case "Ports": Ports = RestoreValArray<int>(value); return true;
                }
                return false;
            }
        }

        public class Pair : StorableCollection
        {
            public readonly Host First = new Host();
            public readonly Host Second = new Host();

            public override List<IStorableContainer> Collection => new List<IStorableContainer> { First, Second };
        }

        #endregion

        private static T RoundTrip<T>(IStorableContainer source) where T : IStorableContainer, new()
        {
            StringBuilder text = new StringBuilder();
            source.StoreContainer(text);
            T restored = new T();
            restored.RestoreContainer(new StringReader(text.ToString()));
            return restored;
        }

        [Fact]
        public void ContainerWithObjectsArraysAndDatesRoundTrips()
        {
            Host host = new Host
            {
                Name = "pve-1",
                Note = "inner = text",
                Tags = new[] { "a", "b" },
                Created = new DateTime(2024, 5, 6, 7, 8, 9),
                Boot = new Disk { Label = "boot", Size = 32 },
                Secret = new Disk { Label = "hidden", Size = 1 },
                Disks = new[] { new Disk { Label = "d1", Size = 10 }, new Disk { Label = "d2", Size = 20 } },
                Ports = new[] { 22, 8006 },
            };

            Host restored = RoundTrip<Host>(host);

            Assert.Equal("pve-1", restored.Name);
            Assert.Equal("inner = text", restored.Note);
            Assert.Equal(new[] { "a", "b" }, restored.Tags);
            Assert.Equal(host.Created, restored.Created);
            Assert.Equal(("boot", 32), (restored.Boot.Label, restored.Boot.Size));
            Assert.Equal("hidden", restored.Secret.Label);
            Assert.Equal(new[] { "d1", "d2" }, Array.ConvertAll(restored.Disks, d => d.Label));
            Assert.Equal(20, restored.Disks[1].Size);
            Assert.Equal(new[] { 22, 8006 }, restored.Ports);
        }

        [Fact]
        public void SpecialCharactersAreMaskedAndUnmasked()
        {
            const string value = "a|b=c.d;e%f?g&h{i}\tj@k\r\nl";
            Host host = new Host { Name = value, Tags = new[] { "x?y", "%" }, Boot = new Disk { Label = "p|q&r" } };

            StringBuilder text = new StringBuilder();
            host.StoreContainer(text);
            string firstLine = text.ToString().Split(Environment.NewLine)[0];
            Assert.DoesNotContain("a|b", firstLine);
            Assert.Contains("%124%", firstLine);

            Host restored = RoundTrip<Host>(host);
            Assert.Equal(value, restored.Name);
            Assert.Equal(new[] { "x?y", "%" }, restored.Tags);
            Assert.Equal("p|q&r", restored.Boot.Label);
        }

        [Fact]
        public void CollectionStoresEachContainerInTurn()
        {
            Pair pair = new Pair();
            pair.First.Name = "one";
            pair.Second.Name = "two";
            pair.Second.Ports = new[] { 1 };

            Pair restored = RoundTrip<Pair>(pair);

            Assert.Equal("one", restored.First.Name);
            Assert.Null(restored.First.Ports);
            Assert.Equal("two", restored.Second.Name);
            Assert.Equal(new[] { 1 }, restored.Second.Ports);
        }

        [Fact]
        public void DefaultValuesAreNotStored()
        {
            Assert.Equal("host", new Host().GetString());
        }

        [Fact]
        public void ParseErrorReportsItsMessage()
        {
            ArgumentException error = Assert.Throws<ArgumentException>(() => StorableItem.StoreString(new StringBuilder(), "bad|name", "x"));
            Assert.Equal("Property value contained the special character (|) that cannot be used in this case.", error.Message);
        }
    }
}
