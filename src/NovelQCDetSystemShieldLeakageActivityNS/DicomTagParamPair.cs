/*
 * Pairs a DICOM tag with a string parameter value, held in public mutable fields.
 */
using Dicom;

namespace NovelQCDetSystemShieldLeakageActivityNS
{
    public struct DicomTagParamPair
    {
        public DicomTag tag;
        public string param;
    }
}
