/*
 * Holds the progress value, its upper bound and a status message for the window to bind to. Each
 * setter goes through SetValue from PropertyChangedBase.
 */
using Download;

namespace Protector.Entities
{
    public class MainEntity : PropertyChangedBase
    {
        private int _progressRate = 0;
        public int ProgressRate
        {
            get { return _progressRate; }
            set { SetValue(ref _progressRate, value); }
        }

        /// <summary>
        /// The download handlers scale byte counts onto this default of 10000.
        /// </summary>
        private int _max = 10000;
        public int Max
        {
            get { return _max; }
            set { SetValue(ref _max, value); }
        }

        private string _info = "";
        public string Info
        {
            get { return _info; }
            set { SetValue(ref _info, value); }
        }
    }
}
