namespace TalriTia.Maths.Interpolations
{
    /// <summary>
    /// Weighted mean of two section shapes: weight on the first, 1 - weight on the second.
    /// </summary>
    class ComboHelper : ISectionHelper
    {
        private ISectionHelper first_, second_;
        private double weight_;

        public ComboHelper(ISectionHelper first, ISectionHelper second, double weight)
        {
            first_ = first;
            second_ = second;
            weight_ = weight;
        }
        public double Value(double x) { return weight_ * first_.Value(x) + (1.0 - weight_) * second_.Value(x); }
        public double Primitive(double x) { return weight_ * first_.Primitive(x) + (1.0 - weight_) * second_.Primitive(x); }
        public double FNext() { return weight_ * first_.FNext() + (1.0 - weight_) * second_.FNext(); }
    }
}
