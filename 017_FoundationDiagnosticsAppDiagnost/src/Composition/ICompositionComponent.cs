namespace Foundation.Composition
{
    /// <summary>
    /// A module that adds its services to the composition.
    /// </summary>
    public interface ICompositionComponent
    {
        void Register(ICompositionRegistrar registrar);
    }
}
