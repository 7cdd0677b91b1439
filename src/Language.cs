/*
 * Plain data holders for a language: its name, code and default flag, plus its list of message
 * texts keyed by id.
 */
using System.Collections.Generic;

namespace galneTra
{
    public class Language
    {
        public string lang_name { get; set; }
        public string lang_code { get; set; }
        public string is_default { get; set; }
        public string lang_name_ext { get; set; }
        public List<Message> messages { get; set; }
    }

    public class Message
    {
        public string id { get; set; }
        public string message { get; set; }
    }

}
