/*
 * Holds one scanned barcode as its data text and symbology type, which can be set through the
 * constructor or the properties; Info joins the two for display.
 */
namespace MelvaRix.DWModels
{
    public class Barcode
    {
        private string data;
        private string type;

        public Barcode() { }

        public Barcode(string a_data, string a_type)
        {
            data = a_data;
            type = a_type;
        }

        public string Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }

        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string Info
        {
            get
            {
                // Data "12345" with type "EAN13" gives "12345 / EAN13"; a null part becomes an
                // empty string.
                return data + " / " + type;
            }
        }
    }
}
