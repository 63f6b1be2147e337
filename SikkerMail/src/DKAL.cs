using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace SikkerMail
{
    /// <summary>
    /// Holds the field values for one outgoing message. Every field starts as an empty string,
    /// never null, so callers can read Length without a null check.
    /// </summary>
    public class DKAL
    {
        /* Req. 12.2.3 */
        public string SystemIdentifikator = String.Empty;
        /* Req. 7.5.1.1 */
        public string AfsenderSystemIdentifikator = String.Empty;
        /* Req. 7.5.2.15 */
        /* The SystemIdentifikator, left padded with zeros to 6 characters, followed by the first 24 characters of a new GUID. */
        public string MeddelelseIdentifikator = String.Empty;
        /* Req. 7.5.1.07 */
        /* Required format: xsd:token - 10 characters, numbers only. */
        public string AfsendelseModtagerCPR = String.Empty;
        /* Req. 7.5.1.06 */
        /* Required format: 8 characters, numbers only. */
        /* Either CPR or CVR is mandatory. Both may be set, but he CPR must then match the CVR. */
        public string AfsendelseModtagerCVR = String.Empty;
        /* Req. 7.5.2.02 */
        /* Required, but defined in the configuration file! Value is something like: Myndighedsbrev, Kvittering or Egenomsendelse */
        public string MeddelelseIndholdstypeIdentifikator = String.Empty;
        /* Contains information about the citizen, both name and AccountID. */
        /* This information is search information! */
        /* Req. 7.5.2.37 */
        public string MeddelelseSvarTypeNavn = String.Empty;
        /* Contains the Mailbox ID, is optional, but should be set. */
        /* Req. 7.5.2.38 */
        public string MeddelelseSvarPostkasseIdentifikator = String.Empty;
        /* Optional, but if set it will be shown in the "regarding" field to the citizen. */
        /* Req. 7.5.2.45 */
        public string MeddelelseSvarEmneIdentifikator = String.Empty;

        /* Req. 7.5.2.16 */
        public string MeddelelseTraadIdentifikator = String.Empty;
        /* Required format: xsd:date - 10 characters, numbers only. */
        public string MeddelelseTidsfristDato = String.Empty;
        /* Must exist if the MeddelelseTidsfristDato exists! */
        public string MeddelelseTidsfristTekst = String.Empty;
        /* e-Boks will not prourduce a reciept without the correct FESDmetadata
         * <?xml version="1.0" encoding="utf-8" standalone="yes"?>
         * <fesd-e-boks-meta-data documentCode="Egenbrev" type="AssocArray" xmlns:php="http://xml.php.net/"><configId>582fd38a</configId><configName type="string">asd</configName><emailOnSuccessful type="string">1</emailOnSuccessful><receipt id="0" type="integer">2</receipt><senderMaterialId type="string">2014</senderMaterialId><fesdDocumentCode type="string">DF153</fesdDocumentCode><callBackId type="string">123</callBackId><callBackKey type="string">456</callBackKey><pdf type="array"></pdf><documentsCity type="string">Test</documentsCity><file type="array"></file></fesd-e-boks-meta-data>
         */
        public string MeddelelseFESDmetadata = String.Empty;

        /* Contains FileIdentifiers as comma seperated values, which was recieved from <UploadFilResponse> */
        /* Req. 7.8.2.03 */
        /* <BilagBid> - documents added. 3 documents max. */
        public string BilagSamling = String.Empty;

        /* The PNumre, is not a DKAL Request parameter, it is added to the the Notification!*/
        public string PNumre = String.Empty;
        public string AfhentningsSystem = String.Empty;
        public string RegisterIdentifikator = String.Empty;
        public string CertificateThumbprint = String.Empty;

        /// <summary>
        /// Writes the new id into the instance passed in, not into this one. A new GUID is drawn on
        /// every call, so each call gives a different id.
        /// </summary>
        public void GenerateNewMeddelelseIdentifikator(DKAL dkal)
        {
            // The default GUID text has the form 8-4-4-4-12 with hyphens. Its first 24 characters
            // are the first four groups plus their hyphens, so this part always ends with a
            // hyphen.
            string GuidPart = Guid.NewGuid().ToString().Substring(0, 24);
            // Example: SystemIdentifikator "42" gives "0000" + "42" + 24 GUID characters, 30
            // characters in all. If the identifier is 6 characters or longer, the count is zero or
            // negative, no zeros are added, and the id grows past 30 characters.
            dkal.MeddelelseIdentifikator = Replicate("0", 6 - dkal.SystemIdentifikator.Length) + dkal.SystemIdentifikator + GuidPart;
        }

        /// <summary>
        /// Returns the given string repeated stringlength times. A zero or negative count gives an
        /// empty string, because the loop body never runs.
        /// </summary>
        private string Replicate(string character, int stringlength)
        {
            string Result = String.Empty;
            for (int i = 0; i < stringlength; i++)
            {
                Result += character;
            }
            return Result;
        }
    }
}
