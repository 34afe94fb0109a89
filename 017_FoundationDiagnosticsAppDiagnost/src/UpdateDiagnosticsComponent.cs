/*
 * A composition component whose Register method checks the registrar with Check.NotNull and then
 * registers AllVersionsLogFilesSearchPatterns as the singleton implementation of
 * ILogFilesSearchPatterns.
 */
using Foundation.Annotations;
using Foundation.Composition;
using Foundation.Diagnostics.LogsGatherers;
using Foundation.Diagnostics.LogsGatherers.Patterns;

namespace Foundation.Diagnostics.AppDiagnostics
{
    public class UpdateDiagnosticsComponent : ICompositionComponent
    {

        public void Register(ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));
            registrar.RegisterSingleton<ILogFilesSearchPatterns, AllVersionsLogFilesSearchPatterns>();
        }
    }
}
