using System.ComponentModel;
using System.IO;

namespace generateAPData
{
    /// <summary>
    /// What the GUI edits: the distribution and its parameters, the output file and the number of
    /// samples.
    /// </summary>
    public class GenerateSettings : INotifyPropertyChanged
    {
        private FileInfo _outputFile;

        public ArrivalPattern.ArrivalPattern ArrivalPattern { get; } = new ArrivalPattern.ArrivalPattern();

        /// <summary>
        /// Kept on ArrivalPattern, which is what GenerateDataFile reads.
        /// </summary>
        public ArrivalPattern.ArrivalPattern.DistributionTypeEnum DistributionType
        {
            get { return ArrivalPattern.DistributionType; }
            set { ArrivalPattern.DistributionType = value; }
        }

        public FileInfo OutputFile
        {
            get { return _outputFile; }
            set { _outputFile = value; OnPropertyChanged(nameof(OutputFilePath)); }
        }

        public string OutputFilePath => OutputFile?.FullName;

        public int Samples { get; set; } = 1000;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
