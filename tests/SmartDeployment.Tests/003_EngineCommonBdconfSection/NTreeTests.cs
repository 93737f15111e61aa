using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Engine.Common.Algorithms;
using EvveVex.SmartDeployment.Engine.Common.Collections;
using Xunit;

namespace SmartDeployment.Tests.EngineCommon
{
    /// <summary>
    /// NTree keys, navigation, algorithms and text persistence.
    /// </summary>
    public class NTreeTests
    {
        #region Node types of the tests

        public class Node : StorableItem, IHasFactory<Node>
        {
            public string Name;
            public string Value;

            public override void Store(StringBuilder storage)
            {
                StoreTag(storage, Name);
                StoreString(storage, "Value", Value);
            }

            public override bool RestoreTag(int i, string value)
            {
                if (i != 0) return false;
                Name = value;
                return true;
            }

            public override bool Restore(string name, string value)
            {
                if (name != "Value") return false;
                Value = RestoreString(value);
                return true;
            }

            public Factory<Node> GetFactory() => new NodeFactory();
        }

        public class Leaf : Node
        {
        }

        public class NodeFactory : Factory<Node>
        {
            public override Node Create(List<string> parts) => parts[0].StartsWith("leaf") ? new Leaf() : new Node();
        }

        #endregion

        private static NTree<Node> Sample()
        {
            NTree<Node> root = new NTree<Node>(new Node { Name = "root" }) { Name = "root" };
            NTree<Node> a = root.AddChild(new Node { Name = "a", Value = "1" });
            a.Name = "a";
            a.AddChild(new Node { Name = "leaf1" }).Name = "leaf1";
            a.AddChild(new Node { Name = "leaf2", Value = "x|y" }).Name = "leaf2";
            root.AddChild(new Node { Name = "b" }).Name = "b";
            return root;
        }

        [Fact]
        public void KeysAndNavigation()
        {
            NTree<Node> root = Sample();
            NTree<Node> leaf2 = root["a^leaf2"];

            Assert.Equal("1 1 2", leaf2.Key);
            Assert.Equal(2, leaf2.Depth);
            Assert.Same(leaf2, root.FindByKey("1 1 2"));
            Assert.Same(leaf2, root.FindByNameKey("^a^leaf2"));
            Assert.Null(root.TryFindByKey("1 9"));
            Assert.Throws<System.InvalidOperationException>(() => root.FindByNameKey("a^none"));
            Assert.Equal("b", root.Next(leaf2).Name);
            Assert.Equal("leaf1", root.Previous(leaf2).Name);
            Assert.Same(leaf2, root.Next(leaf2, n => n.Name.StartsWith("leaf")));
            Assert.Equal("b", root.Last().Name);
            Assert.True(root["a"] < root["b"] && leaf2 > root["a"] && !(leaf2 < leaf2));
            for (int i = 0; i < 10; i++)
                root["b"].AddChild(new Node());
            Assert.True(root["b"].Children.ElementAt(1) < root["b"].Children.ElementAt(9)); // "1 2 2" before "1 2 10"
            Assert.Equal(new[] { "leaf1", "leaf2" }, root.PreviousUntil(leaf2, n => n.Name == "a").Select(n => n.Name));

            NTree<Node> first = root["a"].AddChildFirst(new Node { Name = "leaf0" });
            root["a"].AddChildBefore(first, new Node()).Name = "before";
            Assert.Equal(new[] { "before", null, "leaf1", "leaf2" }, root["a"].Children.Select(n => n.Name));
        }

        [Fact]
        public void AlgorithmsFindAncestorsAndGroups()
        {
            NTree<Node> root = Sample();
            NTree<Node> leaf1 = root["a^leaf1"], leaf2 = root["a^leaf2"], b = root["b"];

            Assert.Same(root["a"], NTreeAlgorithms.LowestCommonAncestor(leaf1, leaf2));
            Assert.Same(root, NTreeAlgorithms.LowestCommonAncestor(new[] { leaf1, leaf2, b }));
            Assert.True(NTreeAlgorithms.IsAncestorAndDescendant(root["a"], leaf2));
            Assert.False(NTreeAlgorithms.IsAncestorAndDescendant(leaf1, leaf2));

            NTree<Node> c = b.AddChild(new Node { Name = "c" });
            Assert.Equal(new[] { 2, 1 }, NTreeAlgorithms.FindLargestGroups(new List<NTree<Node>> { leaf1, leaf2, c }).Select(g => g.Count));
            Assert.Equal(new[] { 3 }, NTreeAlgorithms.FindLargestGroups(new List<NTree<Node>> { leaf1, leaf2, b }).Select(g => g.Count));
        }

        [Fact]
        public void TreeRoundTripsAsTextSkippingComments()
        {
            StringBuilder text = new StringBuilder();
            Sample().StoreContainer(text);
            string stored = text.ToString();
            Assert.StartsWith("root" + System.Environment.NewLine + "\ta|Value=1" + System.Environment.NewLine + "\t\tleaf1", stored);

            string withComment = stored.Replace("\tb", "\t;c" + System.Environment.NewLine + "\t\tignored" + System.Environment.NewLine + "\tb");
            NTree<Node> restored = new NTree<Node>();
            restored.RestoreContainer(new StringReader(withComment));

            Assert.Equal(new[] { "root", "a", "leaf1", "leaf2", "b" }, restored.AllNodes.Select(n => n.Name));
            Assert.Equal("x|y", restored["a^leaf2"].Data.Value);
            Assert.IsType<Leaf>(restored["a^leaf1"].Data);
            Assert.IsNotType<Leaf>(restored["a"].Data);
        }
    }
}
