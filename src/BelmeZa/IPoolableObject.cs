namespace BelmeZa {

    /// <summary>
    /// OnEnterPool runs when an object is returned to the pool and OnExitPool when it is taken out,
    /// so per-use state should be reset in these hooks.
    /// </summary>
    public interface IPoolableObject {

        /// <summary>
        /// Methode available to implement a special case when an object enters in a pool.
        /// For example to set state like idle etc...
        /// </summary>
        void OnEnterPool();

        /// <summary>
        /// Methode available to implement a special case when an object exits from a pool.
        /// For example to set state like idle etc...
        /// </summary>
        void OnExitPool();
    }
}
