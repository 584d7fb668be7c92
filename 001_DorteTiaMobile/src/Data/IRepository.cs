/*
 * Generic data-access contracts for SQLite-mapped entity classes with a parameterless constructor.
 * One interface has synchronous reads and writes, and an extension adds Task-returning versions of
 * the same operations.
 */
using System;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Collections.Generic;
using SQLite;

namespace DorteTia.Mobile.Data
{
    public interface IRepository<T> where T : class, new ()
    {
        List<T> Get();
        T Get(int id);

        /// <summary>
        /// Both arguments are optional, and TValue is the type of the ordering key picked by
        /// orderBy.
        /// </summary>
        List<T> Get<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null);
        T Get(Expression<Func<T, bool>> predicate);

        AsyncTableQuery<T> AsQueryable();

        int Insert(T entity);
        int Update(T entity);
        int Delete(T entity);
    }

    /// <summary>
    /// Implementers of this interface must also provide every synchronous member of
    /// IRepository&lt;T&gt;.
    /// </summary>
    public interface IRepositoryAsync<T>: IRepository<T> where T : class, new()
    {
        Task<List<T>> GetAsync();
        Task<T> GetAsync(int id);
        Task<List<T>> GetAsync<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null);
        Task<T> GetAsync(Expression<Func<T, bool>> predicate);
        Task<int> InsertAsync(T entity);
        Task<int> UpdateAsync(T entity);
        Task<int> DeleteAsync(T entity);
    }
}
