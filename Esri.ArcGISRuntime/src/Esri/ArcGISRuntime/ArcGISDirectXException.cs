using System;
using System.Runtime.Serialization;

namespace Esri.ArcGISRuntime
{
    /// <summary>
    /// Exception that is thrown when there is an unrecoverable error with DirectX.
    /// </summary>
    [Serializable]
    public sealed class ArcGISDirectXException : Exception
    {
        internal static void HandleDxError(string errorMessage)
        {
            throw new ArcGISDirectXException(errorMessage);
        }

        private ArcGISDirectXException(string message) : base(message)
        {
        }

        private ArcGISDirectXException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
