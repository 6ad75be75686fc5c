using System.Threading.Tasks;

namespace Mobile.Core.Repositories
{
    /// <summary>
    /// A keyed local store. The synchronous members block on their async versions.
    /// </summary>
    public interface IRepository
    {
        T Get<T>(object key) where T : class;
        Task<T> GetAsync<T>(object key) where T : class;
        bool Put(object key, object data);
        Task<bool> PutAsync(object key, object data);
        bool Delete(object key);
        Task<bool> DeleteAsync(object key);
        string Serialize(object data);
        T Deserialize<T>(string data) where T : class;
    }
}
