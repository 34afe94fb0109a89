// Written for CompositeTextPresenter (no file held it), which reads its services through
// CommonServiceLocator: the service locator over the application's Unity container.
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Unity;

namespace Velbelor.Client.Interface
{
    internal sealed class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer container;

        public UnityServiceLocator(IUnityContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key) => container.Resolve(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => container.ResolveAll(serviceType);
    }
}
