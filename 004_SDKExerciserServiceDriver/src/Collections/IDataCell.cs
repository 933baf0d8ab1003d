/*
 * Read-only view of one cached cell: its element number, engine state and text.
 */
using Qlik.Engine;

namespace SDKExerciserService.Driver.Collections
{
    public interface IDataCell
    {
        int ElementNum { get; }
        StateEnumType State { get; }
        string Text { get; }
    }
}
