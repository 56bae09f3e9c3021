/*
 * Marks a class, and only a class, with the ImportType of the elements it imports, and exposes
 * that value read-only.
 */
namespace Brimeto.Vce.Data.DC
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class ImportTypeAttribute : System.Attribute
    {
        private ImportType m_type;

        public ImportTypeAttribute(ImportType type)
        {
            m_type = type;
        }

        public ImportType ImportedElementType
        {
            get
            {
                return m_type;
            }
        }
    }
}
