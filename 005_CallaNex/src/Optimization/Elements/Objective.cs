namespace CallaNex.Optimization.Elements
{
    /// <summary>
    /// Value is always minimized, so a maximized quantity must be stored negated.
    /// </summary>
    public struct Objective
    {
        // PROPERTIES

        //Value - the value that will be minimized. If maximization is desiried, use -1 times the desired objective value!

        public string Name { get; }
        public double Value { get; set; }

        /// <summary>
        /// Create a new objective.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public Objective(string name, double value = 0)
        {
            Name = string.Copy(name);
            Value = value;
        }

        /// <summary>
        /// Deep clone constructor.
        /// </summary>
        /// <param name="other"></param>
        public Objective(Objective other)
        {
            Name = string.Copy(other.Name);
            Value = other.Value;
        }

        /// <summary>
        /// Create a deep copy of the current Objective
        /// </summary>
        /// <returns></returns>
        public Objective Clone()
        {
            Objective result = new Objective(this);
            return result;
        }

        public override string ToString()
        {
            // The value is negated for display, which shows a maximized objective with its natural
            // sign.
            return $"{Name}: {-1*Value}";
        }
    }
}
