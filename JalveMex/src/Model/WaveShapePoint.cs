/*
 * A bindable point. Setting the edit flag, the integer X or the unsigned 16-bit Y raises a change
 * notification for that property on every set, even when the value is unchanged.
 */
using GalaSoft.MvvmLight;

namespace JalveMex.Model
{
    public class WaveShapePoint : ViewModelBase
    {
        private bool _bEdit;
        public bool bEdit {
            get { return _bEdit; }
            set { _bEdit = value;RaisePropertyChanged("bEdit"); }
        }

        private int x;

        public int X
        {
            get { return x; }
            set { x = value;RaisePropertyChanged("X"); }
        }
        private ushort y;

        public ushort Y
        {
            get { return y; }
            set { y = value; RaisePropertyChanged("Y"); }
        }

    }
}
