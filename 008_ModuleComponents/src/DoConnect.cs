using Prism.Events;

namespace ModuleComponents
{
    /// <summary>
    /// Do the connect
    /// </summary>
    public class DoConnect : PubSubEvent<ConnectInfo>
    {

    }
}
