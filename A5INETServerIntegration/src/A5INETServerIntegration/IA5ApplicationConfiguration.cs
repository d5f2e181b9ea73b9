/*
 * Declares lookups that return named constants and connection strings as strings, and the object
 * holding them is disposable.
 */
using System;
namespace A5INETServerIntegration
{
    public interface IA5ApplicationConfiguration : IDisposable
    {
        string GetConstant(string Name);
        string GetAlphaDAOConnectionString(string Name);
        string GetADOConnectionString(string Name);
        string GetStorageConnectionString(string Name);
        string GetAlphaConstant(string Name);
    }
}
