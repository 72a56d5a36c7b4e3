// Stand-in for the platform's execution framework (NationalInstruments.ExecutionFramework); not part
// of the library. Panel execution is handed in by the host program.
using System;
using System.Collections.Generic;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>
    /// The data of one model item instance; <see cref="ProviderIdentifier"/> names the provider
    /// that interprets it.
    /// </summary>
    public class InstanceDataDictionary : Dictionary<string, object>
    {
        public string ProviderIdentifier { get; set; }
    }

    public interface ISimpleExecutionState
    {
        bool IsIdle();
    }

    public interface IRuntimePanel
    {
    }

    public interface IRuntimePanelOwner
    {
        IPanelExecutable PanelExecutable { get; }

        bool CanReleaseRuntimePanel { get; }

        void ActivateRuntimePanel();

        void ReleaseRuntimePanel(IRuntimePanelOwner newOwner);

        void ChangePanel(IPanelExecutable panelExecutable);
    }

    public interface IPanelExecutable
    {
        ISimpleExecutionState CurrentSimpleExecutionState { get; }

        IRuntimePanel ActivePanel { get; }

        IRuntimePanel FindOrCreatePanel(IRuntimePanelOwner owner);

        void NotifyPanelOwnershipChanged(IRuntimePanelOwner owner, IRuntimePanelOwner newOwner);
    }

    public interface ITopLevelExecutable
    {
        event EventHandler<CurrentStateChangedEventArgs<ISimpleExecutionState>> CurrentSimpleExecutionStateChanged;

        event EventHandler<ExecutionStoppedEventArgs> ExecutionStopped;
    }

    public class CurrentStateChangedEventArgs<T> : EventArgs
    {
        public CurrentStateChangedEventArgs(T newExecutionState) => NewExecutionState = newExecutionState;

        public T NewExecutionState { get; }
    }

    public class ExecutionStoppedEventArgs : EventArgs
    {
    }

    public class RuntimePanelOwnerException : Exception
    {
        public RuntimePanelOwnerException(string message)
            : base(message)
        {
        }
    }
}
