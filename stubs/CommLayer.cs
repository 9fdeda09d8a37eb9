// Stand-in for the program's communication layer (CommLayerInterface, CommLayer,
// CommLayer.InterfaceProxy): the link type of an open link and the communication initialization
// of a device node, done at once against the NetworkNode stand-in.
using System;
using FeatureGenerics;
using FeatureOwp;
using NetworkLayout;
using Utility.Types;

namespace CommLayerInterface
{
    public enum CommType
    {
        Serial,
        Tcp,
        Usb,
    }

    public enum ReadWriteStatus
    {
        Read,
        Write,
    }
}

namespace CommLayer
{
    using CommLayerInterface;

    public interface ICommunicationManager
    {
        CommType CurrentCommType { get; }
    }

    /// <summary>
    /// An open link of one type.
    /// </summary>
    public class CommunicationManager : ICommunicationManager
    {
        public CommunicationManager(CommType commType)
        {
            CurrentCommType = commType;
        }

        public CommType CurrentCommType { get; private set; }
    }
}

namespace CommLayer.InterfaceProxy
{
    using CommLayerInterface;

    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(bool result, bool cancelled)
        {
            Result = result;
            Cancelled = cancelled;
        }

        public bool Result { get; private set; }
        public bool Cancelled { get; private set; }
    }

    /// <summary>
    /// Initializes the communication with a node and reports once, before InitializeCommunication
    /// returns.
    /// </summary>
    public class CommInitializationProxy
    {
        public CommInitializationProxy(ICommunicationManager commManager)
        {
        }

        public event EventHandler<StatusEventArgs> CommInitializationDone;

        public bool InitializationRequired(NetworkNode node)
        {
            return !node.Initialized;
        }

        public void InitializeCommunication(NetworkNode node, ReadWriteStatus status, bool retryFailedComPorts,
            CancellationToken cancellationToken = null)
        {
            StatusEventArgs result;
            if (cancellationToken != null && cancellationToken.IsCancellationRequested)
            {
                result = new StatusEventArgs(false, true);
            }
            else
            {
                node.Initialized = node.Answers;
                // A device with an OWP feature hands back the script that reads its OWP state.
                result = node.Answers && node.OwpVersion.HasValue
                    ? new OwpInitializeEventArgs(new FeatureResult(string.Format("OWP_V{0}_Script.lua", node.OwpVersion)))
                    : new StatusEventArgs(node.Answers, false);
            }

            CommInitializationDone?.Invoke(this, result);
        }
    }
}
