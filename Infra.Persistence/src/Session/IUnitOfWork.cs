/*
 * Declares transaction control: begin, optionally at a chosen isolation level, then commit or roll
 * back, plus flush and clear.
 */
using System.Data;

namespace Infra.Persistence.Session
{
    public interface IUnitOfWork
    {
        void BeginTransaction();
        void BeginTransaction(IsolationLevel isolationLevel);
        void CommitTransaction();
        void RollbackTransaction();
        void Flush();
        void Clear();
    }
}
