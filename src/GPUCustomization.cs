using System.Xml;

/*
IN THIS FILE ALL DEFAULTS
are set in case of error or missing entries ! This is for safety!!! because of possible presence
of customization.xml on a standard machine it must then use standard (MDB or whatever) functionalities.

*/


namespace galneTra
{
     /// <summary>
     /// Customizations default to standard values, so a missing or broken customization file still
     /// gives standard behaviour.
     /// </summary>
     public class GPUCustomization
    {
        public enum eTOTCOUNT {standard = 0,onlyTotals = 1 }  // 26.08.2012
        public enum eFREEVEND { standard = 0 }
        private eTOTCOUNT custom_totcount = eTOTCOUNT.standard;  
        private eFREEVEND custom_freevend = eFREEVEND.standard;

        public eTOTCOUNT getCustomization_TotCount()
        {
            return this.custom_totcount;
        }
        public eFREEVEND getCustomization_Freevend()
        {
            return this.custom_freevend;
        }

         public GPUCustomization()   // constructor
        {
            this.setDefault();
        }
        public void setDefault()
        {
            this.custom_totcount = eTOTCOUNT.standard;
            this.custom_freevend = eFREEVEND.standard;
        }
        public void load(string calvivelFolderNoSlash)  // Fisso il path
        {
            // Defaults are restored first, so a failed load never keeps values from an earlier
            // load.
            this.setDefault();
            string pathFile = calvivelFolderNoSlash + @"\rheaCustomization\customization.xml";
            XmlDocument xml = new XmlDocument();
            // With no resolver, the document cannot pull in external entities or DTDs.
            xml.XmlResolver = null;
            try { xml.Load(pathFile); }
            catch 
            {
                return;
            }

            string value = "";
            int parsed;
            // value is only read after a successful lookup, so the value left over from the
            // previous node is never used.
            if (this.priv_getNodeValue(xml, "//customization/totcount", ref value) && int.TryParse(value, out parsed))    // "//nfo" soluzione rozza ma funziona
                this.custom_totcount = (eTOTCOUNT)parsed;
             if (this.priv_getNodeValue(xml, "//customization/freevend", ref value) && int.TryParse(value, out parsed))    // "//nfo" soluzione rozza ma funziona
                this.custom_freevend = (eFREEVEND)parsed;
        }
        private bool priv_getNodeValue(XmlDocument xml, string path, ref string out_value)
        {
            XmlNode node = xml.SelectSingleNode(path);
            if (node == null) return false;

            // Surrounding whitespace is trimmed so values like " 1 " still parse.
            out_value = node.InnerText.Trim();
            return true;
        }
        
    }
}
