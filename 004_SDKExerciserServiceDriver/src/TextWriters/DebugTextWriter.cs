/*
 * Accepts text as a TextWriter and discards all of it, while reporting UTF-8 as its encoding.
 */
using System.IO;
using System.Text;
using SDKExerciserService.Model; 

namespace SDKExerciserService.Driver.TextWriters
{
    public class DebugTextWriter : TextWriter
    {
        public override Encoding Encoding { get { return Encoding.UTF8; } }
        /// <summary>
        /// The base class's other Write overloads route into this method or Write(string), so their
        /// output is dropped too.
        /// </summary>
        public override void Write(char value) { }
        public override void Write(string value) { }
        public override void WriteLine(string value) { }
    }
}
