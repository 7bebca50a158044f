#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace Structure.Repositories
{
  /// <summary>
  /// Keeps one lazily created instance per repository type, and every later Resolve call returns
  /// that same instance.
  /// </summary>
  internal class RepositoryLocator
  {
    private Dictionary<Type, Func<DataRepository>> _functions;
    private Dictionary<Type, DataRepository> _repositories;

    public RepositoryLocator()
    {
      Reset();
    }

    //Erzeugt die Dictionaries neu
    private void Reset()
    {
      _repositories = new Dictionary<Type, DataRepository>();
      _functions = new Dictionary<Type, Func<DataRepository>>();
    }

    //Registriert eine Funktion zur Instanzierung eines Repositorys
    public void Register<T>(Func<T> resolver)
      where T : DataRepository
    {
      //Der erste Aufruf dieser Funktion haelt die Erzeugerfunktion fest
      //Die Bedingung erlaubt lediglich einen Aufruf pro Repository
      if (!_functions.ContainsKey(typeof (T)))
      {
        _functions.Add(typeof (T),
          resolver);
      }
    }

    //Instanzen auf Anforderung erzeugen
    public T Resolve<T>()
      where T : DataRepository
    {
      var type = typeof (T);
      //Ist noch kein Repository vom gewuenschten Typ vorhanden
      if (!_repositories.ContainsKey(type))
      {
        // Throws KeyNotFoundException if T was never registered; the resolver runs only on the
        // first request for each type.
        var repository = _functions[type].Invoke();
        // The locator is assigned before the instance is cached.
        repository.Locator = this;
        _repositories[type] = repository;
      }
      return (T) _repositories[type];
    }
  }
}
