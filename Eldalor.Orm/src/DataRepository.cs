using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace Eldalor.Orm
{
    #region DataRepository

    /// <summary>
    /// One context over the entities of type T, for the life of the repository. Add and Update
    /// save at once.
    /// </summary>
    public class DataRepository<T> : IDisposable where T : class
    {
        private readonly FontAgentProEntities entities = new EldalorEntityFactory().GetEntities();

        /// <summary>
        /// The first entity that matches, or null when none does.
        /// </summary>
        public T Get(Expression<Func<T, bool>> predicate)
        {
            return entities.Set<T>().FirstOrDefault(predicate);
        }

        /// <summary>
        /// Inserts the entity and saves, which fills in its generated key.
        /// </summary>
        public void Add(T entity)
        {
            entities.Set<T>().Add(entity);
            entities.SaveChanges();
        }

        /// <summary>
        /// Saves every column of the entity, attaching it first when this context does not track
        /// it.
        /// </summary>
        public void Update(T entity)
        {
            entities.Entry(entity).State = EntityState.Modified;
            entities.SaveChanges();
        }

        public void Dispose()
        {
            entities.Dispose();
        }
    }

    #endregion
}
