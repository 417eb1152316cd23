/*
 * Lets a caller fill an attachment dialog from one identify result.
 */
using Esri.ArcGISRuntime.Data;

namespace QueryAddin
{
    public interface IAttachmentDialogModel
    {
        void Initialize(IdentifyResult idResult);
    }
}
