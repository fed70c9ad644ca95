/*
 * Holds the current UI language definition in one shared instance that views can bind to, raising
 * a change notification whenever a different definition is assigned.
 */
using JalveMex.Langs.Localization;

namespace JalveMex.ViewModel
{
    public class CommonViewModel:VModelBase
    {
        static CommonViewModel _current;
        /// <summary>
        /// Created on first access; the private constructor keeps this the only way to obtain an
        /// instance.
        /// </summary>
        public static CommonViewModel Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new CommonViewModel();
                }
                return _current;
            }
        }
        UILanguageDefn _languageDefn;
        public UILanguageDefn LanguageDefn
        {
            get { return _languageDefn; }
            set 
            {
                if (_languageDefn != value)
                {
                    _languageDefn = value;
                    OnPropertyChanged("LanguageDefn");
                }
            }
        }
        CommonViewModel()
        {
            _languageDefn = null;
        }
    }
}
