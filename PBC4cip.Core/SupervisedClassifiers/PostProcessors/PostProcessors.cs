using System.Linq;

namespace PBC4cip.Core.SupervisedClassifiers.PostProcessors
{
    /// <summary>
    /// Changes the scores that a classifier gives to the classes of an instance.
    /// </summary>
    public interface IClassificationPostProcessor
    {
        double[] Process(double[] scores);
    }

    /// <summary>
    /// Gives for each class the expected cost of predicting it: the sum over the actual classes of their score times its cost.
    /// </summary>
    public class ApplyCostPostProcessor : IClassificationPostProcessor
    {
        public CostMatrix CostMatrix { get; set; }

        public double[] Process(double[] scores)
        {
            var classes = Enumerable.Range(0, scores.Length);
            return classes.Select(predicted => classes.Sum(actual => scores[actual] * CostMatrix[actual, predicted])).ToArray();
        }
    }

    /// <summary>
    /// Turns costs into scores where the cheapest class scores highest: 1 - cost / (sum of the costs).
    /// </summary>
    public class CostToAccuracyPostProcessor : IClassificationPostProcessor
    {
        public double[] Process(double[] scores)
        {
            double sum = scores.Sum();
            return scores.Select(cost => sum == 0 ? 1 : 1 - cost / sum).ToArray();
        }
    }
}
