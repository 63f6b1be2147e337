using System;
using System.Xml;

namespace SikkerMail
{
    /// <summary>
    /// Reads the XML replies of the e-Boks proxy. The replies have one of these forms:
    ///   error:     &lt;Fejl&gt;&lt;FejlKode&gt;N&lt;/FejlKode&gt;&lt;FejlTekst&gt;text&lt;/FejlTekst&gt;&lt;FejlIndikator&gt;text&lt;/FejlIndikator&gt;&lt;/Fejl&gt;
    ///   enrolment: &lt;Tilmelding&gt;&lt;Tilmeldt&gt;true&lt;/Tilmeldt&gt;&lt;/Tilmelding&gt; (or false)
    ///   end user:  &lt;Slutbruger&gt;&lt;Navn&gt;name&lt;/Navn&gt;&lt;/Slutbruger&gt;
    /// FejlKode is a number; a negative code is a proxy error.
    /// </summary>
    public class EboksResponse
    {
        /// <summary>
        /// True when the reply is an error; the code, text and indicator are then filled from it.
        /// Other replies leave the parameters unchanged.
        /// </summary>
        public bool CheckHttpResponseFejlKode(XmlDocument xmldoc, ref string xmlErrorText, ref string xmlErrorCode, ref string xmlErrorIndikator)
        {
            bool hasError = false;
            try
            {
                XmlElement fejl = xmldoc["Fejl"];
                if (fejl != null)
                {
                    xmlErrorCode = fejl["FejlKode"].InnerText.Trim();
                    xmlErrorText = fejl["FejlTekst"].InnerText;
                    xmlErrorIndikator = fejl["FejlIndikator"].InnerText;
                    hasError = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("CheckHttpResponseFejlKode()", ex);
            }
            return hasError;
        }

        /// <summary>
        /// True when the reply says the number is enrolled for the material.
        /// </summary>
        public bool CheckHttpResponseTilmelding(XmlDocument xmldoc)
        {
            XmlElement tilmeldt = xmldoc["Tilmelding"]?["Tilmeldt"];
            return tilmeldt != null && tilmeldt.InnerText.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The end user's name, or "" when the reply holds none.
        /// </summary>
        public string HentHttpResponseSlutbrugerNavn(XmlDocument xmldoc)
        {
            XmlElement navn = xmldoc["Slutbruger"]?["Navn"];
            return navn != null ? navn.InnerText : "";
        }
    }
}
