using Prism.Events;

namespace ModuleComponents
{
    /// <summary>
    /// Removal request for <see cref="ModuleUserControl"/>.
    /// </summary>
    public class RemoveUserControlEvent : PubSubEvent<ModuleUserControl>
    {
    }
}
