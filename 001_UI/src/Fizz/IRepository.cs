using System.Collections.Generic;

namespace Fizz
{
    /// <summary>
    /// Store of entities known by a string id.
    /// </summary>
    public interface IRepository<T>
    {
        void Add(T entity);
        void Delete(T entity);
        void Edit(T entity);
        T GetById(string id);
        IEnumerable<T> List();
    }
}
