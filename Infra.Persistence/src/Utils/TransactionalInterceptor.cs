/*
 * Castle DynamicProxy interceptor that runs [Transactional] methods inside the unit of work's
 * transaction. It commits when the method returns, and rolls back and rethrows on any exception.
 * Unmarked calls pass straight through.
 */
using System.Linq;
using Castle.DynamicProxy;
using Infra.Persistence.Session;

namespace Infra.Persistence.Utils
{
    public class TransactionalInterceptor : IInterceptor
    {
        private readonly IUnitOfWork _unitOfWork;

        public TransactionalInterceptor(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        public void Intercept(IInvocation invocation)
        {
            var transactionalAttribute = FindTransactionalAttribute(invocation);

            if (transactionalAttribute == null)
            {
                invocation.Proceed();
                return;
            }

            try
            {
                _unitOfWork.BeginTransaction(transactionalAttribute.IsolationLevel);
                invocation.Proceed();
                // BeginTransaction reuses an active transaction, so a marked call nested inside
                // another commits the shared transaction here.
                _unitOfWork.CommitTransaction();
            }
            catch
            {
                _unitOfWork.RollbackTransaction();
                throw;
            }
        }

        private static TransactionalAttribute FindTransactionalAttribute(IInvocation invocation)
        {
            // Reads the attribute from the concrete target's method, so marking the implementation
            // counts even for calls made through an interface. Inherited attributes are not
            // searched.
            var concreteMethodInfo = invocation.GetConcreteMethodInvocationTarget();

            var transactionalAttribute = concreteMethodInfo
                    .GetCustomAttributes(typeof(TransactionalAttribute), false)
                    .Select(attr => (TransactionalAttribute) attr)
                    .FirstOrDefault();

            return transactionalAttribute;
        }
    }
}
