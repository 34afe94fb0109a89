namespace Foundation.Composition
{
    /// <summary>
    /// Takes the registrations of a composition component.
    /// </summary>
    public interface ICompositionRegistrar
    {
        void RegisterSingleton<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService;
    }
}
