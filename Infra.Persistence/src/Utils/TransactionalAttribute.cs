using System.Data;

namespace Infra.Persistence.Utils
{
    /// <summary>
    ///     <para>
    ///         A attribute to declare that a method needs to happen on a transaction. Example:
    ///     </para>
    /// </summary>
    /// <code>
    /// public class UserService
    /// {
    ///     [Transactional]
    ///     public void Save(User user)
    ///     {
    ///         // ...
    ///     }
    /// }
    /// </code>
    /// <remarks>should be used for every method that writes data to the database.</remarks>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class TransactionalAttribute : System.Attribute
    {
        private readonly IsolationLevel _isolationLevel;
        
        /// <summary>
        /// ReadCommitted is the default, which matches UnitOfWork.BeginTransaction().
        /// </summary>
        public TransactionalAttribute()
        {
            _isolationLevel = IsolationLevel.ReadCommitted;
        }

        public TransactionalAttribute(IsolationLevel isolationLevel)
        {
            _isolationLevel = isolationLevel;
        }

        /// <summary>
        /// TransactionalInterceptor reads this attribute from the concrete method without
        /// inheritance. It must sit on the implementing method itself, not on an interface or a
        /// base method.
        /// </summary>
        public IsolationLevel IsolationLevel => _isolationLevel;

    }
}
