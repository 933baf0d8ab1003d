using Qlik.Engine;

namespace SDKExerciserService.Driver.Collections
{
    /// <summary>
    /// Describes a Cell of a Dataset
    /// </summary>
    public class DataCell : IDataCell
    {
        /// <summary>
        /// Element number in dataset
        /// </summary>
        public int ElementNum { get; set; }

        /// <summary>
        /// Text cell value
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// State of the element
        /// </summary>
        public StateEnumType State { get; set; }

        /// <summary>
        /// Determines whether the specified cell is equal to this instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Equality and hash use only ElementNum, so cells with the same element number count
            // as the same cell whatever their text or state.
            return obj is DataCell && ElementNum == ((DataCell) obj).ElementNum;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            return ElementNum.GetHashCode();
        }
    }
}
