using System;
using System.Collections.Generic;
using System.Linq;

namespace PBC4cip.Core
{
    /// <summary>
    /// An attribute of a dataset, known by its position in the file.
    /// </summary>
    [Serializable]
    public class Feature
    {
        public string Name { get; set; }

        public int Index { get; set; }
    }

    /// <summary>
    /// An attribute whose values are the names listed in its header; an instance holds the index of its name.
    /// </summary>
    [Serializable]
    public class NominalFeature : Feature
    {
        public string[] Values { get; set; }
    }

    /// <summary>
    /// One row of a dataset; a missing value is double.NaN.
    /// </summary>
    public class Instance
    {
        private readonly double[] values;

        public Instance(double[] values)
        {
            this.values = values;
        }

        public double this[Feature feature]
        {
            get { return values[feature.Index]; }
        }
    }

    /// <summary>
    /// The attributes of a dataset in file order.
    /// </summary>
    public class InstanceModel
    {
        public List<Feature> Features { get; } = new List<Feature>();
    }

    /// <summary>
    /// The cost of each decision, indexed [actual class, predicted class].
    /// </summary>
    public class CostMatrix
    {
        private readonly double[,] costs;

        public CostMatrix(double[,] costs)
        {
            this.costs = costs;
        }

        public int Size
        {
            get { return costs.GetLength(0); }
        }

        public double this[int actual, int predicted]
        {
            get { return costs[actual, predicted]; }
        }
    }

    public static class InstanceModelLinq
    {
        /// <summary>
        /// The class is the last attribute.
        /// </summary>
        public static Feature ClassFeature(this InstanceModel model)
        {
            return model.Features.Last();
        }

        /// <summary>
        /// The count of instances of each class.
        /// </summary>
        public static double[] ClassDistribution(this IEnumerable<Instance> instances, Feature classFeature)
        {
            var distribution = new double[((NominalFeature)classFeature).Values.Length];
            foreach (var instance in instances)
                distribution[(int)instance[classFeature]]++;
            return distribution;
        }
    }
}
