namespace Velbelor.Client.Interface.LaunchStrategy
{
    /// <summary>
    /// Determines Application launch strategy
    /// </summary>
    public interface IApplicationLaunchStrategy
    {
        /// <summary>
        /// Executes startup strategy strategy 
        /// </summary>
        void Execute();
    }
}
