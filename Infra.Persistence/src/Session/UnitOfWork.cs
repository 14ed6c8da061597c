/*
 * Wraps one NHibernate session with at most one active transaction, defaulting to ReadCommitted,
 * and commits that transaction on disposal.
 */
using System.Data;
using NHibernate;

namespace Infra.Persistence.Session
{
    public class UnitOfWork : IUnitOfWork
    {
        private readonly ISession _session;
        private ITransaction _transaction;

        public UnitOfWork(ISession session)
        {
            _session = session;
            _session.FlushMode = FlushMode.Auto;
        }

        public void BeginTransaction()
        {
            BeginTransaction(IsolationLevel.ReadCommitted);
        }

        public void BeginTransaction(IsolationLevel isolationLevel)
        {
            // Starts a transaction only when none is active. Repeated calls join the running one,
            // and any isolation level they pass is ignored.
            if (_transaction == null || !_transaction.IsActive)
            {
                _transaction = _session.BeginTransaction(isolationLevel);
            }
        }

        public void CommitTransaction()
        {
            if (_transaction != null && _transaction.IsActive)
                _transaction.Commit();
        }

        public void RollbackTransaction()
        {
            if (_transaction != null && _transaction.IsActive)
                _transaction.Rollback();
        }

        public void Flush()
        {
            _session.Flush();
        }
        
        public void Clear()
        {
            _session.Clear();
        }

        public void Dispose()
        {
            try
            {
                // Commits any active transaction. If the commit throws, it rolls back and
                // rethrows. The session itself is not disposed here.
                CommitTransaction();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                if (_transaction != null)
                    _transaction.Dispose();
            }
        }
    }
}
