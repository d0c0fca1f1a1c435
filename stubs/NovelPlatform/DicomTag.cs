// Stand-in for the Dicom library's DicomTag: a group and element pair, usable as a dictionary key.
namespace Dicom
{
    public class DicomTag
    {
        public DicomTag(ushort usGroup, ushort usElement)
        {
            Group = usGroup;
            Element = usElement;
        }

        public ushort Group { get; private set; }

        public ushort Element { get; private set; }

        public override bool Equals(object obj)
        {
            DicomTag other = obj as DicomTag;
            return other != null && other.Group == Group && other.Element == Element;
        }

        public override int GetHashCode()
        {
            return (Group << 16) | Element;
        }
    }
}
