using System;
using System.Linq;

namespace PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionEvaluators
{
    /// <summary>
    /// Scores a split from the parent's and the children's counts of instances per class; the highest score wins.
    /// </summary>
    public interface IDistributionEvaluator
    {
        double Evaluate(double[] parent, params double[][] children);
    }

    /// <summary>
    /// Hellinger distance; with more than two classes, the largest distance of one class against all the others merged.
    /// </summary>
    public class Hellinger : IDistributionEvaluator
    {
        public double Evaluate(double[] parent, params double[][] children)
        {
            double parentTotal = parent.Sum();
            double best = 0;
            for (int c = 0; c < parent.Length; c++)
            {
                double sum = 0;
                foreach (var child in children)
                {
                    double other = child.Sum() - child[c];
                    sum += Math.Pow(Ratio(child[c], parent[c]) - Ratio(other, parentTotal - parent[c]), 2);
                }
                best = Math.Max(best, Math.Sqrt(sum));
            }
            return best;
        }

        private static double Ratio(double childCount, double parentCount)
        {
            return parentCount > 0 ? Math.Sqrt(childCount / parentCount) : 0;
        }
    }

    /// <summary>
    /// Quinlan's information gain on the class counts each multiplied by what misclassifying its class costs,
    /// the sum of its row of the cost matrix.
    /// </summary>
    public class QuinlanGainCostSensitive : IDistributionEvaluator
    {
        public CostMatrix CostMatrix { get; set; }

        public double Evaluate(double[] parent, params double[][] children)
        {
            double[] weighedParent = Weigh(parent);
            double parentTotal = weighedParent.Sum();
            double gain = Entropy(weighedParent);
            foreach (var child in children)
            {
                double[] weighedChild = Weigh(child);
                gain -= weighedChild.Sum() / parentTotal * Entropy(weighedChild);
            }
            return gain;
        }

        private double[] Weigh(double[] distribution)
        {
            return distribution.Select((count, c) => count * Enumerable.Range(0, CostMatrix.Size).Sum(predicted => CostMatrix[c, predicted])).ToArray();
        }

        private static double Entropy(double[] distribution)
        {
            double total = distribution.Sum();
            return -distribution.Where(count => count > 0).Sum(count => count / total * Math.Log2(count / total));
        }
    }
}
