/*
 * A bindable waveform description. Frequency, minimum and maximum raise change notifications when
 * set, while pulse width, the edit flag and the point list notify nothing. The point list is not
 * created here, so it stays null until it is assigned.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace JalveMex.Model
{
    public class WaveShapePointInfo:ViewModelBase
    {
        private ushort frequency;

        public ushort Frequency
        {
            get { return frequency; }
            set { frequency = value; RaisePropertyChanged("Frequency"); }
        }
        private ushort minValue;

        public ushort MinValue
        {
            get { return minValue; }
            set { minValue = value; RaisePropertyChanged("MinValue"); }
        }
        private ushort maxValue;

        public ushort MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; RaisePropertyChanged("MaxValue"); }
        }

        public ushort PulseWidth { get; set; }
        public bool bEdit { get; set; }

        public List<WaveShapePoint> points { get; set; }
    }
}
