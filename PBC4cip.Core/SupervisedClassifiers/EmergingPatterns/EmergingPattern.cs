/*
 * Patterns are conjunctions of items, where each item tests one feature value against a stored
 * number, and a pattern matches an instance only when all its items do. Each item subclass
 * supplies only its comparison and its operator text; the base class handles missing values and
 * printing. Nominal items store the index of a name, which ToString maps back to the name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PBC4cip.Core.SupervisedClassifiers.EmergingPatterns
{
    public interface IEmergingPattern
    {
        /// <summary>
        /// One value per class, in the order of the class feature's values.
        /// </summary>
        double[] Supports { get; }

        bool IsMatch(Instance instance);
    }

    /// <summary>
    /// The items of one root-to-leaf path of a decision tree, with the training instances of each class in that leaf.
    /// </summary>
    [Serializable]
    public class EmergingPattern : IEmergingPattern
    {
        /// <summary>
        /// An empty list matches every instance, since All is true when there are no items.
        /// </summary>
        public List<Item> Items { get; set; }

        public double[] Counts { get; set; }

        /// <summary>
        /// Classifiers read Supports, while Counts keeps the raw counts of the leaf.
        /// </summary>
        public double[] Supports { get; set; }

        public bool IsMatch(Instance instance)
        {
            return Items.All(item => item.IsMatch(instance));
        }

        public override string ToString()
        {
            // Items then supports, separated by spaces, for example [color = red] [age <= 30.5]
            // 0.4 0.05.
            return string.Join(" ", Items.Select(item => item.ToString())
                .Concat(Supports.Select(support => support.ToString(CultureInfo.InvariantCulture))));
        }
    }

    /// <summary>
    /// A condition on the value of one feature; a missing value matches none.
    /// </summary>
    [Serializable]
    public abstract class Item
    {
        public Feature Feature { get; set; }

        public double Value { get; set; }

        protected abstract string Operator { get; }

        protected abstract bool Compare(double value);

        public bool IsMatch(Instance instance)
        {
            double value = instance[Feature];
            // NaN fails every item, DifferentThanItem included, so a missing value satisfies no
            // test, not even a negated one.
            return !double.IsNaN(value) && Compare(value);
        }

        public override string ToString()
        {
            var nominal = Feature as NominalFeature;
            // For a nominal feature, Value holds an index and is printed as its name; numeric
            // values are printed in invariant culture.
            object value = nominal != null ? nominal.Values[(int)Value] : (object)Value;
            return string.Format(CultureInfo.InvariantCulture, "[{0} {1} {2}]", Feature.Name, Operator, value);
        }
    }

    [Serializable]
    public class EqualThanItem : Item
    {
        protected override string Operator => "=";

        /// <summary>
        /// Exact equality fits nominal codes, which are whole numbers.
        /// </summary>
        protected override bool Compare(double value) => value == Value;
    }

    [Serializable]
    public class DifferentThanItem : Item
    {
        protected override string Operator => "!=";

        protected override bool Compare(double value) => value != Value;
    }

    [Serializable]
    public class LessOrEqualThanItem : Item
    {
        protected override string Operator => "<=";

        /// <summary>
        /// With the same threshold, the pair &lt;= and &gt; puts every present value on exactly one
        /// side.
        /// </summary>
        protected override bool Compare(double value) => value <= Value;
    }

    [Serializable]
    public class GreaterThanItem : Item
    {
        protected override string Operator => ">";

        protected override bool Compare(double value) => value > Value;
    }
}
