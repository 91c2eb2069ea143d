/*
 * Holds one row of the conversion list: display name, formatted size, extension, status text and
 * full path, with the path used to match rows.
 */
using System;


namespace PelsaNex {
    public class conversionItem {
        public string name { get; set; }
        public string size { get; set; }
        public string type { get; set; }
        public string file { get; set; }
        public string status { get; set; }
        public conversionItem(String _name, String _size, String _type, String _status, String _file) {
            this.name = _name;
            this.size = _size;
            this.type = _type;
            this.status = _status;
            this.file = _file;
        }
    }
}
