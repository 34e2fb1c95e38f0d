/*
 * A disposable store of user data records, looked up and removed by user name.
 */
using System;

namespace ElbeBex.Core
{
    public interface IAuthRepository : IDisposable
    {
        void Add(UserData data);
        void Remove(string userName);

        bool Exist(string userName);

        UserData GetUser(string userName);
        void Save(UserData data);

        UserData[] GetAllUsers();
    }
}
