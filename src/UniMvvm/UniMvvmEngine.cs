/*
 * A small dependency container and start-up routine. Run merges extra service registrations over
 * the three built-in ones, stores the page mappings, binds view models to the main page, makes
 * that page the root of a NavigationPage and initializes the view models with no data. Resolve
 * returns one cached instance per registered service and builds other concrete types through
 * Create. Create picks a constructor by reflection and resolves each parameter recursively. The
 * instances lock guards both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniMvvm.DataServices;
using UniMvvm.DataServices.Interfaces;
using UniMvvm.Services;
using UniMvvm.Services.Interfaces;
using UniMvvm.ViewModels.Base;
using UniMvvm.Views;
using Xamarin.Forms;

namespace UniMvvm
{
    /// <summary>
    /// The app's MVVM container: services (one instance each), page/view model mappings and view
    /// models built by constructor injection.
    /// </summary>
    public static class UniMvvmEngine
    {
        /// <summary>
        /// Maps each interface to its implementation; Run may add or replace entries.
        /// </summary>
        static readonly Dictionary<Type, Type> services = new Dictionary<Type, Type>
        {
            {typeof(INavigationService), typeof(NavigationService)},
            {typeof(IDialogService), typeof(DialogService)},
            {typeof(IRequestProvider), typeof(RequestProvider)}
        };
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static List<NavigationMapping> Mappings { get; private set; } = new List<NavigationMapping>();

        public static async Task Run(UniMvvmOptions options)
        {
            lock (instances)
            {
                foreach (var service in options.Services ?? new Dictionary<Type, Type>())
                {
                    services[service.Key] = service.Value;
                    // Dropping the cached instance makes a replaced service build from its new
                    // implementation on the next Resolve.
                    instances.Remove(service.Key);
                }
            }

            // Replaces any earlier mappings rather than merging them; null options.Mappings gives
            // an empty list.
            Mappings = options.Mappings?.ToList() ?? new List<NavigationMapping>();
            var viewModels = ViewFactory.Bind(options.MainPage);
            Application.Current.MainPage = new NavigationPage(options.MainPage);
            foreach (var viewModel in viewModels)
            {
                await viewModel.InitializeAsync(new object[0]);
            }
        }

        /// <summary>
        /// A registered service gives its single instance; any other class is built anew; an
        /// unregistered interface gives null.
        /// </summary>
        public static object Resolve(Type type)
        {
            lock (instances)
            {
                if (services.TryGetValue(type, out var implementation))
                {
                    if (!instances.TryGetValue(type, out var instance))
                    {
                        // Create runs inside the lock. The lock is re-entrant, so the nested
                        // Resolve calls for constructor parameters do not deadlock on the same
                        // thread.
                        instances[type] = instance = Create(implementation);
                    }

                    return instance;
                }
            }

            return type.IsAbstract || type.IsInterface ? null : Create(type);
        }

        static bool CanResolve(Type type)
        {
            lock (instances)
            {
                // A parameter type counts as resolvable when it is a registered service, a mapped
                // view model or a concrete ViewModelBase subclass.
                return services.ContainsKey(type) || Mappings.Any(a => a.ViewModelType == type)
                       || (!type.IsAbstract && typeof(ViewModelBase).IsAssignableFrom(type));
            }
        }

        static object Create(Type type)
        {
            // Among the constructors whose parameters are all resolvable, the one with the most
            // parameters wins, and ties keep reflection's order.
            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                throw new InvalidOperationException("No constructor of " + type.Name + " can be resolved");
            }

            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }

    public class UniMvvmOptions
    {
        public Page MainPage { get; set; }
        public List<NavigationMapping> Mappings { get; set; } = new List<NavigationMapping>();
        public Dictionary<Type, Type> Services { get; set; } = new Dictionary<Type, Type>();
    }

    public class NavigationMapping
    {
        public NavigationMapping(Type pageType, Type viewModelType)
        {
            PageType = pageType;
            ViewModelType = viewModelType;
        }

        public Type PageType { get; }
        public Type ViewModelType { get; }
    }
}
