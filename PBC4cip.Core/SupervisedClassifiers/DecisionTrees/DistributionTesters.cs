using System.Linq;

namespace PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionTesters
{
    /// <summary>
    /// Tests a count of instances per class: as a stop condition, true stops the tree; as a pattern tester, true keeps the pattern.
    /// </summary>
    public interface IDistributionTester
    {
        bool Test(double[] distribution);
    }

    public class PureNodeStopCondition : IDistributionTester
    {
        public bool Test(double[] distribution)
        {
            return distribution.Count(count => count > 0) <= 1;
        }
    }

    public class AlwaysTrue : IDistributionTester
    {
        public bool Test(double[] distribution)
        {
            return true;
        }
    }
}
