namespace ZANG_Licensing
{
    /// <summary>
    /// A Reference class
    /// </summary>
    /// <typeparam name="T">the wrapped value type</typeparam>
    public class Ref<T>
    {
        /// <summary>
        /// default ctor does nothing
        /// </summary>
        public Ref()
        {
        }

        /// <summary>
        /// assignment ctor, assigns value quickly
        /// </summary>
        /// <param name="value">valuetype</param>
        public Ref(T value)
        {
            // Value can also be set directly; the default constructor leaves it as default(T).
            Value = value;
        }

        /// <summary>
        /// the value
        /// </summary>
        public T Value
        {
            get; set;
        }

        public override string ToString()
        {
            var v = Value;
            // A null value prints as an empty string instead of throwing.
            return v == null ? "" : v.ToString();
        }

        #region implicit to and from the Ref and T 
        public static implicit operator T(Ref<T> r)
        {
            // Converting a null Ref to T throws NullReferenceException.
            return r.Value;
        }

        public static implicit operator Ref<T>(T value)
        {
            // Any T converts implicitly into a new wrapper, so each assignment gives a separate
            // Ref instance.
            return new Ref<T>(value);
        }
        #endregion
    }
}
