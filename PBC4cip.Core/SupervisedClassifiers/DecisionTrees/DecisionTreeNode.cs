using System.Collections.Generic;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns;

namespace PBC4cip.Core.SupervisedClassifiers.DecisionTrees
{
    /// <summary>
    /// A node of a binary decision tree: its count of instances per class, the item that leads to it from its parent, and its children.
    /// </summary>
    public class DecisionTreeNode
    {
        public double[] Distribution { get; set; }

        public Item Item { get; set; }

        public List<DecisionTreeNode> Children { get; } = new List<DecisionTreeNode>();
    }
}
