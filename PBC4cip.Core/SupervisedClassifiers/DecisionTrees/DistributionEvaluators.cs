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
}
