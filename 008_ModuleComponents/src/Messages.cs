namespace ModuleComponents
{
    using Prism.Events;

    /// <summary>
    /// Class that is sent when a new user control should be added to the Dock control.
    /// </summary>
    public class AddUserControlEvent : PubSubEvent<ModuleUserControl>
    {
    }

    /// <summary>
    /// Sent when a do execute is used to start the scenario on the windows phone device
    /// </summary>
    public class DoExecute : PubSubEvent<ExecuteInfo>
    {
    }

    /// <summary>
    /// Class that is sent when a generic module need to send a message to another modules that are listening.
    /// </summary>
    public class GenericModuleEvent : PubSubEvent<GenericModuleMessage>
    {
    }

    /// <summary>
    /// Message handling between classes/modules
    /// </summary>
    public class MsgEvent : PubSubEvent<string>
    {
    }

}
