using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the repositories of one kind by name. Names are not case sensitive: "generalStrings" and
/// "GeneralStrings" are the same repository.
/// </summary>
public class RepositoryManager<T> where T : class
{
    private static RepositoryManager<T> instance;
    private Dictionary<string, T> repositories = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

    public static RepositoryManager<T> Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new RepositoryManager<T>();
            }
            return instance;
        }
    }

    public void RegisterRepository(string name, T repository)
    {
        repositories[name] = repository;
    }

    /// <returns>the repository, or null if none is registered under that name</returns>
    public T GetRepository(string name)
    {
        T repository;
        repositories.TryGetValue(name, out repository);
        return repository;
    }
}
