/*
 * Groups defect items under a category that carries level, identifier and description strings. The
 * constructor creates an empty item list, so a new object never starts with a null list.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace JalveMex.Model
{
    public class DefectCategoryInfo
    {
        public DefectCategoryInfo()
        {
            DefectItemList = new List<DefectItem>();
        }
        public string DefectLevel { get; set; }
        public string DefectCategory { get; set; }
        public string DefectCategoryId { get; set; }
        public string Description { get; set; }
        public List<DefectItem> DefectItemList { get; set; }
    }
    public class DefectItem:ViewModelBase
    {
        private bool isSelected;
        /// <summary>
        /// Raises a change notification on every set, even when the value does not change.
        /// </summary>
        public bool IsSelected {
            get { return isSelected; }
            set { this.isSelected = value; this.RaisePropertyChanged("IsSelected"); }
        }
        public string Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
