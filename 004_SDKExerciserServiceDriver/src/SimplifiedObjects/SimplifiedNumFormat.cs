using Qlik.Sense.Client.Visualizations;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    /// <summary>
    /// Editable mirror of a number format: its pattern and decimal and thousands separators.
    /// </summary>
    public class SimplifiedNumFormat
    {
        public string Fmt { get; set; }
        public string Dec { get; set; }
        public string Thou { get; set; }

        public SimplifiedNumFormat() { }

        public SimplifiedNumFormat(FieldAttributes numFormat)
        {
            Fmt = numFormat?.Fmt;
            Dec = numFormat?.Dec;
            Thou = numFormat?.Thou;
        }

        public FieldAttributes ToNumFormat()
        {
            return new FieldAttributes { Fmt = Fmt, Dec = Dec, Thou = Thou };
        }
    }
}
