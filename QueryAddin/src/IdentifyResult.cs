using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Esri.ArcGISRuntime.Data;

namespace QueryAddin
{
    /// <summary>
    /// A name and value pair of an identified feature.
    /// </summary>
    public class Attribute
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A node of identify results: a layer or related table heading (Value and RelatedRecords), or
    /// a feature with its attributes, attachments and related records.
    /// </summary>
    public class IdentifyResult : INotifyPropertyChanged
    {
        private bool _bIsSelected = false;

        public string Value { get; set; }
        public Feature Feature { get; set; }
        public string LayerID { get; set; }
        public IdentifyResult Parent { get; set; }
        public ObservableCollection<Attribute> Attributes { get; set; }
        public ObservableCollection<IdentifyResult> RelatedRecords { get; set; }
        public ObservableCollection<Attachment> Attachments { get; set; }

        public bool IsSelected
        {
            get { return _bIsSelected; }
            set
            {
                if (_bIsSelected == value) return;
                _bIsSelected = value;
                RaisePropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }
    }
}
