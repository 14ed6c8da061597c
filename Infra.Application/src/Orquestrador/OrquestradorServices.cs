/*
 * Finds the concrete TarefaAbstrata subclasses among AssemblyTypes and creates one instance of
 * each, caching both lists on a lazily built singleton. AssemblyTypes must be set before the first
 * GetTypes or GetTasks call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Infra.Application.Orquestrador
{
    public class OrquestradorServices
    {
        private IList<TarefaAbstrata> _tasks;
        private IList<Type> _types;
        private static OrquestradorServices _instance;

        private static OrquestradorServices Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new OrquestradorServices();
                return _instance;
            }
        }
        private IEnumerable<Type> _assemblyTypes;

        public static IEnumerable<Type> AssemblyTypes
        {
            get => Instance._assemblyTypes;
            set => Instance._assemblyTypes = value;
        }

        public static IList<Type> GetTypes(params string[] tasksName)
        {
            if (Instance._types == null)
                Instance._types = AssemblyTypes.Where(t => t.IsSubclassOf(typeof(TarefaAbstrata)) && !t.IsAbstract
                                                    && (tasksName.Length == 0 || tasksName.Any(x => t.Name.EndsWith(x))))
                                                .ToList();
            return Instance._types;
        }

        public static IList<TarefaAbstrata> GetTasks(params string[] tasksName)
        {
            if (Instance._tasks == null)
                Instance._tasks = GetTypes(tasksName).Select(t => (TarefaAbstrata)System.Activator.CreateInstance(t)).OrderBy(t => t.Ordem).ToList();
            return Instance._tasks;
        }
    }
}
