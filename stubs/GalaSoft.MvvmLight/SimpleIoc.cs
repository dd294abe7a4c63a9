// Stand-in for MvvmLight's SimpleIoc (MvvmLightLibs is not served): registrations go to
// Microsoft.Extensions.DependencyInjection, and it serves them as CommonServiceLocator's IServiceLocator.
// Without a key an instance is shared; each new key gets a new instance, kept for that key.
using CommonServiceLocator;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace GalaSoft.MvvmLight.Ioc
{
    public class SimpleIoc : ServiceLocatorImplBase
    {
        private readonly ServiceCollection _services = new ServiceCollection();
        private readonly Dictionary<(Type, string), object> _keyedInstances = new Dictionary<(Type, string), object>();
        private ServiceProvider _provider;

        public static SimpleIoc Default { get; } = new SimpleIoc();

        public void Register<TInterface, TClass>() where TInterface : class where TClass : class, TInterface
        {
            Add(() => _services.AddSingleton<TInterface, TClass>());
        }

        public void Register<TClass>(Func<TClass> factory) where TClass : class
        {
            Add(() => _services.AddSingleton(provider => factory()));
        }

        public void Register<TClass>() where TClass : class
        {
            Add(() => _services.AddSingleton<TClass>());
        }

        private void Add(Action register)
        {
            lock (_services)
            {
                register();
                _provider = null;
            }
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            lock (_services)
            {
                if (_provider == null)
                {
                    _provider = _services.BuildServiceProvider();
                }

                if (key == null)
                {
                    return _provider.GetRequiredService(serviceType);
                }

                if (!_keyedInstances.TryGetValue((serviceType, key), out object instance))
                {
                    // Keyed instances are built from serviceType itself, so a type registered as
                    // an interface fails here; MvvmLight's SimpleIoc builds the registered class.
                    instance = ActivatorUtilities.CreateInstance(_provider, serviceType);
                    _keyedInstances[(serviceType, key)] = instance;
                }

                return instance;
            }
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            // MvvmLight also returns the keyed instances it created; this stub gives only the
            // unkeyed one.
            return new[] { DoGetInstance(serviceType, null) };
        }
    }
}
