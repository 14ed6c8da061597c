namespace Infra.Domain
{
    /// <summary>
    /// Base of every persisted entity: the long identifier that repositories and services read and
    /// set, virtual so that NHibernate can map it.
    /// </summary>
    public abstract class Entity<T>
    {
        public virtual long Id { get; set; }
    }
}
