using Esri.ArcGISRuntime.Data;
using QueryAddin.Dialogs;

namespace QueryAddin
{
    public interface IAttachmentDialogModel
    {
        void Initialize(IdentifyResult idResult);
    }
}
